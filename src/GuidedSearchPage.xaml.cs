/*
 * Runs the guided search over four entries: session number, debate type, member name and title
 * subject. Each entry offers suggestions from a local table and builds a URL fragment, and
 * SearchBtn sends the fragments to advance/search and opens a DebatesListPage on the stored
 * results. At startup, any empty lookup table is downloaded one request at a time, because
 * ServiceGetRequest leaves the body in the shared ItemJson that refreshdata parses. lastselected
 * records which entry owns the shared DetailedList, so MemberName_Tapped knows the row type and
 * target entry. Suggestion queries place user text inside SQL literals through EscapeSql.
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
    /// Class responsible for Advanced Search
    /// 
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GuidedSearchPage : ContentPage
    {
        //Database Studds
        private DebateSessionDatabase debateSessionDatabase;
        private DebatelistDatabase debatelistDatabase;
        private MemberNameDatabase memberNameDatabase;
        private TitleSubjectDatabase titleSubjectDatabase;
        private SearchResultDatabase searchResultDatabase;

        /// <summary>
        /// Flips on every cell appearance rather than per row index, so the alternation follows the
        /// order in which cells appear.
        /// </summary>
        private bool isRowEven = false;
        /// <summary>
        /// Carries the latest response body from ServiceGetRequest to refreshdata. It is null after
        /// a failed or skipped request.
        /// </summary>
        private string ItemJson;


        /// <summary>
        /// Each fragment is empty or '&amp;key=value'. SearchBtn appends them in the order session,
        /// type, name, subject.
        /// </summary>
        private string sessionurl;
        private string typeurl;
        private string nameurl;
        private string subjecturl;
        /// <summary>
        /// Holds 'Session', 'Type', 'Name' or 'Title' once an entry has been focused or edited, and
        /// is null before that.
        /// </summary>
        private string lastselected;
        public GuidedSearchPage()
        {
            InitializeComponent();

            //Local Database Defined
            debateSessionDatabase = new DebateSessionDatabase();
            debatelistDatabase = new DebatelistDatabase();
            memberNameDatabase = new MemberNameDatabase();
            titleSubjectDatabase = new TitleSubjectDatabase();
            searchResultDatabase = new SearchResultDatabase();

            //Session Entry
            SessionEntry.Focused += (sender, e) =>
            {
                // The URL part is set only by the TextChanged handler, so text that is focused
                // again but unchanged is still sent.
                lastselected = "Session";
                // sessionnumber is cast to int so sessions sort numerically. The alias
                // CustomField1 gives every suggestion table the same column for the list to show.
                if (string.IsNullOrEmpty(SessionEntry.Text))
                {
           
                    var sessionList = debateSessionDatabase.Get_DebateSession("select (cast(sessionnumber as int))CustomField1 from debatesession order by cast(sessionnumber as int)");
                    DetailedList.ItemsSource = sessionList;
                }
                else
                {
                    // This is a prefix match on the number, so text '1' lists 1, 10, 11, 100 and
                    // similar. EscapeSql doubles any quote so the text stays inside the literal.
                    var sessionList = debateSessionDatabase.Get_DebateSession("select (cast(sessionnumber as int))CustomField1 from debatesession where cast(sessionnumber as int) like '"+EscapeSql(SessionEntry.Text)+"%' order by cast(sessionnumber as int)");
                    DetailedList.ItemsSource = sessionList;
                }
                DetailedList.IsVisible = true;
            };

            //Type Entry
            TypeEntry.Focused += (sender, e) =>
            {
                DetailedList.IsVisible = true;
                lastselected = "Type";
              
                // Unlike the session entry, the other three refilter on every focus, even when
                // empty. Null text becomes '' through EscapeSql, and LIKE '%%' matches every row.
                var debatelist = debatelistDatabase.Get_Debatelist("select (debate)CustomField1 from Debatelist where debate like '%" + EscapeSql(TypeEntry.Text) + "%' order by Debate");
                DetailedList.ItemsSource = debatelist;
            };

            //Name Entry
            NameEntry.Focused += (sender, e) =>
            {
                DetailedList.IsVisible = true;
                lastselected = "Name";
              
                var membername = memberNameDatabase.Get_MemberName("select (membername)CustomField1 from Membername where membername like '%"+EscapeSql(NameEntry.Text)+"%' order by membername");
                DetailedList.ItemsSource = membername;
            };

            //Title Entry
            TitleEntry.Focused += (sender, e) =>
            {
                DetailedList.IsVisible = true;
                lastselected = "Title";
         
                var titlesubject = titleSubjectDatabase.Get_TitleSubject("select (debatetitlesubject)CustomField1 from TitleSubject where debatetitlesubject like '%" + EscapeSql(TitleEntry.Text) + "%' order by debatetitlesubject");
                DetailedList.ItemsSource = titlesubject;
            };

            // A table is fetched only while it is empty, so after one successful load the page
            // opens from local data. The awaits keep each refreshdata paired with the ItemJson its
            // own request just set.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (CrossConnectivity.Current.IsConnected)
                {
                    // Main_View stays disabled during the four checks. A fetch error hides the
                    // spinner early, but the view is re-enabled only after the last check.
                    Main_View.IsEnabled = false;
                    Loading_activity.IsVisible = true;
                    if (!memberNameDatabase.Get_MemberName("select * from membername").Any())
                    {
                        await ServiceGetRequest(App.ArchiveAddress + "api/rest/memberlist/");
                        await refreshdata(ItemJson, "memberlist");
                    }
                    if (!debatelistDatabase.Get_Debatelist("select * from debatelist").Any())
                    {
                        await ServiceGetRequest(App.ArchiveAddress + "api/rest/debatelist/");
                        await refreshdata(ItemJson, "typelist");

                    }
                    if (!debateSessionDatabase.Get_DebateSession("select * from DebateSession").Any())
                    {
                        await ServiceGetRequest(App.ArchiveAddress + "api/rest/sessionlist/");
                        await refreshdata(ItemJson, "sessionlist");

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
                    // Offline, nothing loads and suggestions come only from what the tables
                    // already contain.
                    await DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
                }
            });

        }
        void SessionChanged(object sender, TextChangedEventArgs e)
        {
            DetailedList.IsVisible = true;
            lastselected = "Session";
            var sessionDetails = debateSessionDatabase.Get_DebateSession("select (cast(sessionnumber as int))CustomField1 from debatesession where cast(sessionnumber as int) like '" + EscapeSql(SessionEntry.Text) + "%' order by cast(sessionnumber as int)");
            DetailedList.ItemsSource = sessionDetails;


            //Prepare Data......................................................
            if (!string.IsNullOrEmpty(SessionEntry.Text))
            {
                // refreshdata stores session numbers without leading zeros, so the entry is padded
                // back to three digits. '7' is sent as 'sessionno=007', while '1234' is sent
                // unchanged.
                sessionurl = "&sessionno=" + SessionEntry.Text.PadLeft(3,'0');
            }
            else
            {
                sessionurl = "";
            }
            //Session Data Prepared....................................................
        }

        //Type Detail On Item Change
        void TypeChanged(object sender, TextChangedEventArgs e)
        {
            DetailedList.IsVisible = true;
            lastselected = "Type";
            var details = debatelistDatabase.Get_Debatelist("select (debate)CustomField1 from Debatelist where debate like '%" + EscapeSql(TypeEntry.Text) + "%' order by Debate");
            DetailedList.ItemsSource = details;



           
            if (!string.IsNullOrEmpty(TypeEntry.Text))
            {
                // Each filter value is URL-encoded, so characters such as &, # or + stay in the value.
                typeurl = "&debatetype=" + System.Web.HttpUtility.UrlEncode(TypeEntry.Text);
            }
            else
            {
                typeurl = "";
            }
            //Type Data Prepared....................................................
        }

        //Name On Item Change
        void NameChanged(object sender, TextChangedEventArgs e)
        {

            DetailedList.IsVisible = true;
            lastselected = "Name";
            var details = memberNameDatabase.Get_MemberName("select (membername)CustomField1 from Membername where membername like '%" + EscapeSql(NameEntry.Text) + "%' order by membername");
            DetailedList.ItemsSource = details;

            if (!string.IsNullOrEmpty(NameEntry.Text))
            {
                // Encoded like the other text filters, so 'A. Smith' is sent as
                // 'membername=A.+Smith'.
                nameurl = "&membername=" + System.Web.HttpUtility.UrlEncode(NameEntry.Text);
            }
            else
            {
                nameurl = "";
            }

        }

        //Title On Item Change
        void TitleChanged(object sender, TextChangedEventArgs e)
        {

            DetailedList.IsVisible = true;
            lastselected = "Title";
            var details = titleSubjectDatabase.Get_TitleSubject("select (debatetitlesubject)CustomField1 from TitleSubject where debatetitlesubject like '%" + EscapeSql(TitleEntry.Text) + "%' order by debatetitlesubject");
            DetailedList.ItemsSource = details;



            //Prepare Data......................................................
            if (!string.IsNullOrEmpty(TitleEntry.Text))
            {
                subjecturl = "&titlesubject=" + System.Web.HttpUtility.UrlEncode(TitleEntry.Text);
            }
            else
            {
                subjecturl = "";
            }
            //Title Data Prepared....................................................
        }
        async void SearchBtn(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                // lastselected stays null until an entry is focused or edited, so searching first
                // shows the refine message and sends nothing.
                if (string.IsNullOrEmpty(lastselected))
                {
                    await DisplayAlert("Too Many Records", "Please Refine Your Search", "OK");
                }
                else
                {
                    try
                    {
                        // Filters are joined with 'And' once the heading text already contains an
                        // earlier label. Session 7 with type X gives 'Search Results For Session
                        // Number : 7 And Debate Type : X'.
                        string Heading = "Search Results For";
                        if(!string.IsNullOrEmpty(SessionEntry.Text))
                        {
                            Heading = Heading + " Session Number : " + SessionEntry.Text;
                        }
                        if (!string.IsNullOrEmpty(NameEntry.Text))
                        {
                            if(Heading.Contains("Session Number"))
                            {
                                Heading = Heading + " And Member Name : " + NameEntry.Text;
                            }
                            else
                            {
                                Heading = Heading + " Member Name : " + NameEntry.Text;
                            }
                           
                        }
                        if (!string.IsNullOrEmpty(TitleEntry.Text))
                        {
                            // After 'And' the label is 'Subject:' with no space before the colon,
                            // otherwise ' Subject : '. Both contain 'Subject', which the type
                            // check below looks for.
                            if (Heading.Contains("Session Number") || Heading.Contains("Member Name"))
                            {
                                Heading = Heading + " And Subject: " + TitleEntry.Text;
                            }
                            else
                            {
                                Heading = Heading + " Subject : " + TitleEntry.Text;
                            }

                        }
                        if (!string.IsNullOrEmpty(TypeEntry.Text))
                        {
                            if (Heading.Contains("Session Number") || Heading.Contains("Member Name") || Heading.Contains("Subject"))
                            {
                                Heading = Heading + " And Debate Type : " + TypeEntry.Text;
                            }
                            else
                            {
                                Heading = Heading + " Debate Type : " + TypeEntry.Text;
                            }
                        }
                        // A debate type on its own is refused without a request. So is a title on
                        // its own that contains 'starr' in any letter case.
                        if(string.IsNullOrEmpty(SessionEntry.Text) && string.IsNullOrEmpty(NameEntry.Text) && string.IsNullOrEmpty(TitleEntry.Text) && !string.IsNullOrEmpty(TypeEntry.Text))
                        {
                            await DisplayAlert("Too Many Records", "Please Refine Your Search", "OK");
                        }
                        else if (string.IsNullOrEmpty(SessionEntry.Text) && string.IsNullOrEmpty(NameEntry.Text) && !string.IsNullOrEmpty(TitleEntry.Text) && string.IsNullOrEmpty(TypeEntry.Text))
                        {
                            // Returning here happens before the spinner or the database are
                            // touched, so the previous results stay stored.
                            if(TitleEntry.Text.ToLower().Contains("starr"))
                            {
                                await DisplayAlert("Too Many Records", "Please Refine Your Search", "OK");
                                return;
                            }

                            Main_View.IsEnabled = false;
                            Loading_activity.IsVisible = true;
                            // Results are cleared before the request. A failed fetch or parse then
                            // leaves an empty table for the list page, not the previous search's
                            // rows.
                            searchResultDatabase.Delete_SearchResult();
                            string baseAddress = App.ArchiveAddress + "api/rest/advance/search?" + sessionurl + typeurl + nameurl + subjecturl;
                            // Strips the '&' that the first fragment brings, so
                            // 'search?&sessionno=007&membername=X' becomes
                            // 'search?sessionno=007&membername=X'.
                            baseAddress = baseAddress.Replace("?&", "?");
                            await ServiceGetRequest(baseAddress);
                            await refreshdata(ItemJson, "memberwisedata");
                            Loading_activity.IsVisible = false;
                            Main_View.IsEnabled = true;

                            //Call New Page

                            await Navigation.PushAsync(new DebatesListPage(Heading));
                        }
                        else
                        {
                            // Reached in every case except type-only and title-only, including
                            // when every entry is empty. In that case the URL ends in '?' with no
                            // filters.
                            Main_View.IsEnabled = false;
                            Loading_activity.IsVisible = true;
                            searchResultDatabase.Delete_SearchResult();
                            string baseAddress = App.ArchiveAddress + "api/rest/advance/search?" + sessionurl + typeurl + nameurl + subjecturl;
                            baseAddress = baseAddress.Replace("?&", "?");
                            await ServiceGetRequest(baseAddress);
                            await refreshdata(ItemJson, "memberwisedata");
                            Loading_activity.IsVisible = false;
                            Main_View.IsEnabled = true;

                            //Call New Page

                            await Navigation.PushAsync(new DebatesListPage(Heading));
                        }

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

        //Function to define alternate colors
        void Cell_OnAppearing(object sender, EventArgs e)
        {
            // Only cells still at the default background are painted, so a cell view that already
            // has a colour keeps it.
            var viewCell = (ViewCell)sender;
            if (viewCell.View != null)
            {
                if (viewCell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven)
                        viewCell.View.BackgroundColor = Color.FromHex("#FCF2F0");
                    else
                        viewCell.View.BackgroundColor = Color.FromHex("#FFFFFF");
                }
            }

            // The flag flips even for cells with no view or an existing colour, so it counts every
            // appearance.
            isRowEven = !isRowEven;
        }

        //Function to define what happends when user clicks on list
        void MemberName_Tapped(object sender, ItemTappedEventArgs e)
        {
            // The cast must match what the focused entry bound: DebateSession, Debatelist,
            // MemberName or TitleSubject. Each exposes CustomField1, filled through the query
            // alias.
            if(lastselected=="Session")
            {
                DebateSession type = e.Item as DebateSession;
                // If a TextChanged handler is attached, assigning Text runs it and it shows
                // DetailedList again. Hiding the list afterwards is what closes it, in each
                // branch.
                SessionEntry.Text = type.CustomField1;
                DetailedList.IsVisible = false;
            }
            else if(lastselected=="Type")
            {
                Debatelist type = e.Item as Debatelist;
                TypeEntry.Text = type.CustomField1;
                DetailedList.IsVisible = false;
            }
            else if(lastselected=="Name")
            {
                MemberName type = e.Item as MemberName;
                NameEntry.Text = type.CustomField1;
                DetailedList.IsVisible = false;
            }
            else if(lastselected=="Title")
            {
                TitleSubject type = e.Item as TitleSubject;
                TitleEntry.Text = type.CustomField1;
                DetailedList.IsVisible = false;
            }
        }
        void HomeBtn(object sender, EventArgs e)
        {

            // Replaces the app's root page with a new navigation page, dropping this navigation
            // stack.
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
            // reparse the previous response.
            ItemJson = null;

            if (CrossConnectivity.Current.IsConnected)
            {

                try
                {
                    var uri = new Uri(url);
                    // Error status codes do not throw. Their body is stored and then fails in
                    // refreshdata unless it is a JSON array.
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

            // The return value carries no result; callers read ItemJson instead. After a failure,
            // ItemJson is null.
            return "ok";
        }

        //Function to refresh data----------------------------------------------
        private async Task refreshdata(string data, string methodname)
        {
            try
            {


                // The body must be a JSON array. A null or non-array body throws before any table
                // is emptied, so existing data survives a failed load.
                JArray jArray = JArray.Parse(data);
                if (methodname == "memberlist")
                {
                    // The table is emptied before the loop. If a token is missing a key, the
                    // indexer returns null and ToString throws, leaving only the rows added before
                    // it.
                    memberNameDatabase.Delete_MemberName();
                    MemberName memberNameModel = new MemberName();
                    foreach (JToken token in jArray)
                    {
                        memberNameModel.membername = token["membername"].ToString().Trim();
                        memberNameModel.totalcount = token["totalcount"].ToString().Trim();
                        memberNameDatabase.Add_MemberName(memberNameModel);
                    }
                }
                else if (methodname == "typelist")
                {
                    debatelistDatabase.Delete_Debatelist();
                    Debatelist debateModel = new Debatelist();
                    foreach (JToken token in jArray)
                    {
                        debateModel.debate = token["debate"].ToString().Trim();
                        debateModel.totalCount = token["totalCount"].ToString().Trim();
                        debateModel.CustomField1 = debateModel.debate;
                        debatelistDatabase.Add_Debatelist(debateModel);
                    }

                }
                else if (methodname == "sessionlist")
                {
                    debateSessionDatabase.Delete_DebateSession();
                    DebateSession SessionModel = new DebateSession();
                    foreach (JToken token in jArray)
                    {
                        // Parsing drops leading zeros, so '007' is stored as '7' and
                        // SessionChanged pads it back when sending. A non-integer value throws and
                        // stops the load.
                        SessionModel.sessionnumber = int.Parse(token["sessionnumber"].ToString().Trim()).ToString();
                        SessionModel.totalcount = token["totalcount"].ToString().Trim();
                        debateSessionDatabase.Add_DebateSession(SessionModel);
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
                else if (methodname == "memberwisedata")
                {
                    // Deleted again here, now that parsing has succeeded, before the new rows go
                    // in.
                    searchResultDatabase.Delete_SearchResult();
                    SearchResult DebateListModel = new SearchResult();
                    foreach (JToken token in jArray)
                    {
                        DebateListModel.debate = token["debate"].ToString().Trim();
                        DebateListModel.debatedate = token["debatedate"].ToString().Trim();
                        DebateListModel.debatetitle = token["debatetitle"].ToString().Trim();
                        DebateListModel.debatetitlesubject = token["debatetitlesubject"].ToString().Trim();
                        DebateListModel.handle = token["handle"].ToString().Trim();
                        // Flattens an array of names: ["Smith","Jones"] printed as '[\n
                        // "Smith",\n  "Jones"\n]' becomes 'Smith,  Jones' once bracket lines, line
                        // breaks and quotes are removed, with the indentation kept. A plain string
                        // passes through unchanged.
                        var members = token["membername"].ToString().Replace("[\n", string.Empty).Replace("\n]", string.Empty).Trim().Replace("\n", string.Empty);

                        DebateListModel.membername = members.Replace("\"", string.Empty);
                        // Only sessionnumber and resource_id may be absent, falling back to a
                        // single space. Every other key is required, and a missing one ends the
                        // loop in the outer catch.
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
                        searchResultDatabase.Add_SearchResult(DebateListModel);
                    }
                }

            }
            catch (Exception)
            {

                Loading_activity.IsVisible = false;
                // One alert covers both a failed fetch, where ItemJson is null, and malformed
                // data. Tables already emptied stay as they are.
                await DisplayAlert(":", "We are Unable to Get Latest Data From Web Server. Please Try Again..", "OK");
            }
        }

        //Function to make user text safe inside a quoted SQL literal
        private static string EscapeSql(string value)
        {
            // Doubling quotes keeps the text inside the '...' literal, so O'Brien becomes
            // O''Brien. Null becomes empty, which with the surrounding % wildcards matches every
            // row. A % or _ typed by the user keeps its LIKE meaning.
            return (value ?? string.Empty).Replace("'", "''");
        }

    }
}
