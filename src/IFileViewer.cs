/*
 * Declares a single operation that takes a local file name and returns nothing.
 */
namespace MiviVio
{
    public interface IFileViewer
    {
        void ShowPDFTXTFromLocal(string filename);
    }
}
