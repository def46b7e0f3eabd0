/*
 * Shows the debate sessions held in a local SQLite table, lets the user filter them by the start
 * of the session number, and opens the debates of a tapped session. When built with a null or
 * empty argument, the page first downloads the session list, replaces the local table with it and
 * queries again. Tapping a session clears the stored search results, downloads that session's
 * debates in pages of 25000 into them, and then opens DebatesListPage. ServiceGetRequest and
 * refreshdata pass data through the shared ItemJson field, so each request must be awaited before
 * its result is parsed.
 */
using System;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviVio
{
    public partial class SessionNumberPage : ContentPage
    {
        /// <summary>
        /// Unfiltered session count, kept as a string; Search_Btn compares each filtered count
        /// against it to choose the label text.
        /// </summary>
        private string TotalCount;
        /// <summary>
        /// Raw response body of the latest ServiceGetRequest call; it is reset to null when each
        /// request starts.
        /// </summary>
        private string ItemJson;
        /// <summary>
        /// Flips on every cell appearance to alternate row colours; it is page-wide state, not tied
        /// to a row's index.
        /// </summary>
        bool isRowEven;
        SearchResultDatabase searchResultDatabase;
        DebateSessionDatabase debateSessionDatabase;
        public SessionNumberPage(string ComesFrom)
        {
            InitializeComponent();
            debateSessionDatabase = new DebateSessionDatabase();
            searchResultDatabase = new SearchResultDatabase();

            // Keeps rows with a non-empty, non-null session number and sorts them as integers so
            // that 10 comes before 9. It wraps totalcount in parentheses for display, so 1234
            // becomes "(1234)", and MemberName_Tapped strips them off again.
            var listdata = debateSessionDatabase.Get_DebateSession("select *,'('||totalcount||')'totalcount from DebateSession where sessionnumber != '' AND sessionnumber NOTNULL order by cast(sessionnumber as int) desc");
            DetailedList.ItemsSource = listdata;
            TotalCount = listdata.Count().ToString();
            No_Of_Rows.Text = TotalCount + " Sessions Found";

            // A null or empty ComesFrom refreshes from the server; any other value shows only the
            // stored rows.
            if (string.IsNullOrEmpty(ComesFrom))
            {
                // Posted to the main thread so the async fetch and the UI changes run after the
                // constructor has returned.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // The page is disabled and the spinner shown while the table is rewritten;
                        // both are undone after the new query.
                        Main_View.IsEnabled = false;
                        Loading_activity.IsVisible = true;
                        await ServiceGetRequest(App.DebatesAddress + "api/rest/sessionlist/");
                        // ItemJson is null if this request fails, so refreshdata's catch shows the
                        // retry alert.
                        await refreshdata(ItemJson, "sessionnumber");
                        // Queried again because refreshdata has replaced the table contents.
                        listdata = debateSessionDatabase.Get_DebateSession("select *,'('||totalcount||')'totalcount from DebateSession where sessionnumber != '' AND sessionnumber NOTNULL order by cast(sessionnumber as int) desc");
                        DetailedList.ItemsSource = listdata;
                        TotalCount = listdata.Count().ToString();
                        No_Of_Rows.Text = TotalCount + " Sessions Found";
                        Loading_activity.IsVisible = false;
                        Main_View.IsEnabled = true;
                    }
                    else
                    {
                        await DisplayAlert("House Debates", "It seems that you are offline. Please check your internet connection", "OK");
                    }
                });
            }
            else
            {
                listdata = debateSessionDatabase.Get_DebateSession("select *,'('||totalcount||')'totalcount from DebateSession where sessionnumber != '' AND sessionnumber NOTNULL order by cast(sessionnumber as int) desc");
                DetailedList.ItemsSource = listdata;
                TotalCount = listdata.Count().ToString();
                No_Of_Rows.Text = TotalCount + " Sessions Found";
            }
        }

        /// <summary>
        /// A cell still on the default background gets the tinted colour when isRowEven is true and
        /// white otherwise. The flag flips on every call, even for a cell with no view or one
        /// already coloured, so shading follows the order in which cells appear.
        /// </summary>
        void Cell_OnAppearing(object sender, EventArgs e)
        {
            var cell = (ViewCell)sender;
            if (cell.View != null)
            {
                if (cell.View.BackgroundColor == default(Color))
                {
                    if (isRowEven)
                    {
                        cell.View.BackgroundColor = Color.FromHex("#FCF2F0");
                    }
                    else
                    {
                        cell.View.BackgroundColor = Color.FromHex("#FFFFFF");
                    }
                }
            }
            isRowEven = !isRowEven;
        }

        void Search_Btn(object sender, TextChangedEventArgs e)
        {
            // Single quotes are doubled because the text goes inside an SQL string literal; null
            // text counts as empty and so matches every session.
            string searchText = (searchbar.Text ?? string.Empty).Replace("'", "''");
            // LIKE with a trailing % matches session numbers that start with the typed text, e.g.
            // "1" matches 1, 10 and 112.
            var listdata = debateSessionDatabase.Get_DebateSession("select *,'('||totalcount||')'totalcount from DebateSession where sessionnumber != '' AND sessionnumber NOTNULL and sessionnumber like '" + searchText + "%' order by cast(sessionnumber as int) desc");
            DetailedList.ItemsSource = listdata;
            // When the filter shows fewer rows than exist, the label reads e.g. "Showing 3/120
            // Sessions".
            if (listdata.Count().ToString() != TotalCount)
            { No_Of_Rows.Text = "Showing " + listdata.Count().ToString() + "/" + TotalCount + " Sessions"; }
            else { No_Of_Rows.Text = TotalCount + " Sessions Found"; }
            TypedLabel.Text = "Showing Results of " + searchbar.Text;
        }

        async void MemberName_Tapped(object sender, ItemTappedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Cleared first because refreshdata only appends search results.
                searchResultDatabase.Delete_SearchResult();
                DebateSession currentRecord = e.Item as DebateSession;
                // totalcount is in the "(n)" display form, so the parentheses are removed before
                // parsing. For example "(30000)" gives 30000, which takes the two-page branch.
                int Count = Int32.Parse(currentRecord.totalcount.Replace("(", string.Empty).Replace(")", string.Empty).Trim());
                if (Count < 25000)
                {
                    Main_View.IsEnabled = false;
                    Loading_activity.IsVisible = true;
                    // The session number is padded to three digits, e.g. "7" becomes "007"; under
                    // 25000 records, a single page holds the whole session.
                    await ServiceGetRequest(App.DebatesAddress + "api/rest/sessionlist/search?sessionno=" + currentRecord.sessionnumber.PadLeft(3, '0') + "&start=0&size=25000");
                    await refreshdata(ItemJson, "sessionNumber");
                    Loading_activity.IsVisible = false;
                    Main_View.IsEnabled = true;

                    await Navigation.PushAsync(new DebatesListPage("Session Number : " + currentRecord.sessionnumber));
                }
                else if (Count < 50000)
                {
                    Main_View.IsEnabled = false;
                    Loading_activity.IsVisible = true;
                    // Pages start at 0 and 25000, which covers up to 50000 records. Each page is
                    // parsed before the next request overwrites ItemJson.
                    for (int Loopcount = 0; Loopcount <= 1; Loopcount++)
                    {
                        int index = Loopcount * 25000;
                        await ServiceGetRequest(string.Format(App.DebatesAddress + "api/rest/sessionlist/search?sessionno={0}&start={1}&size=25000", currentRecord.sessionnumber.PadLeft(3, '0'), index));
                        // "sessionNumber" does not equal "sessionnumber", so refreshdata takes its
                        // search-result branch.
                        await refreshdata(ItemJson, "sessionNumber");
                    }
                    Loading_activity.IsVisible = false;
                    Main_View.IsEnabled = true;
                    await Navigation.PushAsync(new DebatesListPage("Session Number : " + currentRecord.sessionnumber));
                }
                else
                {
                    Main_View.IsEnabled = true;
                    await DisplayAlert("House Debates", "Too Many Records. Kindly Use Guided Search From Home", "OK");
                }
                Main_View.IsEnabled = true;
            }
            else
            {
                await DisplayAlert("House Debates", "It seems that you are offline. Please check your internet connection", "OK");
            }
        }

        void HomeBtn(object sender, EventArgs e)
        {
            // Replaces the whole navigation stack with a new root page instead of pushing onto it.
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

        /// <summary>
        /// The body is stored in ItemJson whatever the status code, and the returned string is
        /// always "ok". If the request throws or the device is offline, an alert is shown and
        /// ItemJson stays null.
        /// </summary>
        async System.Threading.Tasks.Task<string> ServiceGetRequest(string url)
        {
            ItemJson = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var client = new HttpClient(new HttpClientHandler());
                    var response = await client.GetAsync(url);
                    ItemJson = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    await DisplayAlert("House Debates", ex.Message, "OK");
                }
            }
            else
            {
                await DisplayAlert("House Debates", "It seems that you are offline. Please check your internet connection", "OK");
            }
            return "ok";
        }

        async System.Threading.Tasks.Task refreshdata(string data, string methodname)
        {
            try
            {
                // A body that is not a JSON array makes Parse throw, which ends in the catch
                // below.
                var jsonvalue = JArray.Parse(data);
                if (methodname == "sessionnumber")
                {
                    // The table is emptied first, so afterwards it holds only the server's list.
                    debateSessionDatabase.Delete_DebateSession();
                    DebateSession records = new DebateSession();
                    foreach (var item in jsonvalue)
                    {
                        // Going through int drops leading zeros, e.g. "007" becomes "7";
                        // MemberName_Tapped pads the number back.
                        records.sessionnumber = Int32.Parse(item["sessionnumber"].ToString().Trim()).ToString();
                        records.totalcount = item["totalcount"].ToString().Trim();
                        debateSessionDatabase.Add_DebateSession(records);
                    }
                }
                else
                {
                    // Each page adds rows to the existing ones; the caller clears the table before
                    // the first page.
                    SearchResult records = new SearchResult();
                    foreach (var item in jsonvalue)
                    {
                        records.debate = item["debate"].ToString().Trim();
                        records.debatedate = item["debatedate"].ToString().Trim();
                        records.debatetitle = item["debatetitle"].ToString().Trim();
                        records.debatetitlesubject = item["debatetitlesubject"].ToString().Trim();
                        records.handle = item["handle"].ToString().Trim();
                        // membername can arrive as a JSON array, so its brackets, newlines and
                        // quotes are stripped to leave plain text.
                        string membername = item["membername"].ToString().Replace("[\n", string.Empty).Replace("\n]", string.Empty).Trim().Replace("\n", string.Empty);
                        records.membername = membername.Replace("\"", string.Empty);
                        records.sessionnumber = item["sessionnumber"].ToString().Trim();
                        records.resource_id = item["resource_id"].ToString().Trim();
                        searchResultDatabase.Add_SearchResult(records);
                    }
                }
            }
            catch (Exception)
            {
                // Only the spinner is hidden here; the callers re-enable the main view after
                // refreshdata returns.
                Loading_activity.IsVisible = false;
                await DisplayAlert(":", "We are Unable to Get Latest Data From Web Server. Please Try Again..", "OK");
            }
        }
    }
}
