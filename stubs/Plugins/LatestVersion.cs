// Stand-in for the plug-in Xam.Plugin.LatestVersion (not served here): only the members the app calls.
// No app store can be asked here, so the store reports the installed version unless a test sets another.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        string LocalVersion { get; }
    }

    public static class CrossLatestVersion
    {
        public static LatestVersion Current { get; } = new LatestVersion();
    }

    public class LatestVersion : ILatestVersion
    {
        public string StoreVersion { get; set; }

        public string LocalVersion
        {
            get { return Application.Current.GetType().Assembly.GetName().Version.ToString(); }
        }

        public string InstalledVersionNumber
        {
            get { return LocalVersion; }
        }

        public Task<string> GetLatestVersionNumber(string appId)
        {
            return Task.FromResult(StoreVersion ?? InstalledVersionNumber);
        }
    }
}
