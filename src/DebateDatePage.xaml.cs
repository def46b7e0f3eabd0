/*
 * Shows the debate dates kept in a local DebateDate table, each with its record count, lets the
 * user filter them, and opens the debates for a tapped date. The constructor first fills the list
 * from the local table. When ComesFrom is null or empty and the device is online, it also fetches
 * the date list from the web service, rebuilds the table through refreshdata and reloads the list.
 * Tapping a date empties the SearchResult table, downloads that date's records into it in pages of
 * 25000, then opens DebatesListPage. ServiceGetRequest leaves the response body in the shared
 * ItemJson field for refreshdata to parse, so each request must be parsed before the next one is
 * sent.
 */
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MiviVio
{
    public partial class DebateDatePage : ContentPage
    {        

        /// <summary>
        /// Number of all dates, stored as a string whenever the full list is loaded; Search_Btn
        /// compares the filtered count with it to choose the label text.
        /// </summary>
        private string TotalCount;
        /// <summary>
        /// Body of the last response; ServiceGetRequest resets it to null first, so it stays null
        /// after a failed or offline request.
        /// </summary>
        private string ItemJson;
        /// <summary>
        /// Flips on every cell appearance, so the shading follows the order in which cells appear,
        /// not their position in the list.
        /// </summary>
        bool isRowEven;        
        DebateDateDatabase debateDateDatabase;
        SearchResultDatabase searchResultDatabase;

        public DebateDatePage(string ComesFrom)
        {
            InitializeComponent();           
            debateDateDatabase = new DebateDateDatabase();
            searchResultDatabase = new SearchResultDatabase();

            // The concatenation wraps totalcount in parentheses, so 120 becomes "(120)";
            // MemberName_Tapped removes them again before parsing. Empty and null dates are
            // excluded, and ordering by year, then month, then day lists the newest date first.
            IEnumerable<DebateDate> listdata = debateDateDatabase.Get_DebateDate("SELECT *,'('||totalcount||')'totalcount FROM DebateDate where debatedate != '' AND debatedate NOTNULL order by strftime('%Y',debatedate) DESC,strftime('%m',debatedate) DESC,strftime('%d',debatedate) DESC");
            DetailedList.ItemsSource = listdata;
            TotalCount = listdata.Count().ToString();
            No_Of_Rows.Text = TotalCount + " Dates Found";            

            if (string.IsNullOrEmpty(ComesFrom))
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // Disabling the view and showing the indicator stops taps while the table
                        // is being replaced.
                        Main_View.IsEnabled = false;
                        Loading_activity.IsVisible = true;
                        await ServiceGetRequest(App.DebatesAddress + "rsd/rest/debatedatelist");
                        // "Dates" selects the refreshdata branch that deletes and rewrites the
                        // DebateDate table.
                        await refreshdata(ItemJson, "Dates");
                        listdata = debateDateDatabase.Get_DebateDate("SELECT *,'('||totalcount||')'totalcount FROM DebateDate where debatedate != '' AND debatedate NOTNULL order by strftime('%Y',debatedate) DESC,strftime('%m',debatedate) DESC,strftime('%d',debatedate) DESC");
                        DetailedList.ItemsSource = listdata;
                        TotalCount = listdata.Count().ToString();
                        No_Of_Rows.Text = TotalCount + " Dates Found";
                        Loading_activity.IsVisible = false;
                        Main_View.IsEnabled = true;
                    }
                    else
                    {
                        await DisplayAlert("SelroBex", "It seems that you are offline. Please check your internet connection", "OK");
                    }
                });

                // The posted refresh runs after the constructor returns; this return skips the
                // second local load below, which would only repeat the load at the top.
                return;
            }
            listdata = debateDateDatabase.Get_DebateDate("SELECT *,'('||totalcount||')'totalcount FROM DebateDate where debatedate != '' AND debatedate NOTNULL order by strftime('%Y',debatedate) DESC,strftime('%m',debatedate) DESC,strftime('%d',debatedate) DESC");
            DetailedList.ItemsSource = listdata;
            TotalCount = listdata.Count().ToString();
            No_Of_Rows.Text = TotalCount + " Dates Found";
        }
	    
        /// <summary>
        /// Only views that still have the default background are coloured, so a reused cell keeps
        /// the colour it was first given.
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

       

        /// <summary>
        /// Runs on every text change and keeps dates whose text contains the typed text; for
        /// example, "2015" keeps every date containing 2015. Single quotes are doubled so the typed
        /// text stays inside the SQL literal, and a null search text counts as empty. Any exception
        /// leaves the previous list and label unchanged.
        /// </summary>
        void Search_Btn(object sender, TextChangedEventArgs e)
        {
            try
            {
                IEnumerable<DebateDate> listdata = debateDateDatabase.Get_DebateDate("SELECT *,'('||totalcount||')'totalcount FROM DebateDate where debatedate != '' AND debatedate NOTNULL and debatedate like '%" + (searchbar.Text ?? string.Empty).Replace("'", "''") + "%' order by strftime('%Y',debatedate) DESC,strftime('%m',debatedate) DESC,strftime('%d',debatedate) DESC");
                DetailedList.ItemsSource = listdata;
                // With 12 matches out of 340 the label reads "Showing 12/340 Dates"; an empty
                // search matches every date and shows the total.
                if (listdata.Count().ToString() != TotalCount)
                {
                    No_Of_Rows.Text = "Showing " + listdata.Count().ToString() + "/" + TotalCount + " Dates";
                }
                else
                {
                    No_Of_Rows.Text = TotalCount + " Records Found";
                }
                TypedLabel.Text = "Showing Results of " + searchbar.Text;
            }
            catch { }
        }

        async void MemberName_Tapped(object sender, ItemTappedEventArgs e)
        {
            searchResultDatabase.Delete_SearchResult();
            DebateDate currentRecord = e.Item as DebateDate;
            // The list query delivers totalcount as "(120)"; removing the parentheses leaves 120
            // to parse.
            int currentRecordcount = int.Parse(currentRecord.totalcount.Replace("(",string.Empty).Replace(")", string.Empty).Trim());

            // Below 25000 records one request is made, from 25000 to 49999 two requests, and 50000
            // or more are refused with an alert.
            if (currentRecordcount < 25000)
            {
                Main_View.IsEnabled = false;
                Loading_activity.IsVisible = true;
                // A size of 25000 equals the threshold, so this single page holds every record for
                // the date.
                await ServiceGetRequest(App.DebatesAddress + "rsd/rest/debatedatelist/search?debatedate=" + currentRecord.debatedate + "&start=0&size=25000");
                // Any method name other than "Dates" goes to the SearchResult branch, which only
                // appends rows; the table was emptied at the start of this handler.
                await refreshdata(ItemJson, "dated");
                Loading_activity.IsVisible = false;
                Main_View.IsEnabled = true;


                await Navigation.PushAsync(new DebatesListPage("Debate Dated : " + currentRecord.debatedate));          


            }
            else if (currentRecordcount < 50000)
            {
                Main_View.IsEnabled = false;
                Loading_activity.IsVisible = true;

                // Two pages, start 0 and start 25000, each up to 25000 rows, kept together.
                for (int i = 0; i <= 1; i++)
                {
                    // i = 0 requests start=0 and i = 1 requests start=25000, so the two pages
                    // cover records 0 through 49999.
                    await ServiceGetRequest(App.DebatesAddress + "rsd/rest/debatedatelist/search?debatedate=" + currentRecord.debatedate + "&start=" + i * 25000 + "&size=25000");
                    await refreshdata(ItemJson, "dated");
                }
                
                Loading_activity.IsVisible = false;
                Main_View.IsEnabled = true;
                await Navigation.PushAsync(new DebatesListPage("Debate Dated : " + currentRecord.debatedate));

            }

            else
            {
                Main_View.IsEnabled = true;
                await DisplayAlert("SelroBex", "Too Many Records. Kindly Use Guided Search From Home", "OK");
            }


            // Runs after every branch, so the view is enabled again whichever count was found.
            Main_View.IsEnabled = true;

        }

        private void HomeBtn(object sender, EventArgs e)
        {
            // Replaces the whole navigation stack with a new root page instead of pushing onto the
            // current one.
            Application.Current.MainPage = new NavigationPage(new StartupTabbedPage("1"))
            {
                BarBackgroundColor = Color.FromHex("#FF4956"),
                BarTextColor = Color.White,
            };
        }

        private void AboutUsBtn(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AboutUsPage());
        }

        /// <summary>
        /// Always returns "ok"; the real result is left in ItemJson. An offline device or a thrown
        /// exception is reported in an alert and leaves ItemJson null.
        /// </summary>
        async Task<string> ServiceGetRequest(string url)
        {
            ItemJson = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                
                try
                {
                    var httpClient = new HttpClient(new HttpClientHandler());
                    var response = await httpClient.GetAsync(url);

                    // ItemJson is cleared before each request, so after a failed or offline request
                    // the caller parses null and alerts.
                    ItemJson = await response.Content.ReadAsStringAsync();

                }
                catch (Exception ex)
                {
                    await DisplayAlert("SelroBex", ex.Message, "OK");
                }


            }
            else
            {
                await DisplayAlert("SelroBex", "It seems that you are offline. Please check your internet connection", "OK");
            }


            return "ok";
        }

        /// <summary>
        /// Parses data as a JSON array; null data from a failed request, or invalid JSON, lands in
        /// the catch and shows an alert.
        /// </summary>
        async Task refreshdata(string data, string methodname)
        {

            try
            {
                var ItemsDetails = JArray.Parse(data);

                if (methodname == "Dates")
                {
                    // The whole table is deleted before the new rows are read, so a parse failure
                    // after this point leaves only the rows already added.
                    debateDateDatabase.Delete_DebateDate();

                    DebateDate item = new DebateDate();
                    foreach (JToken token in ItemsDetails)
                    {
                        // A missing "debatedate" or "totalcount" key makes ToString throw, which
                        // stops the loop and goes to the outer catch.
                        item.debatedate = token["debatedate"].ToString().Trim();
                        item.totalcount = token["totalcount"].ToString().Trim();                       
                        debateDateDatabase.Add_DebateDate(item);

                    }
                }
                else
                {
                    SearchResult item = new SearchResult();
                    foreach (JToken token in ItemsDetails)
                    {
                        item.debate = token["debate"].ToString().Trim();
                        item.debatedate = token["debatedate"].ToString().Trim();
                        item.debatetitle = token["debatetitle"].ToString().Trim();
                        item.debatetitlesubject = token["debatetitlesubject"].ToString().Trim();
                        item.handle = token["handle"].ToString().Trim();

                        // membername comes back as a JSON array; the brackets, the newlines and
                        // the quotes are stripped so the stored value is plain text.
                        var members = token["membername"].ToString().Replace("[\n",string.Empty).Replace("\n]", string.Empty).Trim().Replace("\n",string.Empty);
                        item.membername = members.Replace("\"", string.Empty); 
                        // sessionnumber and resource_id are optional: a missing key is stored as a
                        // single space rather than ending the import.
                        try { item.sessionnumber = token["sessionnumber"].ToString().Trim(); } catch { item.sessionnumber = " "; }
                        try { item.resource_id = token["resource_id"].ToString().Trim(); } catch { item.resource_id = " "; }
                        searchResultDatabase.Add_SearchResult(item);

                    }
                }
            }
            catch (Exception)
            {
                await DisplayAlert("SelroBex", "We are Unable to Get Latest Data From Web Server. Please Try Again..", "OK");
            }

        }

    }
}
