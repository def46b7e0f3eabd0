/*
 * Lists member names with their totals from a local MemberName table, lets the user filter them
 * and opens the debates a chosen member took part in. A non-empty constructor argument shows the
 * stored table as it is; otherwise, when online, the page downloads the member list, rebuilds the
 * table and reloads it. Each network call goes through ServiceGetRequest, which leaves the
 * response text in ItemJson; the caller then passes that field to refreshdata, which parses it as
 * a JSON array and writes rows to the table selected by its method name. Tapping a member clears
 * the SearchResult table, fetches that member's debates in pages of 25000 and opens a
 * DebatesListPage. TotalCount keeps the unfiltered count that the search counter compares against.
 */
namespace MiviVio
{
    using Newtonsoft.Json.Linq;
    using System;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Plugin.Connectivity;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NameWaisePage : ContentPage
    {
        DebateDateDatabase debateDateDatabase;
        DebateSessionDatabase debateSessionDatabase;
        MemberNameDatabase memberNameDatabase;
        /// <summary>
        /// Response body of the latest ServiceGetRequest. It is reset to null at the start of each
        /// request, so callers must read it right after awaiting the request.
        /// </summary>
        string ItemJson;
        /// <summary>
        /// Flipped once per appearing cell so that neighbouring cells alternate their background
        /// colour.
        /// </summary>
        bool isRowEven;
        /// <summary>
        /// Count of the unfiltered member list, kept as text; the search handler compares filtered
        /// counts with it as strings.
        /// </summary>
        string TotalCount;
        SearchResultDatabase searchResultDatabase;
        public NameWaisePage(string comesfrom)
        {
            this.InitializeComponent();
            memberNameDatabase = new MemberNameDatabase();
            searchResultDatabase = new SearchResultDatabase();
            debateDateDatabase = new DebateDateDatabase();
            debateSessionDatabase = new DebateSessionDatabase();
            // The query wraps totalcount in parentheses and aliases it back to totalcount, so 12
            // is shown as "(12)"; blank and null names are left out.
            var listdata = memberNameDatabase.Get_MemberName("select membername,'('||totalcount||')'totalcount from MemberName where membername != '' AND membername NOTNULL");
            // Add Binding To Listview
            if (!string.IsNullOrEmpty(comesfrom))
            {
                listdata = memberNameDatabase.Get_MemberName("select membername,'('||totalcount||')'totalcount from MemberName where membername != '' AND membername NOTNULL");
                DetailedList.ItemsSource = listdata;
                TotalCount = listdata.Count().ToString();
                No_Of_Rows.Text = TotalCount +" Members Found";
            }
            else
            {
                // The download is queued as a main-thread callback, so the constructor first
                // finishes with the stored rows, and the callback replaces them once the download
                // and refresh are done.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (CrossConnectivity.Current.IsConnected)
                    {
                        Main_View.IsEnabled = false;
                        Loading_activity.IsVisible = true;
                        // Order matters: the request must fill ItemJson before refreshdata reads
                        // it and rewrites the table, and only then is the list queried again.
                        await ServiceGetRequest(App.DebatesAddress + "api/rest/memberlist/");
                        await this.refreshdata(ItemJson, "memberlist");
                        listdata = memberNameDatabase.Get_MemberName("select membername,'('||totalcount||')'totalcount from MemberName where membername != '' AND membername NOTNULL");
                        DetailedList.ItemsSource = listdata;
                        TotalCount = listdata.Count().ToString();
                        No_Of_Rows.Text = TotalCount + " Members Found";
                        Loading_activity.IsVisible = false;
                        Main_View.IsEnabled = true;
                    }
                    else
                    {
                        await DisplayAlert("Council Debate", "It seems that you are offline. Please check your internet connection", "OK");
                    }
                });
            }

            // Runs on both paths before any download completes, so the list first shows whatever
            // the table already holds.
            DetailedList.ItemsSource = listdata;
            TotalCount = listdata.Count().ToString();
            No_Of_Rows.Text = TotalCount + " Members Found";
            Main_View.IsEnabled = true;
        }
        /// <summary>
        /// Replaces the whole navigation stack with a new NavigationPage rooted at the tabbed start
        /// page; the casts below hold because MainPage was just set to a NavigationPage.
        /// </summary>
        void HomeBtn(object sender, EventArgs e)
        {
            Application.Current.MainPage = new NavigationPage(new StartupTabbedPage("1"));
            ((NavigationPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex("#FF4956");
            ((NavigationPage)Application.Current.MainPage).BarTextColor = Color.White;
        }
        void AboutUsBtn(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AboutUsPage());
        }
        /// <summary>
        /// Only cells whose view still has the default background are coloured, so a cell that
        /// appears again keeps its first colour. The flag flips on every call, even for cells that
        /// are skipped, so the stripes follow the order in which cells appear, not their row index.
        /// </summary>
        void Cell_OnAppearing(object sender, EventArgs e)
        {
            ViewCell viewcell = (ViewCell)sender;
            if (viewcell.View != null)
            {
                if (viewcell.View.BackgroundColor == default(Color))
                {
                    if (isRowEven)
                    {
                        viewcell.View.BackgroundColor = Color.FromHex("#FCF2F0");
                    }
                    else
                    {
                        viewcell.View.BackgroundColor = Color.FromHex("#FFFFFF");
                    }
                }
            }

            isRowEven = !isRowEven;
        }
        /// <summary>
        /// The two check boxes act as a pair: checking one unchecks the other and unchecking one
        /// checks the other. The search text is cleared when the mode changes.
        /// </summary>
        void Handle_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            if(CheckBox.IsChecked)
            {
                CheckBox2.IsChecked = false;
            }
            else
            {
                CheckBox2.IsChecked = true;
            }

            searchbar.Text = "";
        }
        void Handle_CheckedChanged2(object sender, CheckedChangedEventArgs e)
        {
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
        
        /// <summary>
        /// A checked CheckBox means prefix matching (LIKE 'text%'); otherwise names containing the
        /// text anywhere match (LIKE '%text%').
        /// </summary>
        void Search_Btn(object sender, TextChangedEventArgs e)
        {
            if (!string.IsNullOrEmpty(searchbar.Text) || searchbar.Text != "")
            {
                TypedLabel.IsVisible = true;
            }
            else
            {
                TypedLabel.IsVisible = false;
            }

            TypedLabel.Text = "Showing Results of "+searchbar.Text;
            // Single quotes are doubled to fit the SQL string literal, so O'Brien becomes
            // O''Brien; with empty text both patterns match every row and the counter reads "N
            // Members Found".
            string searchText = (searchbar.Text ?? string.Empty).Replace("'", "''");
            if (CheckBox.IsChecked == true)
            {
                var filtered_record = memberNameDatabase.Get_MemberName("select membername,'('||totalcount||')'totalcount from MemberName where membername != '' AND membername NOTNULL and membername like '"+searchText+"%'");
                DetailedList.ItemsSource = filtered_record;
                int count = filtered_record.Count();
                // When only some rows match, e.g. 7 of 120, the label reads "Showing 7/120
                // Members".
                if (count.ToString() != TotalCount)
                {
                    No_Of_Rows.Text = "Showing " + filtered_record.Count().ToString() + "/" + TotalCount + " Members";
                }
                else
                {
                    No_Of_Rows.Text = TotalCount + " Members Found";
                }
            }
            else
            {
                var filtered_record = memberNameDatabase.Get_MemberName("select membername,'('||totalcount||')'totalcount from MemberName where membername != '' AND membername NOTNULL and membername like '%" + searchText + "%'");
                DetailedList.ItemsSource = filtered_record;
                int count = filtered_record.Count();
                if (count.ToString() != TotalCount)
                {
                    No_Of_Rows.Text = "Showing " + filtered_record.Count().ToString() + "/" + TotalCount + " Members";
                }
                else
                {
                    No_Of_Rows.Text = TotalCount + " Members Found";
                }
            }
        }

        /// <summary>
        /// Only one member's results should be listed, so the SearchResult table is cleared first.
        /// Fewer than 25000 records take one request, 25000 to 49999 take two pages, and 50000 or
        /// more only show an alert.
        /// </summary>
        async void MemberName_Tapped(object sender, ItemTappedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                searchResultDatabase.Delete_SearchResult();
                var member = e.Item as MemberName;
                // totalcount arrives as text such as "(30000)"; the parentheses are stripped and
                // the rest parsed, and Int32.Parse throws if what remains is not an integer.
                int membercount = Int32.Parse(member.totalcount.Replace("(", string.Empty).Replace(")", string.Empty).Trim());
                if( membercount < 25000)
                {
                    Main_View.IsEnabled = false;
                    Loading_activity.IsVisible = true;
                    // The member name is URL-encoded so spaces and symbols survive in the query
                    // string.
                    await ServiceGetRequest(App.DebatesAddress + "api/rest/memberlist/search?membername="+System.Web.HttpUtility.UrlEncode(member.membername)+"&start=0&size=25000");
                    await this.refreshdata(ItemJson, "memberwisedata");
                    Loading_activity.IsVisible = false;
                    Main_View.IsEnabled = true;
                    await Navigation.PushAsync(new DebatesListPage("Debates in which " + member.membername + " Participated"));
                }
                else if (membercount < 50000)
                {
                    Main_View.IsEnabled = false;
                    Loading_activity.IsVisible = true;
                    for (int i = 0; i <= 1; i++)
                    {
                        // i = 0 gives start 0 and i = 1 gives start 25000, together covering up to
                        // 50000 rows; each page is appended to the SearchResult table.
                        int start = i * 25000;
                        await ServiceGetRequest(App.DebatesAddress + $"api/rest/memberlist/search?membername={System.Web.HttpUtility.UrlEncode(member.membername)}&start={start}&size=25000");
                        await refreshdata(ItemJson, "memberwisedata");
                    }
                    Loading_activity.IsVisible = false;
                    Main_View.IsEnabled = true;
                    await Navigation.PushAsync(new DebatesListPage("Debates in which "+member.membername+" Participated"));
                }
                else
                {
                    Main_View.IsEnabled = true;
                    await DisplayAlert("Council Debate", "Too Many Records. Please use Guided Search From Home", "OK");
                }
                // Re-enables the page whichever branch ran.
                Main_View.IsEnabled = true;
            }
            else
            {
                Loading_activity.IsVisible = false;
                await DisplayAlert("Council Debate", "It seems that you are offline. Please check your internet connection", "OK");
            }
        }

        /// <summary>
        /// Fetches the URL as a string into ItemJson. On an exception or when offline, it hides the
        /// loader, shows an alert and leaves ItemJson null.
        /// </summary>
        async Task<string> ServiceGetRequest(string url)
        {
            ItemJson = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    HttpClientHandler handler = new HttpClientHandler();
                    HttpClient client = new HttpClient(handler);
                    ItemJson = await client.GetStringAsync(url);
                }
                catch (Exception ex)
                {
                    Loading_activity.IsVisible = false;
                    await DisplayAlert("Council Debate", ex.Message, "OK");
                }
            }
            else
            {
                Loading_activity.IsVisible = false;
                await DisplayAlert("Council Debate", "It seems that you are offline. Please check your internet connection", "OK");
            }
            // The return value is always "ok"; callers read the response from ItemJson, which
            // is null when the request fails.
            return "ok";
        }

        /// <summary>
        /// Data that does not parse as a JSON array, or a token that raises an exception, ends in
        /// the catch: the loader is hidden, an alert is shown, and rows already written stay.
        /// "memberlist" empties MemberName before adding; "memberwisedata" appends, so the caller
        /// clears first; any other name writes nothing.
        /// </summary>
        async Task refreshdata(string data, string methodname)
        {
            try
            {
                JArray json = JArray.Parse(data);

                if (methodname == "memberlist")
                {
                    memberNameDatabase.Delete_MemberName();
                    // One MemberName instance is reused, with its fields overwritten on each pass
                    // before Add_MemberName.
                    MemberName memberName = new MemberName();
                    // extract data from JSON stream
                    foreach (JToken token in json)
                    {
                        memberName.membername = token["membername"].ToString().Trim();
                        memberName.totalcount = token["totalcount"].ToString().Trim();
                        memberNameDatabase.Add_MemberName(memberName);
                    }
                }
                else if (methodname == "memberwisedata")
                {
                    SearchResult searchResult = new SearchResult();
                    foreach (JToken token in json)
                    {
                        searchResult.debate = token["debate"].ToString().Trim();
                        searchResult.debatedate = token["debatedate"].ToString().Trim();
                        searchResult.debatetitle = token["debatetitle"].ToString().Trim();
                        searchResult.debatetitlesubject = token["debatetitlesubject"].ToString().Trim();
                        searchResult.handle = token["handle"].ToString().Trim();
                        // The member field can come back as a JSON array rendered to text, so
                        // brackets with their newlines, newlines and quotes are removed to leave plain
                        // names.
                        string member = token["membername"].ToString().Replace("[\n", string.Empty).Replace("\n]", string.Empty).Trim().Replace("\n",string.Empty);
                        searchResult.membername = member.Replace("\"",string.Empty);
                        // sessionnumber and resource_id may be missing; if reading them throws, a
                        // single space is stored so the row is still saved.
                        try
                        {
                            searchResult.sessionnumber = token["sessionnumber"].ToString().Trim();
                        }
                        catch
                        {
                            searchResult.sessionnumber = " ";
                        }
                        try
                        {
                            searchResult.resource_id = token["resource_id"].ToString().Trim();
                        }
                        catch
                        {
                            searchResult.resource_id = " ";
                        }
                        searchResultDatabase.Add_SearchResult(searchResult);
                    }
                }
            }
            catch (Exception)
            {
                Loading_activity.IsVisible = false;
                await DisplayAlert(":", "We are Unable to Get Latest Data From Web Server. Please Try Again..", "OK");
            }
        }
    }
}
