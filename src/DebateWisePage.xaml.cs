/*
 * Shows a list of debate names from a local table and lets the user filter it and open one
 * debate's results. The constructor can refresh the table: ServiceGetRequest puts the raw response
 * body in ItemJson, and refreshdata parses that JSON array and rewrites a table, so the two must
 * run in that order. Tapping a debate uses the same fetch-then-store path for its search results,
 * then opens DebatesListPage. Two check boxes switch the filter between prefix and substring
 * matching.
 */
using Plugin.Connectivity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebateWisePage : ContentPage
    {
        DebatelistDatabase debatelistDatabase;
        SearchResultDatabase searchResultDatabase;
        /// <summary>
        /// Raw body of the most recent GET; null when the request fails, so refreshdata alerts and
        /// stores nothing.
        /// </summary>
        string ItemJson;
        /// <summary>
        /// Flipped on every cell appearance so that neighbouring cells get different backgrounds.
        /// </summary>
        bool isRowEven;

        public DebateWisePage(string ComesFrom)
        {
            InitializeComponent();
            debatelistDatabase = new DebatelistDatabase();
            searchResultDatabase = new SearchResultDatabase();

            // An empty ComesFrom asks for a network refresh. Any other value shows only the
            // locally stored list.
            if (string.IsNullOrEmpty(ComesFrom))
            {
                // The queued work runs after the constructor returns, so the list shown at first
                // is whatever the table held before the refresh.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        Loading_activity.IsVisible = true;
                        await this.ServiceGetRequest(App.DebatesAddress + "rest/debatelist/");
                        await this.refreshdata(this.ItemJson, "DebateList");
                        // Rebinds after refreshdata has replaced the rows, so the new list
                        // appears. Rows with empty or null names are filtered out.
                        DetailedList.ItemsSource = debatelistDatabase.Get_Debatelist("select * from debatelist where debate != '' AND debate NOTNULL order by debate");
                        Loading_activity.IsVisible = false;
                    }
                    else
                        await DisplayAlert("SelroBex", "It seems that you are offline. Please check your internet connection", "OK");
                });
            }
            else
                DetailedList.ItemsSource = debatelistDatabase.Get_Debatelist("select * from debatelist where debate != '' AND debate NOTNULL order by debate");

            DetailedList.ItemsSource = debatelistDatabase.Get_Debatelist("select * from debatelist where debate != '' AND debate NOTNULL order by debate");
        }

        private void Cell_OnAppearing(object sender, EventArgs e)
        {
            ViewCell cell = (ViewCell)sender;
            if (cell.View != null)
            {
                // Only cells with no colour yet are painted, so a cell that appears again keeps
                // its colour. The toggle still flips for it.
                if (cell.View.BackgroundColor == default(Color))
                {
                    // Starting from false, the first cell is white, the second #FCF2F0, the third
                    // white, and so on.
                    if (isRowEven)
                        cell.View.BackgroundColor = Color.FromHex("#FCF2F0");
                    else
                        cell.View.BackgroundColor = Color.FromHex("#FFFFFF");
                }
            }
            isRowEven = !isRowEven;
        }

        private void Handle_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // Keeps the two boxes mutually exclusive, with exactly one checked. CheckBox selects
            // prefix matching and CheckBox2 selects substring matching.
            if (CheckBox.IsChecked == true)
                CheckBox2.IsChecked = false;
            else
                CheckBox2.IsChecked = true;
            // Clears the search whenever the match mode changes.
            searchbar.Text = "";
        }

        private void Handle_CheckedChanged2(object sender, CheckedChangedEventArgs e)
        {
            if (CheckBox2.IsChecked == true)
                CheckBox.IsChecked = false;
            else
                CheckBox.IsChecked = true;
            searchbar.Text = "";
        }

        void Search_Btn(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(searchbar.Text) || searchbar.Text != "")
                TypedLabel.IsVisible = true;
            else
                TypedLabel.IsVisible = false;

            TypedLabel.Text = "Showing Results of " + searchbar.Text;

            // Quotes are doubled so the text stays inside the SQL string literal, for example
            // O'Neil becomes O''Neil. Null text becomes empty, and an empty pattern matches every
            // non-empty debate.
            string searchText = (searchbar.Text ?? string.Empty).Replace("'", "''");

            // With CheckBox checked, "abc" becomes like 'abc%' (starts with). Otherwise it becomes
            // like '%abc%' (contains).
            if (CheckBox.IsChecked == true)
                DetailedList.ItemsSource = debatelistDatabase.Get_Debatelist("select * from debatelist where debate != '' AND debate NOTNULL and debate like '" + searchText + "%' order by debate");
            else
                DetailedList.ItemsSource = debatelistDatabase.Get_Debatelist("select * from debatelist where debate != '' AND debate NOTNULL and debate like '%" + searchText + "%' order by debate");
        }

        async void MemberName_Tapped(object sender, ItemTappedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Removes the previous debate's results before the new fetch. refreshdata clears
                // the table again only when it parses the response.
                searchResultDatabase.Delete_SearchResult();
                Loading_activity.IsVisible = true;
                Debatelist debate = e.Item as Debatelist;
                // The debate name is URL-encoded, and up to 5000 results starting at 0 are
                // requested in one call.
                await this.ServiceGetRequest(App.DebatesAddress + "rest/debatelist/search?debatetype=" + HttpUtility.UrlEncode(debate.debate) + "&start=0&size=5000");
                await this.refreshdata(ItemJson, "DebateSearchdata");
                Loading_activity.IsVisible = false;
                await Navigation.PushAsync(new DebatesListPage("Debate : " + debate.debate));
            }
            else
                await DisplayAlert("SelroBex", "It seems that you are offline. Please check your internet connection", "OK");
        }

        private void HomeBtn(object sender, EventArgs e)
        {
            // Replaces the whole navigation stack with a new root instead of pushing a page.
            Application.Current.MainPage = new NavigationPage(new StartupTabbedPage("1"))
            {
                BarBackgroundColor = Color.FromHex("#FF4956"),
                BarTextColor = Color.White
            };
        }

        private void AboutUsBtn(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AboutUsPage());
        }

        private async Task<string> ServiceGetRequest(string url)
        {
            // Reset first, so a failed or offline request leaves null behind, which refreshdata
            // then rejects.
            ItemJson = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    HttpClient client = new HttpClient(new HttpClientHandler());
                    HttpResponseMessage response = await client.GetAsync(url);
                    // The body is kept whatever the HTTP status. Only the exception path and the
                    // offline path leave ItemJson null.
                    ItemJson = await response.Content.ReadAsStringAsync();
                }
                catch (Exception e)
                {
                    await DisplayAlert("SelroBex", e.Message, "OK");
                }
            }
            else
                await DisplayAlert("SelroBex", "It seems that you are offline. Please check your internet connection", "OK");
            // Returns the same string in every case. Callers read the result from ItemJson
            // instead.
            return "ok";
        }

        private async Task refreshdata(string data, string methodname)
        {
            try
            {
                // Null or non-array data throws here and ends at the catch alert, leaving both
                // tables untouched.
                JArray jArray = JArray.Parse(data);
                if (methodname == "DebateList")
                {
                    // Old rows are deleted before the insert loop. If the loop then throws on an
                    // item with no "debate" key, only the rows added before that item remain.
                    debatelistDatabase.Delete_Debatelist();
                    // A single instance is filled anew for each item and passed to each Add call.
                    Debatelist debatelist = new Debatelist();
                    foreach (var item in jArray)
                    {
                        debatelist.debate = item["debate"].ToString().Trim();
                        debatelist.CustomField1 = debatelist.debate;
                        debatelistDatabase.Add_Debatelist(debatelist);
                    }
                }
                else if (methodname == "DebateSearchdata")
                {
                    searchResultDatabase.Delete_SearchResult();
                    SearchResult searchResult = new SearchResult();
                    foreach (var item in jArray)
                    {
                        searchResult.debate = item["debate"].ToString().Trim();
                        searchResult.debatedate = item["debatedate"].ToString().Trim();
                        searchResult.debatetitle = item["debatetitle"].ToString().Trim();
                        searchResult.debatetitlesubject = item["debatetitlesubject"].ToString().Trim();
                        searchResult.handle = item["handle"].ToString().Trim();
                        // Turns the "membername" array, as printed by Json.NET, into one string.
                        // Bracket-with-newline pairs and the remaining newlines are removed,
                        // leaving the quoted names separated by commas and spaces.
                        string members = item["membername"].ToString().Replace("[\n", string.Empty).Replace("\n]", string.Empty).Trim().Replace("\n", string.Empty);
                        // Removing the quotes leaves only the names and their separators.
                        searchResult.membername = members.Replace("\"", string.Empty);
                        searchResult.sessionnumber = item["sessionnumber"].ToString().Trim();
                        searchResult.resource_id = item["resource_id"].ToString().Trim();
                        searchResultDatabase.Add_SearchResult(searchResult);
                    }
                }
            }
            catch (Exception)
            {
                // Any missing key or parse error in either branch ends here. The rows stored
                // before the failure stay in the table.
                await DisplayAlert(":", "We are Unable to Get Latest Data From Web Server. Please Try Again..", "OK");
            }
        }
    }
}
