using Xamarin.Forms;

namespace MiviVio
{
    public class App : Application
    {
        // The debates web service's two addresses; the host or a test may point them elsewhere.
        public static string DebatesAddress = "https://debates.example/";
        public static string ArchiveAddress = "https://debate-archive.example/";

        public App()
        {
            MainPage = new NavigationPage(new StartupTabbedPage("1")) { BarBackgroundColor = Color.FromHex("#FF4956"), BarTextColor = Color.White };
        }
    }
}
