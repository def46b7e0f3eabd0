using System;
using System.Linq;
using System.Collections.Generic;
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
    /// <summary>
    /// 
    /// Class responsible for displaying List of Debates and Prayer
    /// User click on search icon and selects chosen criteria
    /// 
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebatesListPage : ContentPage
    {
        //Database Studds
        private SearchResultDatabase databaseSearchResult;
        /// <summary>
        /// This toggles once per cell that appears, not per data row, so colours follow the order
        /// cells scroll into view.
        /// </summary>
        private bool IsRowEven = false;

        public DebatesListPage(string Heading)
        {
            InitializeComponent();
            CardHeading.Text = Heading;


            // The constructor only reads rows that the search page stored before navigating here;
            // it never calls the web service itself.
            databaseSearchResult = new SearchResultDatabase();

            Device.BeginInvokeOnMainThread(() =>
            {
                List<SearchResult> searchResults, Prayers;

                if (CrossConnectivity.Current.IsConnected)
                {
                    AllCardsList.IsVisible = false;
                    ALLDebateWise.IsVisible = false;
                    UsingCards.Text = "Detailed View";
                    try
                    {
                        // Rows that are not prayers are listed newest first. Prayers are split out
                        // below, so the two lists never share a row.
                        searchResults = new List<SearchResult>(databaseSearchResult.Get_SearchResult("select * from SearchResult where debatetype <>'Prayer' order by debatedate desc"));
                        if (searchResults.Count == 0)
                        {
                            Debatelist.IsVisible = false;
                            NoDataStack.IsVisible = true;
                        }
                        else
                        {
                            // The list is hidden before its source is swapped and shown again
                            // afterwards, so the new items appear in one step.
                            Debatelist.IsVisible = false;
                            Debatelist.ItemsSource = searchResults;
                            NoDataStack.IsVisible = false;
                            Debatelist.IsVisible = true;
                        }


                        // Prayers are counted and bound here but left hidden; only the expander
                        // header with the count is shown at first.
                        Prayers = new List<SearchResult>(databaseSearchResult.Get_SearchResult("select * from SearchResult where debatetype ='Prayer' order by debatedate desc"));

                        if(Prayers.Count>0)
                        {
                            Expander.IsVisible = true;
                            PrayerCountLabel.Text = "This Search Contains " + Prayers.Count.ToString() + " Prayers";
                            NoPrayerListView.IsVisible = false;
                            PrayerListView.IsVisible = false;
                            PrayerListView.ItemsSource = Prayers;
                        }
                        else
                        {
                            Expander.IsVisible = false;
                        }


                    }
                    catch (Exception ex)
                    {
                         // This call is not awaited, so the alert is started and the constructor
                         // moves on without waiting for it.
                         DisplayAlert("Debate Archive", ex.Message, "OK");
                    }
                }
                else
                {
                     DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
                }
            });
        }

        void HomeBtn(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new StartupTabbedPage("1"))
            {
                BarBackgroundColor = Color.FromHex("#FF4956"),
                BarTextColor = Color.White
            };
        }

        void AboutUsBtn(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AboutUsPage());
        }
        //Function to define alternate colors
        void Cell_OnAppearing(object sender, EventArgs e)
        {
            var viewCell = (ViewCell)sender;
            // The cast throws InvalidCastException if a template's root is not a StackLayout, so
            // this null check covers only an empty cell.
            if (((StackLayout)viewCell.View) != null)
            {
                // Only uncoloured views are painted, so a recycled cell keeps its first colour
                // even if the parity has changed since.
                if (((StackLayout)viewCell.View).BackgroundColor == Color.Default)
                {
                    if (IsRowEven)
                        ((StackLayout)viewCell.View).BackgroundColor = Color.FromHex("#FCF2F0");
                    else
                        ((StackLayout)viewCell.View).BackgroundColor = Color.FromHex("#FFFFFF");
                }
            }

            IsRowEven = !IsRowEven;
        }

        //Function to define what happends when user clicks on list
        void Speech_Tapped(object sender, EventArgs e)
        {
            try
            {
                StackLayout cs = sender as StackLayout;
                // If the sender is not a StackLayout or its context is not a SearchResult, the
                // null reference lands in the catch and shows as an alert.
                SearchResult obj = cs.BindingContext as SearchResult;
                Navigation.PushAsync(new SpeechViewPage(obj.debatetitle, obj.resource_id));
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }


        }
        void Cards_Tapped(object sender, EventArgs e)
        {
            try
            {
                StackLayout cs = sender as StackLayout;
                SearchResult obj = cs.BindingContext as SearchResult;
                Navigation.PushAsync(new SpeechViewPage(obj.debatetitle, obj.resource_id));
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }


        }
        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // A tapped item that is not a SearchResult makes obj null; the next line then
                // throws and the alert shows the message.
                SearchResult obj = e.Item as SearchResult;

                Navigation.PushAsync(new SpeechViewPage(obj.debatetitle, obj.resource_id));
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }


        }

        //Function to show Detailed Result
        void DetailedView(object sender, EventArgs e)
        {
            try
            {
                // The four view modes differ only in which container is visible; the label text is
                // the only record of the current mode.
                AllCardsList.IsVisible = true;
                Debatelist.IsVisible = false;
                ALLDebateWise.IsVisible = false;
                UsingCards.Text = "Detailed View";

            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }

        }

        //Function to show Cards 
        void CardsView(object sender, EventArgs e)
        {
            try
            {
                AllCardsList.IsVisible = false;
                Debatelist.IsVisible = false;
                ALLDebateWise.IsVisible = false;
                UsingCards.Text = "List View";
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }

        }

        void TableView(object sender, EventArgs e)
        {
            try
            {
                AllCardsList.IsVisible = false;
                Debatelist.IsVisible = false;
                ALLDebateWise.IsVisible = true;
                UsingCards.Text = "Table View";
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }
        }

        void SearchResults_Tapped(object sender, EventArgs e)
        {
            try
            {
                // This handler behaves the same as Speech_Tapped and Cards_Tapped: it reads the
                // tapped layout's SearchResult and opens its speech.
                var tection =sender as StackLayout;

                SearchResult obj = tection.BindingContext as SearchResult;

                Navigation.PushAsync(new SpeechViewPage(obj.debatetitle, obj.resource_id));
            }
            catch (Exception ex)
            {
                 DisplayAlert("Debate Archive", ex.Message, "OK");
            }
        }
    }
}
