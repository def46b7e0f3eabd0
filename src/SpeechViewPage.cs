namespace MiviVio
{
    /// <summary>
    /// A debate's document, as DebatesListPage's View Pdf shows it: the viewer address in the page,
    /// the download address for the browser button.
    /// </summary>
    public class SpeechViewPage : WebViewPage
    {
        public SpeechViewPage(string title, string resource_id)
            : base("https://docs.google.com/viewer?url=" + App.DebatesAddress + "api/rest/bitstream/download?resource_id=" + resource_id + "&embedded=true", App.DebatesAddress + "api/rest/bitstream/download?resource_id=" + resource_id)
        {
            Title = title;
        }
    }
}
