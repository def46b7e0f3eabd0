/*
 * Drives every feature of the app end to end. Each test opens a PhoneSession, which starts the
 * debates server on loopback over debates.json, points the app at it and starts the app. The
 * session keeps the last rendered screen as text: Do runs a typed command, replaces that text and
 * returns it, and Rows pulls out the indented row lines under a named list. Every count and row
 * asserted here follows from the contents of debates.json, so a change to that file means changing
 * these numbers.
 */
using Xamarin.Forms;
using Xunit;

namespace MiviVio.Tests
{
    /// <summary>Each feature of the app, driven through the phone as a user would, on the shipped debates.json.</summary>
    public class FeatureTests
    {
        [Fact]
        public void StartShowsTheTabsAndOffersANewerStoreVersion()
        {
            // The store is set to report 9.9.9, so the start sees a newer version and raises the
            // update alert. The single "Yes" line in answers is used up by that alert.
            using (var session = new PhoneSession(answers: "Yes", storeVersion: "9.9.9"))
            {
                // An alert is rendered as a line with its buttons in brackets. The Yes answer is
                // what the next assertion expects to lead to the store page being opened.
                Assert.Contains("alert: New Version: There is a new version (v9.9.9) of this app available. Would you like to update now? [Yes/No]", session.Screen);
                Assert.Contains("open https://play.google.com/store/apps/details?id=com.example.debates&hl=en", session.Screen);
                // A page renders as a header naming its type and title, then a tabs line that
                // brackets the selected tab.
                Assert.Contains("== HomePage (Home) ==\ntabs: [Home] | About Us", session.Screen);
                // After start the main page is a NavigationPage whose current page is the tabbed
                // start page.
                var root = (NavigationPage)Application.Current.MainPage;
                Assert.IsType<StartupTabbedPage>(root.CurrentPage);
                Assert.Equal(Color.FromHex("#FF4956"), root.BarBackgroundColor);
            }
        }

        [Fact]
        public void MemberNameSearchListsAMembersDebates()
        {
            using (var session = new PhoneSession())
            {
                // Each member row reads "position. name  (debate count)". The list holds 6
                // distinct members, and the first one has 9 debates.
                session.Do("tap Member Name");
                Assert.Contains("6 Members Found", session.Screen);
                Assert.Equal("1. Ann Carter  (9)", session.Rows("DetailedList")[0]);
                // Typing into the search bar filters the list in place. The status line changes
                // from "N Members Found" to "Showing shown/total Members", here 1 of 6.
                session.Do("type searchbar Jo");
                Assert.Contains("Showing 1/6 Members", session.Screen);
                // Row numbers count the filtered rows, so row 1 is the single match, and its 7
                // debates open on the results page.
                session.Do("row 1");
                Assert.Contains("== DebatesListPage ==", session.Screen);
                Assert.Contains("Debates in which Joseph O'Neil Participated", session.Screen);
                Assert.Contains("7 Searchable Records Found", session.Screen);
            }
        }

        [Fact]
        public void SubjectSearchListsASubjectsDebates()
        {
            using (var session = new PhoneSession())
            {
                session.Do("tap Debate Subject");
                Assert.Contains("6 Records Found", session.Screen);
                // This filter leaves one subject, and the 5 debates on its row are the count the
                // results page then reports.
                session.Do("type searchbar water");
                Assert.Equal(new[] { "1. Water Supply  (5)" }, session.Rows("DetailedList"));
                session.Do("row 1");
                Assert.Contains("Subject : Water Supply", session.Screen);
                Assert.Contains("5 Searchable Records Found", session.Screen);
                // Back returns to the subject list, where a new filter and row 1 open a second
                // subject's 4 records, so the list still works after a return.
                session.Do("back");
                session.Do("type searchbar roads");
                session.Do("row 1");
                Assert.Contains("4 Searchable Records Found", session.Screen);
            }
        }

        [Fact]
        public void DateSearchListsNewestFirstAndADatesDebates()
        {
            using (var session = new PhoneSession())
            {
                session.Do("tap Debate Date");
                Assert.Contains("17 Dates Found", session.Screen);
                // The first three rows come in descending date order, each with its debate count.
                // The [..3] range takes only those rows.
                Assert.Equal(new[] { "1. 2022-03-16  (2)", "2. 2022-03-15  (2)", "3. 2021-11-24  (1)" }, session.Rows("DetailedList")[..3]);
                // A year-month prefix leaves 2 of the 17 dates. With newest first, row 2 is the
                // earlier of the two, and its 2 debates are then listed.
                session.Do("type searchbar 2019-07");
                Assert.Contains("Showing 2/17 Dates", session.Screen);
                session.Do("row 2");
                Assert.Contains("Debate Dated : 2019-07-02", session.Screen);
                Assert.Contains("2 Searchable Records Found", session.Screen);
            }
        }

        [Fact]
        public void SessionSearchListsInNumericOrderAndAsksForThreeDigits()
        {
            using (var session = new PhoneSession())
            {
                session.Do("tap Session Number");
                var rows = session.Rows("DetailedList");
                // Sessions sort by number, not text: a text sort would put 7 before 15, yet 15
                // heads the list and 7 is ninth and last.
                Assert.Equal(new[] { "1. 15  (4)", "2. 14  (2)" }, rows[..2]);
                Assert.Equal("9. 7  (5)", rows[8]);
                // 6 of the 9 session numbers pass the "1" filter. Replacing it with "7" leaves
                // session 7 as row 1, with 5 records.
                session.Do("type searchbar 1");
                Assert.Contains("Showing 6/9 Sessions", session.Screen);
                session.Do("type searchbar 7");
                session.Do("row 1");
                Assert.Contains("Session Number : 7", session.Screen);
                Assert.Contains("5 Searchable Records Found", session.Screen);
            }
        }

        [Fact]
        public void DebateTypeSearchShowsTheResultsWithPaging()
        {
            using (var session = new PhoneSession())
            {
                session.Do("tap Debate Type");
                // Debate types are listed alphabetically and, unlike the other pickers, without
                // counts.
                Assert.Equal(new[] { "1. Bill", "2. Discussion", "3. Motion", "4. Prayer", "5. Question" }, session.Rows("DetailedList"));
                session.Do("row 2");
                Assert.Contains("Debate : Discussion", session.Screen);
                Assert.Contains("8 Searchable Records Found", session.Screen);
                // With only 8 results the pager covers 1 to 8, and the arrow icons are rendered by
                // their names.
                Assert.Contains("(Left_ico)  Showing 1 To 8  (Right_ico)", session.Screen);
            }
        }

        [Fact]
        public void GuidedSearchFillsAnEntryFromASuggestionAndSearchesByBoth()
        {
            using (var session = new PhoneSession())
            {
                session.Do("tap Guided Search");
                // Focusing an entry fills DetailedList with suggestions for that entry. For
                // TitleEntry these are the subjects, and the sixth is the one picked.
                session.Do("focus TitleEntry");
                Assert.Equal("6. Water Supply", session.Rows("DetailedList")[5]);
                session.Do("row 6");
                // Picking a suggestion writes it into the entry, shown on screen as the entry name
                // and its value in brackets.
                Assert.Contains("[TitleEntry: Water Supply]", session.Screen);
                session.Do("type NameEntry Joseph O'Neil");
                session.Do("tap 🔍 Search");
                // The results header names both filled criteria, and 3 of that member's debates
                // are on that subject.
                Assert.Contains("Search Results For Member Name : Joseph O'Neil And Subject: Water Supply", session.Screen);
                Assert.Contains("3 Searchable Records Found", session.Screen);
                session.Do("back");
                // After going back, the entries are retyped and a session number is added. Focus
                // is moved across entries before the tap, and name, subject and session together
                // narrow the results to 1 record.
                session.Do("type NameEntry Tom Baker");
                session.Do("type TitleEntry Roads & Bridges");
                session.Do("type SessionEntry 9");
                session.Do("focus NameEntry");
                session.Do("focus SessionEntry");
                session.Do("tap 🔍 Search");
                Assert.Contains("1 Searchable Records Found", session.Screen);
            }
        }

        [Fact]
        public void ResultsPageFiltersShowsDetailsViewModesAndPrayers()
        {
            using (var session = new PhoneSession())
            {
                session.Do("tap Member Name");
                session.Do("row 1");
                // Row 1 is the member with 9 debates. The header counts 2 prayers among them,
                // while Debatelist shows 7 rows.
                Assert.Contains("This Search Contains 2 Prayers", session.Screen);
                Assert.Equal(7, session.Rows("Debatelist").Length);
                // Each view mode lists the same 7 rows under a different list name.
                session.Do("tap Cards");
                Assert.Contains("List View", session.Screen);
                Assert.Equal(7, session.Rows("Debatelist").Length);
                session.Do("tap Detailed");
                // A Detailed row joins title, subject, date and participants with " | ", and the
                // participants are separated by a comma and two spaces.
                Assert.Equal("1. Motion of thanks on the budget | Budget | 2022-03-16 | Ann Carter,  Lucy Grant", session.Rows("AllCardsList")[0]);
                session.Do("tap Table");
                Assert.Contains("Table View", session.Screen);
                Assert.Equal(7, session.Rows("ALLDebateWise").Length);

                session.Do("type searchbar Education");
                // The results search bar filters across all 9 records, so the status reads 2 of 9,
                // not 2 of the 7 rows above.
                Assert.Contains("Showing 2/9 Records", session.Screen);
                session.Do("row DetailedList 1");
                // The details heading is singular for one participant and plural for three.
                Assert.Contains("Member Who Participated\nAnn Carter", session.Screen);
                session.Do("row DetailedList 2");
                Assert.Contains("Members Who Participated\nMeera Das,  Ann Carter,  Tom Baker", session.Screen);
                session.Do("tap Close");
                // Close hides the details along with the View Pdf button. Reopening the row brings
                // the button back.
                Assert.DoesNotContain("<View Pdf>", session.Screen);
                session.Do("row DetailedList 2");
                session.Do("tap View Pdf");
                Assert.Contains("== WebViewPage ==", session.Screen);
            }
        }

        [Fact]
        public void PdfPagesLoadTheViewerAndOpenTheDownload()
        {
            using (var session = new PhoneSession())
            {
                // Downloads come from the session's own server address plus this path, with the
                // record's resource id appended.
                var download = session.Address + "api/rest/bitstream/download?resource_id=";
                session.Do("tap Member Name");
                session.Do("row 3");
                session.Do("row DetailedList 1");
                session.Do("tap View Pdf");
                // The viewer page wraps the download in the document viewer URL with
                // embedded=true, while the save button opens the bare download.
                Assert.Contains("browser: https://docs.google.com/viewer?url=" + download + "r1029&embedded=true", session.Screen);
                Assert.Contains("open " + download + "r1029", session.Do("tap 💾"));
                session.Do("back");
                // Back on the results list, a Debatelist row opens a SpeechViewPage titled with
                // the debate, and its save button opens that record's download.
                session.Do("row Debatelist 2");
                Assert.Contains("== SpeechViewPage (The Public Health Bill) ==", session.Screen);
                Assert.Contains("open " + download + "r1025", session.Do("tap 💾"));
            }
        }

        [Fact]
        public void AboutUsShowsTheVersionAndOpensItsLinks()
        {
            using (var session = new PhoneSession())
            {
                session.Do("tab About Us");
                // The shown version is compared with the app assembly's own version, so the test
                // needs no change when the version changes.
                Assert.Contains("Application Version : " + typeof(App).Assembly.GetName().Version, session.Screen);
                // Each link tap returns a screen holding an "open" line with its target.
                Assert.Contains("open http://vellmarcouncil.example/", session.Do("tap Vellmar Council WebSite"));
                Assert.Contains("open https://debates.vellmarcouncil.example/", session.Do("tap VC Debates WebSite"));
                Assert.Contains("open tel:01000000000", session.Do("tap Call Us"));
                Assert.Contains("open https://brightfield.example/en-IN/office.html", session.Do("tap Our Website"));
            }
        }

        [Fact]
        public void HomeResetsToTheTabsAndAboutUsOpensTheAboutPage()
        {
            using (var session = new PhoneSession())
            {
                session.Do("tap Debate Subject");
                session.Do("row 1");
                Assert.Contains("== AboutUsPage ==", session.Do("tap About Us"));
                // The Govt_ico.png image returns home from a deeper page and leaves exactly one
                // page on the navigation stack.
                Assert.Contains("== HomePage (Home) ==", session.Do("tap Govt_ico.png"));
                Assert.Single(Application.Current.MainPage.Navigation.NavigationStack);
                session.Do("tap Guided Search");
                Assert.Contains("== HomePage (Home) ==", session.Do("tap Home_top_ico"));
            }
        }

        [Fact]
        public void DebatesPageSuggestsFillsAndSearches()
        {
            using (var session = new PhoneSession())
            {
                session.Do("tap Sort Debates");
                session.Do("focus DateEntry");
                // DateEntry suggestions list dates newest first, and row 1 fills the entry.
                Assert.Equal("1. 2022-03-16", session.Rows("DetailedList")[0]);
                session.Do("row 1");
                Assert.Contains("[DateEntry: 2022-03-16]", session.Screen);
                session.Do("focus SortByEntry");
                session.Do("row 2");
                Assert.Contains("[SortByEntry: debatedate]", session.Screen);
                // Text ending in an apostrophe filters the suggestions down to no rows rather than
                // failing. "type" with no text clears the entry again.
                Assert.Contains("DetailedList: 0 rows", session.Do("type SessionListEntry Members'"));
                session.Do("type SessionListEntry");
                Assert.Contains("DetailedList: 0 rows", session.Do("type DebateListEntry Members'"));
                session.Do("type DebateListEntry");
                Assert.Equal("3. Motion", session.Rows("DetailedList")[2]);
                session.Do("row 3");
                session.Do("tap 🔍 Search");
                // The header lists type, date and sort field, and 4 records match both the type
                // and the date.
                Assert.Contains("Search Results For Debate Type : Motion Date : 2022-03-16 Sorted By : debatedate", session.Screen);
                Assert.Contains("4 Searchable Records Found", session.Screen);
            }
        }
    }
}
