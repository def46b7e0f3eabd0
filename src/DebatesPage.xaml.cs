/*
 * Builds a filtered archive search from four suggestion-backed entries and shows the results on a
 * DebatesListPage. On construction, each local lookup table that is empty is downloaded from its
 * REST list endpoint, one request at a time. The order matters because ServiceGetRequest leaves
 * the body in the shared ItemJson field and refreshdata parses it. Focusing an entry fills the
 * shared DetailedList, and typing refilters it and rebuilds that entry's URL fragment. Tapping a
 * suggestion fills the entry named by lastselecteditem. SearchBtn joins the fragments, stores the
 * returned rows in the SearchResult table and pushes the list page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Plugin.Connectivity;
using Plugin.LatestVersion;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;

using System.Threading.Tasks;

namespace MiviVio
{
    /// <summary>
    /// 
    /// Class responsible for Sorting data
    /// 
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebatesPage : ContentPage
    {
        //DataBase Studds
        private DebatelistDatabase debateTypeDatabase;
        private SessionListDatabase sessionListDatabase;
        private DebateSessionDatabase datesListDatabase;
        private SearchResultDatabase dataListDatabase;
        private MemberNameDatabase memberNameDatabase;
        private TitleSubjectDatabase titleSubjectDatabase;

        //Search Instances
        private string sessionurl;
        /// <summary>
        /// typeurl and dateurl, like sessionurl, hold either nothing or an '&amp;key=value'
        /// fragment for SearchBtn to append. They start null, which string concatenation treats as
        /// empty.
        /// </summary>
        private string typeurl;
        private string dateurl;
        /// <summary>
        /// ItemJson holds the body from the latest ServiceGetRequest. Each request resets it, so a
        /// response must be parsed before the next request starts.
        /// </summary>
        private string ItemJson;
        /// <summary>
        /// Holds 'Session', 'DebateType', 'SortBy' or 'DebateDates' and stays null until some entry
        /// has been focused.
        /// </summary>
        private string lastselecteditem;
        public DebatesPage()
        {
            InitializeComponent();
            //Local Database Defined
            debateTypeDatabase = new DebatelistDatabase();
            sessionListDatabase = new SessionListDatabase();
            datesListDatabase = new DebateSessionDatabase();
            dataListDatabase = new SearchResultDatabase();
            memberNameDatabase = new MemberNameDatabase();
            titleSubjectDatabase = new TitleSubjectDatabase();
            //Session Entry
            SessionListEntry.Focused += (sender, e) =>
            {
                

                // Focusing an entry tags it, so OnItemTapped knows which entry a suggestion fills and
                // SearchBtn knows an entry was touched.
                lastselecteditem = "Session";
                // The full suggestion list is bound only when the entry is empty. With text
                // present, DetailedList keeps whatever the previous handler bound until a
                // TextChanged handler refilters it.
                DetailedList.IsVisible = true;
                if (string.IsNullOrEmpty(SessionListEntry.Text))
                {
                    var sessionList = debateTypeDatabase.Get_Debatelist("select CustomField1 from Debatelist order by Debate");
                    DetailedList.ItemsSource = sessionList;
                }
            };

            //Type Entry
            DebateListEntry.Focused += (sender, e) =>
            {
               
                lastselecteditem = "DebateType";
                DetailedList.IsVisible = true;
                if (string.IsNullOrEmpty(DebateListEntry.Text))
                {
                    var debatelist = debateTypeDatabase.Get_Debatelist("select CustomField1 from DebateList order by Debate");
                    DetailedList.ItemsSource = debatelist;
                }

            };

            //Sort By Entry
            SortByEntry.Focused += (sender, e) =>
            {
                
                lastselecteditem = "SortBy";
                DetailedList.IsVisible = true;
                if (string.IsNullOrEmpty(SortByEntry.Text))
                {
                    // SortBy suggestions come from the sort column of the SessionList table, which
                    // refreshdata fills from the sortlist endpoint's theValue keys.
                    var sessionList = sessionListDatabase.Get_SessionList("select sort from SessionList order by Sort");
                    DetailedList.ItemsSource = sessionList;
                }
            };

            //DateEntry Focussed
            DateEntry.Focused += (sender, e) =>
            {


                lastselecteditem = "DebateDates";
                DetailedList.IsVisible = true;
                if (string.IsNullOrEmpty(DateEntry.Text))
                {
                    // CustomField1 carries the debate date here too, so OnItemTapped can copy it
                    // straight into DateEntry. Rows are ordered by the Date column descending.
                    var datesList = datesListDatabase.Get_DebateSession("select CustomField1 from Debatedates order by Date desc");
                    DetailedList.ItemsSource = datesList;
                }


            };
            // Runs on the main thread because it toggles Main_View and Loading_activity between
            // awaits. A table is fetched only while its local copy is empty, so after one
            // successful load later visits use local data. The awaits keep each refreshdata paired
            // with the ItemJson its own request just set.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // The page stays disabled until every missing table has been handled. A failed
                    // fetch hides the spinner early, but Main_View is re-enabled only after the
                    // last check.
                    Main_View.IsEnabled = false;
                    Loading_activity.IsVisible = true;
                    if (!memberNameDatabase.Get_MemberName("select * from membername").Any())
                    {
                        await ServiceGetRequest(App.ArchiveAddress + "api/rest/memberlist/");
                        await refreshdata(ItemJson, "memberlist");
                    }
                    if (!debateTypeDatabase.Get_Debatelist("select * from debatelist").Any())
                    {
                        await ServiceGetRequest(App.ArchiveAddress + "api/rest/debatelist/");
                        await refreshdata(ItemJson, "typelist");

                    }
                    if (!sessionListDatabase.Get_SessionList("select * from SessionList").Any())
                    {
                        await ServiceGetRequest(App.ArchiveAddress + "api/rest/sortlist/");
                        await refreshdata(ItemJson, "sortlist");

                    }
                    if (!datesListDatabase.Get_DebateSession("select * from DebateDates").Any())
                    {
                        await ServiceGetRequest(App.ArchiveAddress + "api/rest/datelist/");
                        await refreshdata(ItemJson, "datelist");

                    }
                    if (!titleSubjectDatabase.Get_TitleSubject("select * from TitleSubject").Any())
                    {
                        await ServiceGetRequest(App.ArchiveAddress + "api/rest/titlesubjectlist/");
                        await refreshdata(ItemJson, "titlesubject");

                    }
                    Loading_activity.IsVisible = false;
                    Main_View.IsEnabled = true;
                }
                else
                {
                     // Offline, nothing is fetched and the suggestion lists show only what the
                     // tables already hold.
                     DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
                }
            });
        }






        //Session ditail On item change
        void SessionChanged(object sender, TextChangedEventArgs e)
        {
            DetailedList.IsVisible = true;

            // Entry text goes into the LIKE pattern as a parameter, so a quote in the text stays
            // text. With null text, ToString throws.
            var sessionDetails = debateTypeDatabase.Get_Debatelist("select CustomField1 from Debatelist where debate like '%' || ? || '%' order by Debate", SessionListEntry.Text.ToString());
            DetailedList.ItemsSource = sessionDetails;


            //Prepare Data......................................................
            if (!string.IsNullOrEmpty(SessionListEntry.Text))
            {
                // UrlEncode turns spaces into '+', so text such as 'Private Members' becomes
                // '&debatetype=Private+Members'.
                sessionurl = "&debatetype=" + System.Web.HttpUtility.UrlEncode(SessionListEntry.Text);
            }
            else
            {
                // Clearing the entry removes its filter from the next search URL.
                sessionurl = "";
            }
            //Session Data Prepared....................................................
        }

        //Type Detail On Item Change
        void TypeChanged(object sender, TextChangedEventArgs e)
        {
            DetailedList.IsVisible = true;

            // Same parameterised LIKE filter as SessionChanged, applied to the type entry's text
            // and the same Debatelist table.
            var details = debateTypeDatabase.Get_Debatelist("select CustomField1 from Debatelist where debate like '%' || ? || '%' order by Debate", DebateListEntry.Text.ToString());
            DetailedList.ItemsSource = details;



            //Prepare Data......................................................
            if (!string.IsNullOrEmpty(DebateListEntry.Text))
            {
                typeurl = "&debatetype=" + System.Web.HttpUtility.UrlEncode(DebateListEntry.Text);
            }
            else
            {
                typeurl = "";
            }
            //Type Data Prepared....................................................
        }

        //Debate Type Item Tapped---------------------------
        void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // If a TextChanged handler is attached, setting an entry's Text runs it, and it shows
            // DetailedList again. That is why each case hides the list after the assignment, not
            // before.
            switch (lastselecteditem)
            {
                case "Session":
                    {
                        // The cast must match what the last focused entry bound: Debatelist rows
                        // for Session and DebateType, SessionList for SortBy and DebateSession for
                        // DebateDates. A mismatch leaves the variable null.
                        Debatelist session = e.Item as Debatelist;
                        SessionListEntry.Text = session.CustomField1;
                        DetailedList.IsVisible = false;
                        break;
                    }
                case "DebateType":
                    {
                        Debatelist type = e.Item as Debatelist;
                        DebateListEntry.Text = type.CustomField1;
                        DetailedList.IsVisible = false;
                        break;
                    }
                case "SortBy":
                    {
                        SessionList sortby = e.Item as SessionList;
                        SortByEntry.Text = sortby.CustomField1;
                        DetailedList.IsVisible = false;
                        break;
                    }
                case "DebateDates":
                    {
                        DebateSession debatedates = e.Item as DebateSession;
                        DateEntry.Text = debatedates.CustomField1;
                        DetailedList.IsVisible = false;
                        break;
                    }
                // With no entry focused yet, a tap changes nothing.
                default:
                    break;
            }
        }

        //Button Tapped Action
        async void SearchBtn(object sender, EventArgs e)
        {

            if (CrossConnectivity.Current.IsConnected)
            {
                // lastselecteditem is null until some entry has been focused, so a search before
                // that gets the refine message and sends no request.
                if (string.IsNullOrEmpty(lastselecteditem))
                {
                    await DisplayAlert("Too Many Records", "Please Refine Your Search", "OK");
                }
                else
                {
                    try
                    {
                        // Each filled entry appends a labelled part in a fixed order. Session 'A'
                        // with sort 'B' gives 'Search Results For Session Type : A Sorted By : B'.
                        string Heading = "Search Results For";
                        if(!string.IsNullOrEmpty(SessionListEntry.Text))
                        {
                            Heading = Heading + " Session Type : " + SessionListEntry.Text;
                        }
                        if (!string.IsNullOrEmpty(DebateListEntry.Text))
                        {
                            Heading = Heading + " Debate Type : " + DebateListEntry.Text;

                        }
                        if (!string.IsNullOrEmpty(DateEntry.Text))
                        {
                            Heading = Heading + " Date : " + DateEntry.Text;

                        }
                        if(!string.IsNullOrEmpty(SortByEntry.Text))
                        {
                            Heading = Heading + " Sorted By : " + SortByEntry.Text;
                        }
                        Main_View.IsEnabled = false;
                        Loading_activity.IsVisible = true;
                        // Old results are cleared before the request. If the fetch or the parse
                        // fails, the list page then finds an empty table, not the previous
                        // search's rows.
                        dataListDatabase.Delete_SearchResult();
                        string baseAddress = App.ArchiveAddress + "api/rest/searchresult/?" + sessionurl + typeurl + dateurl;
                        // Every fragment starts with '&', so the first one follows '?' directly.
                        // For example, '.../searchresult/?&debatetype=X' becomes
                        // '.../searchresult/?debatetype=X'. With all fragments empty, the URL
                        // simply ends in '?'.
                        baseAddress = baseAddress.Replace("?&", "?");
                        // If the request fails, ItemJson is null and refreshdata stores no results.
                        await ServiceGetRequest(baseAddress);
                        await refreshdata(ItemJson, "Search");
                        // Navigation still follows when the fetch failed, because
                        // ServiceGetRequest and refreshdata report their errors themselves and
                        // return normally.
                        Loading_activity.IsVisible = false;
                        Main_View.IsEnabled = true;

                        //Call New Page
                        await Navigation.PushAsync(new DebatesListPage(Heading));
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlert("Debate Archive", ex.Message, "OK");
                    }
                }

            }
            else
            {
                await DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
            }

        }


        //Home Button Action
        void HomeBtn(object sender, EventArgs e)
        {

            // Replacing MainPage swaps the app's root for a new navigation page, dropping this
            // page's navigation stack, instead of popping back.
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

        //Function to Fecth Webservice Data
        private async Task<string> ServiceGetRequest(string url)
        {
            // Cleared first, so when this request throws or is skipped offline, refreshdata cannot
            // reparse an earlier response.
            ItemJson = null;

            if (CrossConnectivity.Current.IsConnected)
            {

                try
                {
                    var uri = new Uri(url);
                    // GetAsync does not throw on error status codes. An error body is stored in
                    // ItemJson like any other and then fails in refreshdata unless it happens to
                    // be a JSON array.
                    HttpClient client = new HttpClient(new HttpClientHandler());
                    HttpResponseMessage response = await client.GetAsync(uri);
                    ItemJson = await response.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    Loading_activity.IsVisible = false;
                    await DisplayAlert("Debate Archive", ex.Message, "OK");
                }
            }
            else
            {
                Loading_activity.IsVisible = false;
                await DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");

            }

            return "ok";
        }


        //Function to refresh data----------------------------------------------
        private async Task refreshdata(string data, string methodname)
        {
            try
            {


                // The whole body must be a JSON array. Null, empty or non-array text throws here,
                // before any table is emptied, so the existing rows survive a failed load.
                JArray jArray = JArray.Parse(data);
                if (methodname == "memberlist")
                {
                    // The table is emptied before the loop. If a later token throws, the table
                    // keeps only the rows added before that token.
                    memberNameDatabase.Delete_MemberName();
                    MemberName memberNameModel = new MemberName();
                    foreach (JToken token in jArray)
                    {
                        // A token missing a key makes the indexer return null, and ToString then
                        // throws into the outer catch.
                        memberNameModel.membername = token["membername"].ToString().Trim();
                        memberNameModel.totalcount = token["totalcount"].ToString().Trim();
                        memberNameDatabase.Add_MemberName(memberNameModel);
                    }
                }
                else if (methodname == "typelist")
                {
                    debateTypeDatabase.Delete_Debatelist();
                    Debatelist debateModel = new Debatelist();
                    foreach (JToken token in jArray)
                    {
                        debateModel.debate = token["debate"].ToString().Trim();
                        debateModel.totalCount = token["totalCount"].ToString().Trim();
                        debateModel.CustomField1 = debateModel.debate;
                        debateTypeDatabase.Add_Debatelist(debateModel);
                    }

                }
                else if (methodname == "sortlist")
                {
                    sessionListDatabase.Delete_SessionList();
                    SessionList SessionListModel = new SessionList();
                    foreach (JToken token in jArray)
                    {
                        // The sort text is read from the theValue key, not a key named sort.
                        SessionListModel.sort = token["theValue"].ToString().Trim();
                        sessionListDatabase.Add_SessionList(SessionListModel);
                    }

                }
                else if (methodname == "datelist")
                {
                    datesListDatabase.CustomQuerry("delete from DebateDates");
                    DebateDates DebateSessionModel = new DebateDates();
                    foreach (JToken token in jArray)
                    {
                        DebateSessionModel.sessionnumber = token["sessionnumber"].ToString().Trim();
                        DebateSessionModel.totalcount = token["totalcount"].ToString().Trim();
                        // debatedate fills both Date, which the date suggestions are ordered by,
                        // and CustomField1, which the list shows and OnItemTapped copies.
                        DebateSessionModel.CustomField1 = DebateSessionModel.Date = token["debatedate"].ToString().Trim();
                        datesListDatabase.Add_DebateSession(DebateSessionModel);
                    }

                }
                else if (methodname == "titlesubject")
                {
                    titleSubjectDatabase.Delete_TitleSubject();
                    TitleSubject titleSubjectModel = new TitleSubject();
                    foreach (JToken token in jArray)
                    {
                        titleSubjectModel.debatetitlesubject = token["debatetitlesubject"].ToString().Trim();
                        titleSubjectModel.totalCount = token["totalCount"].ToString().Trim();
                        titleSubjectDatabase.Add_TitleSubject(titleSubjectModel);
                    }

                }
                else if (methodname == "Search")
                {
                    dataListDatabase.Delete_SearchResult();
                    SearchResult DebateListModel = new SearchResult();
                    foreach (JToken token in jArray)
                    {
                        DebateListModel.debate = token["debate"].ToString().Trim();
                        DebateListModel.debatedate = token["debatedate"].ToString().Trim();
                        DebateListModel.debatetitle = token["debatetitle"].ToString().Trim();
                        DebateListModel.debatetitlesubject = token["debatetitlesubject"].ToString().Trim();
                        DebateListModel.handle = token["handle"].ToString().Trim();
                        // Flattens an array of names into one line. ["Smith","Jones"] printed as
                        // '[\n  "Smith",\n  "Jones"\n]' loses the bracket lines, line breaks and
                        // quotes, giving 'Smith,  Jones' with the indentation spaces kept. A plain
                        // string value passes through unchanged.
                        var members = token["membername"].ToString().Replace("[\n", string.Empty).Replace("\n]", string.Empty).Trim().Replace("\n", string.Empty);

                        DebateListModel.membername = members.Replace("\"", string.Empty);
                        // Only sessionnumber and resource_id may be missing. Each falls back to a
                        // single space so the row is still saved, while any other missing key
                        // aborts the loop through the outer catch.
                        try
                        {
                            DebateListModel.sessionnumber = token["sessionnumber"].ToString().Trim();
                        }
                        catch
                        {
                            DebateListModel.sessionnumber = " ";
                        }
                        try
                        {
                            DebateListModel.resource_id = token["resource_id"].ToString().Trim();
                        }
                        catch
                        {
                            DebateListModel.resource_id = " ";
                        }
                        dataListDatabase.Add_SearchResult(DebateListModel);
                    }
                }

            }
            catch (Exception)
            {
                Loading_activity.IsVisible = false;
                // Covers both a failed fetch, where ItemJson is null, and malformed data. Tables
                // already cleared are left as they are.
                await DisplayAlert(":", "We are Unable to Get Latest Data From Web Server. Please Try Again..", "OK");
            }

        }
    }
}
