/*
 * Xamarin.Forms page that shows one URL in a WebView and keeps a loading indicator visible from
 * each navigation start until it finishes. Toolbar handlers go home, open the about page, reload
 * the page, or open a second URL in the device browser. It also holds a routine that downloads a
 * PDF with WebClient, saves it to the documents folder and reports the result in alerts.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using System.Net;
using System.IO;
using Xamarin.Forms.Xaml;

namespace MiviVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        string baseurl;//this is for openBrowser
        /// <summary>
        /// urltohit is loaded into the WebView, while actualurl is kept only for OpenInBrowser, so
        /// the two may differ.
        /// </summary>
        public WebViewPage(string urltohit, string actualurl)
        {
            InitializeComponent();
            baseurl = actualurl;
            // Shown before the first load starts; OnNavigated hides it.
            activity1.IsVisible = true;
            browser.Source = new UrlWebViewSource { Url = urltohit };
        }

        //---------------Home----------------------
        void HomeBtn(object sender, System.EventArgs e)
        {
            // Replaces the whole navigation stack, so Back cannot return to this page.
            Application.Current.MainPage = new NavigationPage(new StartupTabbedPage("1")) { BarBackgroundColor = Color.FromHex("#FF4956"), BarTextColor = Color.White };
        }

        //---------------About US------------------
        void AboutUsBtn(object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new AboutUsPage());

        }

        void OpenInBrowser(object sender, System.EventArgs e)
        {
            // The Uri constructor throws if baseurl is null or not an absolute URI.
            Device.OpenUri(new System.Uri(baseurl));
        }

        public void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            activity1.IsVisible = true;
        }

        void RefreshGesture(object sender, EventArgs e)
        {
            browser.Reload();
        }

        public void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            activity1.IsVisible = false;
        }


        private void PdfClickHandler()
        {
            WebClient wc = new WebClient();
            // The handler is attached before the download starts so that the completion event is
            // caught.
            wc.DownloadDataCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    DisplayAlert("SelroBex", e.Error.Message, "OK");
                    return;
                }
                var bytes = e.Result; // get the downloaded data
                string documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                string localFilename = "MyPDF.pdf";
                // The fixed file name means each download overwrites the previous file.
                File.WriteAllBytes(Path.Combine(documentsPath, localFilename), bytes); // writes to local storage  

                
                DisplayAlert("save", "PDF Saved", "OK"); 
            };
            var url = new Uri("https://files.example/directory.pdf");  

            // Download failures arrive through e.Error in the handler; this catch covers only an
            // HttpRequestException thrown when starting, and alerts only on TrustFailure.
            try
            {
                wc.DownloadDataAsync(url);                
            }
            catch (HttpRequestException httpRequestException)
            {
                var webExp = httpRequestException.InnerException as WebException;
                if (webExp != null && webExp.Status == WebExceptionStatus.TrustFailure)
                {
                    DisplayAlert("SelroBex", webExp.Message, "OK");
                }
            }
        }
    }
}
