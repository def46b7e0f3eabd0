namespace MiviVio
{
    using System;
    using System.Linq;
    using Plugin.Connectivity;
    using Plugin.LatestVersion;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Home page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        /// <summary>
        /// The comes from.
        /// </summary>
        private string ComesFrom;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:MiviVio.HomePage"/> class.
        /// </summary>
        public HomePage(string value)
        {
            this.InitializeComponent();
            // ComesFrom is passed unchanged to every search page except the guided search page.
            this.ComesFrom = value;
            // This queues the version check on the UI thread so the constructor returns without
            // waiting. DisplayAlert inside update must run on that thread.
            Device.InvokeOnMainThreadAsync(async () =>
            {
                // The lambda is marked async but awaits nothing. update is async void, so any
                // exception it throws past its own catch cannot be observed by this caller.
                this.update();
            });
        }

        /// <summary>
        /// Members the name button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MemberNameBtn(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new NameWaisePage(this.ComesFrom));
        }

        /// <summary>
        /// Debates the type button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DebateTypeBtn(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new DebateWisePage(this.ComesFrom));
		}

        /// <summary>
        /// Debates the subject button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DebateSubjectBtn(object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new TitleSubjectWisePage(this.ComesFrom));
        }

        /// <summary>
        /// Debates the date button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		private void DebateDateBtn(object sender, EventArgs e)
		{
			this.Navigation.PushAsync(new DebateDatePage(this.ComesFrom));
		}

		/// <summary>
		/// Sessions the number button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SessionNumberBtn(object sender, EventArgs e)
		{
			this.Navigation.PushAsync(new SessionNumberPage(this.ComesFrom));
		}

		/// <summary>
		/// Guideds the search button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void GuidedSearchBtn(object sender, EventArgs e)
		{
			// Unlike the other tiles, this page is created without ComesFrom.
			this.Navigation.PushAsync(new GuidedSearchPage());
		}

		/// <summary>
		/// Debates the button.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DebatesBtn(object sender, EventArgs e)
		{
			this.Navigation.PushAsync(new DebatesPage());
		}

		/// <summary>
		/// Website Btn
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void WebSiteBtn(object sender, EventArgs e) 
        {
            Device.OpenUri(new Uri("https://debates.example/"));
        }

        /// <summary>
        /// Rs the web site.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void RS_WebSite(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://council.example"));
        }

        /// <summary>
        /// Rs the web site two.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void RS_WebSite_Two(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://debates.example/"));
        }

		/// <summary>
		/// Homes the button.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		private void HomeBtn(object sender, EventArgs e)
		{
			// This replaces the whole navigation stack with a new root instead of popping, so back
			// navigation cannot return to pages opened from here.
			Application.Current.MainPage = new NavigationPage(new StartupTabbedPage("1")) { BarBackgroundColor = Color.FromHex("#FF4956"), BarTextColor = Color.White };

		}

		/// <summary>
		/// Abouts the button.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">E.</param>
		private void AboutUsBtn(object sender, EventArgs e)
		{
			this.Navigation.PushAsync(new AboutUsPage());
		}

        /// <summary>
        /// Update this instance.
        /// </summary>
        private async void update()
        {
            // The store lookup is skipped entirely when there is no connection. No prompt is shown
            // and nothing is retried later in this page.
            if (CrossConnectivity.Current.IsConnected)
            {
                var installedVersion = CrossLatestVersion.Current.InstalledVersionNumber;


                // Any failure in the store lookup or the alert ends the check silently, so the
                // home page still works offline or when the store cannot be reached.
                try
                {
                    string latestVersion;
                    if (Device.RuntimePlatform == "Android")
                    {
                        latestVersion = await CrossLatestVersion.Current.GetLatestVersionNumber("com.example.debates");
                        // This is a plain string inequality, not a version ordering. Any mismatch,
                        // including an installed build newer than the store's or a different
                        // number format, triggers the prompt.
                        if (installedVersion != latestVersion)
                        {
                            if (await DisplayAlert("New Version", "There is a new version (v" + latestVersion + ") of this app available. Would you like to update now?", "Yes", "No"))
                            {
                                Device.OpenUri(new Uri("https://play.google.com/store/apps/details?id=com.example.debates&hl=en"));
                            }
                        }
                    }
                    else {
                        // Every non-Android platform takes this branch and is sent to the Apple
                        // store link, with the same package id passed to the lookup.
                        latestVersion = await CrossLatestVersion.Current.GetLatestVersionNumber("com.example.debates");

                        if (installedVersion != latestVersion)
                        {
                            if (await DisplayAlert("New Version", "There is a new version (v" + latestVersion + ") of this app available. Would you like to update now?", "Yes", "No"))
                            {
                               
                                Device.OpenUri(new Uri("https://apps.apple.com/us/app/council-debates/id0000000000?ls=1"));
                            }
                        }
                    }

                }
                catch
                {
                    return;
                }
            }
        }
    }
}
