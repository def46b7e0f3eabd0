using System;
using Xamarin.Forms;

namespace MiviVio
{
    public partial class AboutUsPage : ContentPage
    {
        public AboutUsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// These handlers are bound by name from Tapped in AboutUsPage.xaml, so rename both places
        /// together.
        /// </summary>
        void HomeBtn(object sender, EventArgs e)
        {
            // Replaces the root page rather than pushing onto it, so the back stack is discarded.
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
            Device.OpenUri(new Uri("tel:01000000000"));
        }

        void TORTERIO_Website(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://brightfield.example/en-IN/office.html"));
        }
    }
}
