/*
 * Code-behind for an about page. After the XAML loads, it queues work on the main thread: with a
 * connection it shows the installed app version in a label, otherwise it shows an offline alert.
 * Click handlers either replace the app's root page or pass fixed web or phone URIs to the
 * platform.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Connectivity;
using Plugin.LatestVersion;

namespace MiviVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutUsPage : ContentPage
    {
        public AboutUsPage()
        {
            InitializeComponent();
            // The constructor returns before this runs, and the async lambda lets the alerts be
            // awaited on the UI thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // An exception from resolving the version service or reading its version is
                    // shown as an alert instead of propagating.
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
            // Replacing MainPage discards the current navigation stack.
            Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new StartupTabbedPage("1")) { BarBackgroundColor = Color.FromHex("#FF4956"), BarTextColor = Color.White };
        }

        void RS_WebSite(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("http://vellmarcouncil.example"));
        }

        void RS_WebSite_Two(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://debates.vellmarcouncil.example/"));
        }

        void TORTERIO_Call(object sender, EventArgs e)
        {
            // The tel: scheme hands the number to the platform's dialer.
            Device.OpenUri(new Uri("tel:01000000000"));
        }

        void TORTERIO_Website(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://brightfield.example/en-IN/office.html"));
        }
    }
}
