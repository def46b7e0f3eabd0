/*
 * Shows debate search results kept in a local SearchResult table as a striped list, with a details
 * popup for a tapped row and a PDF viewer for it. When the member text contains "Debate :", the
 * list pages through 5000 rows at a time: From holds the current offset and TotalCount the row
 * count as text. Stepping past the locally stored rows fetches the next 5000 from the debates REST
 * service through ServiceGetRequest, which leaves the response in ItemJson for refreshdata to
 * parse and insert. The search bar filters the same table with LIKE across six columns, and
 * clearing it restores the full list and recounts. A separate pass, run only when online, splits
 * the rows into non-prayer and prayer lists.
 */
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MiviVio
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DebatesListPage : ContentPage
    {
        /// <summary>
        /// Reads rows for the main list, search and paging, and receives rows fetched from the
        /// server in refreshdata.
        /// </summary>
        private SearchResultDatabase searchResultDatabase;
        /// <summary>
        /// Stripe toggle for Cell_OnAppearing. It flips on each appearing cell, so stripes follow
        /// the order in which cells appear rather than the row index.
        /// </summary>
        private bool isRowEven;
        /// <summary>
        /// member keeps the title text that decides paging and feeds the search term. resource_id
        /// and Linkofsite come from the last tapped row. TotalCount is the row count as a string.
        /// ItemJson carries the raw server reply from ServiceGetRequest to refreshdata.
        /// </summary>
        string member, resource_id, Linkofsite, TotalCount, ItemJson;
        /// <summary>
        /// Offset of the first shown row, stepped in units of 5000 by the paging buttons; it starts
        /// at 0, so the first label reads "Showing 1 To N".
        /// </summary>
        int From;
        /// <summary>
        /// The title text decides whether paging applies. The local table is expected to hold rows
        /// already, because the constructor only reads it.
        /// </summary>
        public DebatesListPage(string MemberName)
        {
            InitializeComponent();
            DebatesTitle.Text = MemberName;
            member = MemberName;
            searchResultDatabase = new SearchResultDatabase();

            // The list query reformats debatedate into DD-MM-YYYY text under the same column name,
            // so each row shows the converted date rather than the stored value. The ORDER BY
            // resolves to the stored yyyy-MM-dd column, so rows sort newest first.
            var ReturnData = searchResultDatabase.Get_SearchResult("select *,(strftime('%d',debatedate) ||'-'||strftime('%m',debatedate) ||'-'||strftime('%Y',debatedate))debatedate from SearchResult order by debatedate desc, CAST(sessionnumber as int) desc");
            DetailedList.ItemsSource = ReturnData;
            // Counts the whole table because this query has no limit; the paging handlers later
            // compare From against this value.
            TotalCount = ReturnData.Count().ToString();
            No_Of_Rows.Text = TotalCount + " Searchable Records Found";
            // Only debate-type listings page through the server, so only they show the paging
            // controls.
            if (MemberName.Contains("Debate :"))
            {
                PaggingStack.IsVisible = true;
                ShowingRecords.Text = string.Format("Showing {0} To {1}", From + 1, TotalCount);
            }
            else
            {
                PaggingStack.IsVisible = false;
            }
            CardHeading.Text = MemberName;


            // A second database handle used only by the online pass below.
            databaseSearchResult = new SearchResultDatabase();

            // The online pass is posted to the main thread, so it runs after the constructor
            // returns.
            Device.BeginInvokeOnMainThread(() =>
            {
                List<SearchResult> searchResults, Prayers;

                // The prayer and non-prayer lists are filled only when online, although they read
                // only the local table.
                if (CrossConnectivity.Current.IsConnected)
                {
                    AllCardsList.IsVisible = false;
                    ALLDebateWise.IsVisible = false;
                    UsingCards.Text = "Detailed View";
                    try
                    {
                        // These queries order by the stored debatedate, with no session tiebreak
                        // and no date reformatting.
                        searchResults = new List<SearchResult>(databaseSearchResult.Get_SearchResult("select * from SearchResult where debatetype <>'Prayer' order by debatedate desc"));
                        if (searchResults.Count == 0)
                        {
                            Debatelist.IsVisible = false;
                            NoDataStack.IsVisible = true;
                        }
                        else
                        {
                            Debatelist.IsVisible = false;
                            Debatelist.ItemsSource = searchResults;
                            NoDataStack.IsVisible = false;
                            Debatelist.IsVisible = true;
                        }


                        // Prayer rows go into a collapsed section; the Expander appears only when
                        // there is at least one, and its label carries the count.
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
                         DisplayAlert("Debate Archive", ex.Message, "OK");
                    }
                }
                else
                {
                     DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
                }
            });
        }

        /// <summary>
        /// Steps back one 5000-row page within the local table; it does not call the server.
        /// </summary>
        private void PreviousRecordSetBtn(object sender, EventArgs e)
        {
            back_image.IsEnabled = false;
            // At From 0 nothing happens. For example, From 5000 becomes 0 and the label reads
            // "Showing 1 To 5000".
            if (From > 0)
            {
                From -= 5000;
                DetailedList.ItemsSource = searchResultDatabase.Get_SearchResult(string.Format("select *,(strftime('%d',debatedate) ||'-'||strftime('%m',debatedate) ||'-'||strftime('%Y',debatedate))debatedate from SearchResult  order by debatedate desc, CAST(sessionnumber as int) desc limit 5000 offset {0}", From));
                ShowingRecords.Text = string.Format("Showing {0} To {1}", From + 1, From + 5000);
            }
            back_image.IsEnabled = true;
        }

        /// <summary>
        /// Moves forward one page, loading it from the server when it lies beyond the rows already
        /// stored locally.
        /// </summary>
        private async void NextRecordSetBtn(object sender, EventArgs e)
        {
            next_image.IsEnabled = false;
            // Fewer than 5000 rows means a single page, so the handler returns here with nothing
            // loaded.
            if (int.Parse(TotalCount) < 5000)
            {
                return;
            }
            // When the next offset reaches or passes the local count, those rows are not stored
            // yet. For example, with TotalCount 5000 and From 0, From becomes 5000 and the request
            // asks for start=5000, size=5000.
            if (From + 5000 >= int.Parse(TotalCount))
            {
                From += 5000;

                Loading_activity.IsVisible = true;
                // Takes the text after the first colon, so "Debate : Budget" yields "Budget" after
                // Trim, which is then URL-encoded as the debatetype.
                var s = member.Substring(member.IndexOf(':') + 1);
                await ServiceGetRequest(string.Format(App.DebatesAddress + "api/rest/debatelist/search?debatetype={0}&start={1}&size=5000", HttpUtility.UrlEncode(s.Trim()), From));

                // ItemJson is null after an error or while offline, so refreshdata alerts and adds
                // nothing.
                await refreshdata(ItemJson);
                Loading_activity.IsVisible = false;
                try
                {
                    // Recounts after the insert, so TotalCount includes the rows refreshdata just
                    // added.
                    TotalCount = searchResultDatabase.Get_SearchResult("SELECT count(ID)ID from SearchResult").ToList().ElementAt(0).ID.ToString();
                    // No rows arrived for this page, so it stays on the last page that holds rows.
                    if (From >= int.Parse(TotalCount))
                    {
                        From -= 5000;
                    }
                    No_Of_Rows.Text = TotalCount + " Searchable Records Found";
                    DetailedList.ItemsSource = searchResultDatabase.Get_SearchResult(string.Format("select *,(strftime('%d',debatedate) ||'-'||strftime('%m',debatedate) ||'-'||strftime('%Y',debatedate))debatedate from SearchResult  order by debatedate desc, CAST(sessionnumber as int) desc limit 5000 offset {0}", From));
                    ShowingRecords.Text = string.Format("Showing {0} To {1}", From + 1, From + 5000);
                }
                catch
                {
                    // On failure the count shows as "00000", which int.Parse later reads as 0.
                    TotalCount = "00000";
                    No_Of_Rows.Text = TotalCount + " Searchable Records Found";
                }
            }
            else
            {
                // The next page is already stored locally, so it is read straight from the table
                // at the new offset.
                From += 5000;
                DetailedList.ItemsSource = searchResultDatabase.Get_SearchResult(string.Format("select *,(strftime('%d',debatedate) ||'-'||strftime('%m',debatedate) ||'-'||strftime('%Y',debatedate))debatedate from SearchResult  order by debatedate desc, CAST(sessionnumber as int) desc limit 5000 offset {0}", From));
                ShowingRecords.Text = string.Format("Showing {0} To {1}", From + 1, From + 5000);
            }
            next_image.IsEnabled = true;
        }

        /// <summary>
        /// Replaces the whole navigation stack with a new root page instead of pushing onto it.
        /// </summary>
        private void HomeBtn(object sender, EventArgs e)
        {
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
        /// Stripes only cells whose view still has the default background, so a view that is
        /// already coloured keeps its colour when the cell reappears.
        /// </summary>
        void Cell_OnAppearing(object sender, EventArgs e)
        {
            var cell = (ViewCell)sender;
            if (cell.View != null)
                if (cell.View.BackgroundColor == Color.Default)
                {
                    if (isRowEven)
                        cell.View.BackgroundColor = Color.FromHex("#FCF2F0");
                    else
                        cell.View.BackgroundColor = Color.FromHex("#FFFFFF");
                }

            isRowEven = !isRowEven;
        }

        /// <summary>
        /// Fills the details popup from the tapped row and stores its resource_id, which PDF_Btn
        /// uses later.
        /// </summary>
        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var item = e.Item as SearchResult;
                Linkofsite = item.handle;
                Lbl_debateTitle.Text = item.debatetitle;
                Lbl_debateTitleSubject.Text = item.debatetitlesubject;
                Lbl_DebateDate.Text = item.debatedate;
                Lbl_SessionNumber.Text = item.sessionnumber;
                resource_id = item.resource_id;
                // Removes the "]" characters that can remain in membername after refreshdata's
                // cleanup.
                Lbl_members.Text = item.membername.Replace("]", string.Empty);

                // A comma means more than one name, so the heading switches to the plural form.
                if (Lbl_members.Text.Contains(","))
                {
                    Lbl_member_participated.Text = "Members Who Participated";
                }
                else
                {
                    Lbl_member_participated.Text = "Member Who Participated";
                }

                popupDetails.IsVisible = true;
            }
            else
            {
                await DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
            }
        }

        /// <summary>
        /// Filters the list on every keystroke. The search covers every local row, not only the
        /// current page.
        /// </summary>
        private void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (!String.IsNullOrEmpty(e.NewTextValue))
                {
                    // Doubling single quotes keeps the typed text inside the SQL string literals
                    // that follow.
                    var searchText = searchbar.Text.Replace("'", "''");
                    // Only the debatedate term uses the trimmed text; the other five columns match
                    // the text with its spaces.
                    var ReturnData = searchResultDatabase.Get_SearchResult("select *,(strftime('%d',debatedate) ||'-'||strftime('%m',debatedate) ||'-'||strftime('%Y',debatedate))debatedate from SearchResult where (debatedate like '%" + searchText.Trim() + "%' or debatetitle like '%" + searchText + "%' or debatetitlesubject like '%" + searchText + "%' or handle like '%" + searchText + "%' or sessionnumber like '%" + searchText + "%' or membername like '%" + searchText + "%') order by debatedate desc, CAST(sessionnumber as int) desc");
                    DetailedList.ItemsSource = ReturnData;

                    if (member.Contains("Debate :"))
                    {
                        // A count that differs from TotalCount means the filter narrowed the list,
                        // so paging is hidden and From resets to 0 so paging starts again from the
                        // first page.
                        if (ReturnData.Count().ToString() != TotalCount)
                        {
                            PaggingStack.IsVisible = false;
                            From = 0;
                            No_Of_Rows.Text = "Showing " + ReturnData.Count().ToString() + "/" + TotalCount + " Records";
                        }
                        else
                        {
                            PaggingStack.IsVisible = true;
                            From = 0;
                            ShowingRecords.Text = string.Format("Showing {0} To {1}", From + 1, TotalCount);
                            No_Of_Rows.Text = TotalCount + " Searchable Records Found";
                        }
                    }
                    else
                    {
                        PaggingStack.IsVisible = false;
                        No_Of_Rows.Text = "Showing " + ReturnData.Count().ToString() + "/" + TotalCount + " Records";
                    }
                }
                else
                {
                    // An emptied search bar reloads the whole table and recounts it through SQL.
                    var ReturnData = searchResultDatabase.Get_SearchResult("select *,(strftime('%d',debatedate) ||'-'||strftime('%m',debatedate) ||'-'||strftime('%Y',debatedate))debatedate from SearchResult order by debatedate desc, CAST(sessionnumber as int) desc");
                    DetailedList.ItemsSource = ReturnData;
                    TotalCount = searchResultDatabase.Get_SearchResult("SELECT count(ID)ID from SearchResult").ToList().ElementAt(0).ID.ToString();
                    No_Of_Rows.Text = TotalCount + " Searchable Records Found";
                    if (member.Contains("Debate :"))
                    {
                        PaggingStack.IsVisible = true;
                        // The upper bound here is the number of rows loaded, not From + 5000.
                        ShowingRecords.Text = string.Format("Showing {0} To {1}", From + 1, ReturnData.Count());
                    }
                    else
                    {
                        PaggingStack.IsVisible = false;
                    }
                }
            }
            catch
            {

            }
        }

        private void Close_Btn(object sender, EventArgs e)
        {
            popupDetails.IsVisible = false;
        }

        /// <summary>
        /// Opens the last tapped row's PDF in a web view through the Google Docs viewer, also
        /// passing the direct download address.
        /// </summary>
        private async void PDF_Btn(object sender, EventArgs e)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                await Navigation.PushAsync(new WebViewPage("https://docs.google.com/viewer?url=" + App.DebatesAddress + "api/rest/bitstream/download?resource_id=" + resource_id + "&embedded=true", App.DebatesAddress + "api/rest/bitstream/download?resource_id=" + resource_id));
            }
            else
            {
                await DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
            }
        }

        /// <summary>
        /// While the details popup is open, Back only closes it. Returning true stops the page from
        /// being popped, and false leaves the default handling in place.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The base result is ignored; only the popup state decides the return value.
            base.OnBackButtonPressed();
            if (popupDetails.IsVisible == true)
            {
                popupDetails.IsVisible = false;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The reply body reaches the caller through the ItemJson field; the returned string is
        /// always "ok".
        /// </summary>
        private async Task<string> ServiceGetRequest(string url)
        {
            // Clearing ItemJson first means an offline call or a failed request leaves null rather
            // than the previous page's JSON.
            ItemJson = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var handler = new HttpClientHandler();

                    var client = new HttpClient(handler);
                    // The body is read whatever the status code, so an error reply's text also
                    // lands in ItemJson and fails the array parse in refreshdata.
                    var result = await client.GetAsync(url);
                    ItemJson = await result.Content.ReadAsStringAsync();
                }
                catch (Exception e)
                {
                    await DisplayAlert("Debate Archive", e.Message, "OK");
                }
            }
            else
            {
                await DisplayAlert("Debate Archive", "It seems that you are offline. Please check your internet connection", "OK");
            }

            return "ok";
        }

        /// <summary>
        /// Parses a JSON array of debates and inserts each element into the local table. Any parse
        /// failure or missing required field ends the loop with an alert, and rows already added
        /// stay.
        /// </summary>
        async Task refreshdata(string data)
        {
            try
            {
                var results = Newtonsoft.Json.Linq.JArray.Parse(data);

                // One object is reused for every element, each time with its fields overwritten
                // and then passed to Add_SearchResult.
                SearchResult serchlist = new SearchResult();

                foreach (var result in results)
                {
                    // The debate field is optional. If it is missing, a single space is stored, so
                    // the previous element's value does not stay on the reused object.
                    try
                    {
                        serchlist.debate = result["debate"].ToString().Trim();
                    }
                    catch
                    {
                        serchlist.debate = " ";
                    }

                    // A missing field makes the indexer return null, so ToString throws and the
                    // outer catch handles it.
                    serchlist.debatedate = result["debatedate"].ToString().Trim();
                    serchlist.debatetitle = result["debatetitle"].ToString().Trim();
                    serchlist.debatetitlesubject = result["debatetitlesubject"].ToString().Trim();
                    serchlist.handle = result["handle"].ToString().Trim();
                    // This turns the membername JSON array text into a plain comma-separated
                    // string by removing the brackets with their newlines, the newlines and the quotes.
                    var members = result["membername"].ToString().Replace("[\n", string.Empty).Replace("\n]", string.Empty).Trim().Replace("\n", string.Empty);
                    serchlist.membername = members.Replace("\"", string.Empty);
                    serchlist.sessionnumber = result["sessionnumber"].ToString().Trim();
                    serchlist.resource_id = result["resource_id"].ToString().Trim();

                    // Each element is written as it is read, so a later failure does not undo
                    // earlier inserts.
                    searchResultDatabase.Add_SearchResult(serchlist);
                }
            }
            catch (Exception)
            {
                await DisplayAlert(":", "We are Unable to Get Latest Data From Web Server. Please Try Again..", "OK");
            }
        }
    }
}
