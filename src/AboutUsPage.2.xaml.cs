using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Plugin.Connectivity;
using Plugin.LatestVersion;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;

namespace MiviVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutUsPage : ContentPage
    {
        /// <summary>
        /// The version label is filled only when the device reports a connection; offline, an alert
        /// is shown and the label keeps its XAML text.
        /// </summary>
        public AboutUsPage()
        {
            InitializeComponent();
            // This runs after the constructor returns, so DisplayAlert is called once the page
            // exists rather than during construction.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        ApplicationVersion.Text = "Application Version : " + DependencyService.Get<ILatestVersion>().LocalVersion;
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Debate Archive", ex.Message, "OK");
                    }
                }
                else
                {
                    await DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
                }
            });
        }
        void HomeBtn(object sender, EventArgs e)
        {
            // Home replaces the whole navigation stack with a fresh root instead of popping, so
            // Back cannot return to this page.
            Application.Current.MainPage = new NavigationPage(new StartupTabbedPage("1"))
            {
                BarBackgroundColor = Color.FromHex("#FF4956"),
                BarTextColor = Color.White
            };
        }
    }
}
