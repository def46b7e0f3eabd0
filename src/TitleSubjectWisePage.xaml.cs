/*
 * Shows a searchable list of debate subjects with their record counts and, when a subject is
 * tapped, loads its debates before opening the debate list. The list comes from a local table and
 * is shown at once. When no ComesFrom value is given and the device is online, the list is also
 * fetched from a web service, rewritten into the table and read again. Network calls go through
 * ServiceGetRequest, which leaves the body in the shared ItemJson field. refreshdata then parses
 * that field into the subject table or the search-result table, so each fetch must be awaited
 * before its parse. Searching queries the local table again with a prefix or substring match,
 * chosen by two checkboxes that are kept mutually exclusive.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Connectivity;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Plugin.LatestVersion;

namespace MiviVio
{
    public partial class TitleSubjectWisePage : ContentPage
    {
        TitleSubjectDatabase titleSubjectDatabase;
        SearchResultDatabase searchResultDatabase;
        /// <summary>
        /// Last response body from ServiceGetRequest, or null after a failed or offline request;
        /// callers pass it straight to refreshdata.
        /// </summary>
        string ItemJson;
        /// <summary>
        /// Row count of the unfiltered list, kept as a string; Search_Btn compares filtered counts
        /// against it as text to choose the label wording.
        /// </summary>
        string TotalCount;
        /// <summary>
        /// Flips on every Cell_OnAppearing call, so row shading follows the order in which cells
        /// appear rather than their index in the data.
        /// </summary>
        bool isRowEven;
        public TitleSubjectWisePage(string ComesFrom)
        {
            InitializeComponent();
            titleSubjectDatabase = new TitleSubjectDatabase();
            searchResultDatabase = new SearchResultDatabase();
            // The query adds a parenthesised copy of totalCount under the same column name;
            // MemberName_Tapped strips parentheses before parsing the number.
            var listdata = titleSubjectDatabase.Get_TitleSubject("select *,'('||totalCount||')'totalCount from titlesubject where debatetitlesubject != '' AND debatetitlesubject NOTNULL");
            DetailedList.ItemsSource = listdata;
            TotalCount = listdata.Count().ToString();
            No_Of_Rows.Text = TotalCount + " Records Found";

            // A null or empty ComesFrom triggers a network refresh; any other value only reads the
            // local table again.
            if (string.IsNullOrEmpty(ComesFrom))
            {
                // The refresh runs on the UI thread because it toggles controls and may show
                // alerts; the constructor returns before it finishes.
                Device.BeginInvokeOnMainThread(async () => {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        // Input is blocked while loading so a tap cannot start a second fetch over
                        // the shared ItemJson field.
                        Main_View.IsEnabled = false;
                        Loading_activity.IsVisible = true;
                        await ServiceGetRequest(App.DebatesAddress + "rest/titlesubjectlist/");
                        // ItemJson is a field set by ServiceGetRequest; if that request failed it
                        // is null.
                        await refreshdata(ItemJson, "TitleSubjectList");
                        // Read again after refreshdata so the list reflects the replaced table; if
                        // the refresh failed, the old rows, or whatever was written before the
                        // failure, are shown.
                        listdata = titleSubjectDatabase.Get_TitleSubject("select *,'('||totalCount||')'totalCount from titlesubject where debatetitlesubject != '' AND debatetitlesubject NOTNULL");
                        DetailedList.ItemsSource = listdata;
                        TotalCount = listdata.Count().ToString();
                        No_Of_Rows.Text = TotalCount + " Records Found";
                        Loading_activity.IsVisible = false;
                        Main_View.IsEnabled = true;


                    }
                    else
                    {
                        await DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
                    }


                });

            }
            else
            {
                listdata = titleSubjectDatabase.Get_TitleSubject("select *,'('||totalCount||')'totalCount from titlesubject where debatetitlesubject != '' AND debatetitlesubject NOTNULL");
                DetailedList.ItemsSource = listdata;
                TotalCount = listdata.Count().ToString();
                No_Of_Rows.Text = TotalCount + " Records Found";
            }
        }
        #region AboutUs Navigation
        private void HomeBtn(object sender, EventArgs e)
        {
            // Replaces the application root with a new navigation stack instead of popping, so
            // every page pushed so far is discarded.
            Application.Current.MainPage = new NavigationPage(new StartupTabbedPage("1")) { BarBackgroundColor = Color.FromHex("#FF4956"), BarTextColor = Color.White };
        }
        private void AboutUsBtn(object sender, EventArgs e)
        {

            Navigation.PushAsync(new AboutUsPage());
        }
        #endregion
        #region ListFormat_Via_Design

        void Cell_OnAppearing(object sender, EventArgs e)
        {
            var cell = (ViewCell)sender;
            if (cell.View != null)
            {
                // Only cells whose background is still the default get shaded, so a reused cell
                // keeps the colour it was first given.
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
            // Toggled even when the cell has no view or was already coloured, keeping the
            // alternation in step with the count of appearances.
            isRowEven = !isRowEven;
        }
        #endregion


        #region Filter_Checkbox_Functionality
        void Handle_CheckedChanged(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // Forces CheckBox2 to the opposite state so exactly one filter mode is on, then clears
            // the text typed for the previous mode.
            if (CheckBox.IsChecked)
            {
                CheckBox2.IsChecked = false;
            }
            else
            {
                CheckBox2.IsChecked = true;
            }
            searchbar.Text = "";
        }
        void Handle_CheckedChanged2(object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            // Mirror of Handle_CheckedChanged for the second checkbox.
            if (CheckBox2.IsChecked)
            {
                CheckBox.IsChecked = false;
            }
            else
            {
                CheckBox.IsChecked = true;
            }
            searchbar.Text = "";
        }
        #endregion
        void Search_Btn(System.Object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Any exception in the search is swallowed, leaving the previous list and label in
            // place.
            try
            {
                if (!string.IsNullOrEmpty(searchbar.Text) || searchbar.Text != "")
                {
                    TypedLabel.IsVisible = true;
                }
                else
                {
                    TypedLabel.IsVisible = false;
                }

                // Single quotes are doubled because the text is spliced into a SQL string literal;
                // for example it's becomes it''s.
                string searchText = (searchbar.Text ?? string.Empty).Replace("'", "''");
                // A checked CheckBox gives a prefix match (text%); otherwise the text may appear
                // anywhere in the subject (%text%).
                if (CheckBox.IsChecked)
                {
                    var listdata = titleSubjectDatabase.Get_TitleSubject("select *,'('||totalCount||')'totalCount from titlesubject where debatetitlesubject != '' AND debatetitlesubject NOTNULL and debatetitlesubject like '" + searchText + "%'");
                    DetailedList.ItemsSource = listdata;

                    // For example, 12 hits out of 340 shows "Showing 12/340 Records", while
                    // matching all 340 shows "340 Records Found".
                    if (listdata.Count().ToString() != TotalCount)
                    {
                        No_Of_Rows.Text = "Showing " + listdata.Count().ToString() + "/" + TotalCount + " Records";
                    }
                    else
                    {
                        No_Of_Rows.Text = TotalCount + " Records Found";
                    }
                }
                else
                {
                    var listdata = titleSubjectDatabase.Get_TitleSubject("select *,'('||totalCount||')'totalCount from titlesubject where debatetitlesubject != '' AND debatetitlesubject NOTNULL and debatetitlesubject like '%" + searchText + "%'");
                    DetailedList.ItemsSource = listdata;
                    if (listdata.Count().ToString() != TotalCount)
                    {
                        No_Of_Rows.Text = "Showing " + listdata.Count().ToString() + "/" + TotalCount + " Records";
                    }
                    else
                    {
                        No_Of_Rows.Text = TotalCount + " Records Found";
                    }
                }
                TypedLabel.Text = "Showing Results of " + searchbar.Text;
            }
            catch
            {

            }
        }
        async void MemberName_Tapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // Earlier results are cleared first, because refreshdata only appends to the
                // search-result table.
                searchResultDatabase.Delete_SearchResult();
                var item = e.Item as TitleSubject;
                int ItemCount = int.Parse(item.totalCount.Replace("(", string.Empty).Replace(")", string.Empty).Trim());
                // Subjects with fewer than 25000 records are fetched in one page of up to 25000,
                // those under 50000 in two pages, and larger ones are refused with an alert.
                if (ItemCount < 25000)
                {
                    Main_View.IsEnabled = false;
                    Loading_activity.IsVisible = true;
                    await ServiceGetRequest(App.DebatesAddress + "rest/titlesubjectlist/search?titlesubject=" + System.Web.HttpUtility.UrlEncode(item.debatetitlesubject) + "&start=0&size=25000");
                    await refreshdata(ItemJson, "debatetitlesubjectResult");
                    Loading_activity.IsVisible = false;
                    Main_View.IsEnabled = true;
                    await Navigation.PushAsync(new DebatesListPage("Subject : " + item.debatetitlesubject));
                }
                else if (ItemCount < 50000)
                {
                    Main_View.IsEnabled = false;
                    Loading_activity.IsVisible = true;
                    for (int i = 0; i <= 1; i++)
                    {
                        // For a count of 30000, this requests start=0 and then start=25000; each
                        // page is appended, so both end up in the cleared table.
                        var start = i * 25000;
                        await ServiceGetRequest(string.Format(App.DebatesAddress + "rest/titlesubjectlist/search?titlesubject={0}&start={1}&size=25000", System.Web.HttpUtility.UrlEncode(item.debatetitlesubject), start));
                        await refreshdata(ItemJson, "debatetitlesubjectResult");
                    }
                    Loading_activity.IsVisible = false;
                    Main_View.IsEnabled = true;
                    await Navigation.PushAsync(new DebatesListPage("Subject : " + item.debatetitlesubject));
                }
                else
                {
                    Main_View.IsEnabled = true;
                    await DisplayAlert("Debate Archive", "Too Many Records. Kindly Use Guided Search From Home", "OK");
                }
                // Re-enabled on every branch, including the refused case, where it was never
                // disabled.
                Main_View.IsEnabled = true;

            }
            else
            {
                await DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
            }
        }
        /// <summary>
        /// Stores the response body in ItemJson rather than returning it; the returned string is
        /// always "ok". Failures show an alert and leave ItemJson null.
        /// </summary>
        private async Task<string> ServiceGetRequest(string url)
        {
            // Cleared first so a failed call cannot leave the previous response to be parsed
            // again.
            ItemJson = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    // The body is read whatever the HTTP status, so a non-success response is
                    // passed on and parsed like any other.
                    ItemJson = await (await new HttpClient(new HttpClientHandler()).GetAsync(url)).Content.ReadAsStringAsync();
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
            return "ok";
        }
        private async Task refreshdata(string data, string methodname)
        {
            try
            {
                // A null ItemJson from a failed request makes this throw, so the user sees this
                // method's alert after ServiceGetRequest's own.
                var jArray = JArray.Parse(data);

                if (methodname == "TitleSubjectList")
                {
                    // The table is emptied only once the data has parsed as an array; a missing
                    // key later in the loop leaves it partly filled.
                    titleSubjectDatabase.Delete_TitleSubject();
                    TitleSubject titleSubject = new TitleSubject();
                    foreach (var item in jArray)
                    {
                        titleSubject.debatetitlesubject = item["debatetitlesubject"].ToString().Trim();
                        titleSubject.totalCount = item["totalCount"].ToString().Trim();
                        titleSubjectDatabase.Add_TitleSubject(titleSubject);
                    }
                }
                else if (methodname == "debatetitlesubjectResult")
                {
                    // Rows are appended without deleting; MemberName_Tapped clears the table once
                    // before fetching its pages.
                    SearchResult searchResult = new SearchResult();
                    foreach (var item in jArray)
                    {
                        searchResult.debate = item["debate"].ToString().Trim();
                        searchResult.debatedate = item["debatedate"].ToString().Trim();

                        searchResult.debatetitle = item["debatetitle"].ToString().Trim();
                        searchResult.debatetitlesubject = item["debatetitlesubject"].ToString().Trim();
                        searchResult.handle = item["handle"].ToString().Trim();

                        // The member name arrives as a JSON array; newlines, the brackets and
                        // quotes are stripped to flatten it into one string.
                        string raw = item["membername"].ToString().Replace("[\n", string.Empty).Replace("\n]", string.Empty).Trim().Replace("\n", string.Empty);
                        // Quotes are removed as well, leaving the names with their separating
                        // commas.
                        string members = raw.Replace("\"", string.Empty);

                        searchResult.membername = members;
                        // A missing sessionnumber or resource_id key gives null, ToString throws,
                        // and a single space is stored instead; other fields have no such guard,
                        // so a missing one jumps to the outer catch after the earlier rows were
                        // saved.
                        try
                        {
                            searchResult.sessionnumber = item["sessionnumber"].ToString().Trim();
                        }
                        catch
                        {
                            searchResult.sessionnumber = " ";
                        }
                        try
                        {
                            searchResult.resource_id = item["resource_id"].ToString().Trim();
                        }
                        catch
                        {
                            searchResult.resource_id = " ";
                        }
                        searchResultDatabase.Add_SearchResult(searchResult);
                    }
                }
            }
            catch
            {
                // Only the loader is hidden here; callers re-enable Main_View after this returns.
                Loading_activity.IsVisible = false;
                await DisplayAlert(":", "We are Unable to Get Latest Data From Web Server. Please Try Again..", "OK");
            }
        }
    }
}
