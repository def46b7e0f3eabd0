/*
 * Checks the limits and failure paths of the searches. A 50000-record archive is written once per
 * test process and shared by the tests that pass its path; the rest use debates.json. Failures are
 * forced by pointing the static App.DebatesAddress or App.ArchiveAddress at loopback port 1, then
 * pointing them back at the session's server. This is sound only because the assembly runs its
 * tests one at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Plugin.Connectivity;
using Xunit;

namespace MiviVio.Tests
{
    /// <summary>The rules and error paths the searches rest on.</summary>
    public class RuleTests
    {
        // 30000 Discussions of Big Member on 2018-06-01, and 20000 Questions a day apart, older each, of Bigger Member,
        // who is in all 50000.
        static readonly Lazy<string> LargeArchive = new Lazy<string>(() =>
        {
            // The fixed name lets every session in the process reuse one file. Disposing a session
            // deletes only its own folder, so this file stays.
            var path = Path.Combine(PhoneSession.Scratch, "mivivio-large.json");
            // For i below 30000, Math.Min(0, 29999 - i) is 0, so those records share one date.
            // From i = 30000 it gives -1, -2 and so on down to -20000 at i = 49999, one earlier
            // day per Question.
            var debates = Enumerable.Range(0, 50000).Select(i => new
            {
                debate = i < 30000 ? "Discussion" : "Question",
                debatedate = new DateTime(2018, 6, 1).AddDays(Math.Min(0, 29999 - i)).ToString("yyyy-MM-dd"),
                debatetitle = "Debate " + i,
                debatetitlesubject = "Bulk",
                handle = "h/" + i,
                membername = i < 30000 ? new[] { "Big Member", "Bigger Member" } : new[] { "Bigger Member" },
                sessionnumber = "005",
                resource_id = "b" + i,
            });
            // The records are written as a JSON array with these property names, the same kind of
            // file PhoneSession hands the server.
            File.WriteAllText(path, JsonSerializer.Serialize(debates));
            return path;
        });

        [Fact]
        public void MembersAndDatesOf25000To49999DebatesKeepBothPages()
        {
            // This absolute path passes through PhoneSession's Path.Combine unchanged, since
            // Path.Combine returns a rooted second part as it stands.
            using (var session = new PhoneSession(LargeArchive.Value))
            {
                session.Do("tap Member Name");
                // Row 1 is the member in 30000 records. Both the member and the date search report
                // all 30000 at once, unlike the 5000-record pages of the type search.
                Assert.Equal("1. Big Member  (30000)", session.Rows("DetailedList")[0]);
                session.Do("row 1");
                Assert.Contains("30000 Searchable Records Found", session.Screen);
                session.Do("tap Home");
                session.Do("tap Debate Date");
                Assert.Equal("1. 2018-06-01  (30000)", session.Rows("DetailedList")[0]);
                session.Do("row 1");
                Assert.Contains("30000 Searchable Records Found", session.Screen);
            }
        }

        [Fact]
        public void FiftyThousandDebatesAreRefused()
        {
            using (var session = new PhoneSession(LargeArchive.Value))
            {
                session.Do("tap Member Name");
                // Row 2 is the member in all 50000 records. Instead of a results page the app
                // alerts and stays on NameWaisePage.
                Assert.Contains("alert: Council Debate: Too Many Records. Please use Guided Search From Home [OK]", session.Do("row 2"));
                Assert.Contains("== NameWaisePage ==", session.Screen);
            }
        }

        [Fact]
        public void ResultsPagingFetchesTheNext5000AndGoesBack()
        {
            using (var session = new PhoneSession(LargeArchive.Value))
            {
                session.Do("tap Debate Type");
                // Row 2 here is Question: 20000 records from i = 30000, of which only the first
                // 5000 arrive.
                session.Do("row 2");
                Assert.Contains("5000 Searchable Records Found", session.Screen);
                // Right_ico fetches the next 5000, and the found count grows to the total fetched.
                // 30000 + 5000 puts Debate 35000 first on the second page.
                session.Do("tap Right_ico");
                Assert.Contains("10000 Searchable Records Found", session.Screen);
                Assert.Contains("Showing 5001 To 10000", session.Screen);
                Assert.EndsWith("| Debate 35000", session.Rows("DetailedList")[0]);
                // Going back and then forward over a page already fetched adds nothing, so the
                // count stays 10000.
                session.Do("tap Left_ico");
                Assert.Contains("Showing 1 To 5000", session.Screen);
                session.Do("tap Right_ico");
                Assert.Contains("Showing 5001 To 10000", session.Screen);
                Assert.Contains("10000 Searchable Records Found", session.Screen);

                // With port 1 the next fetch fails and the count stays at 10000. Once the address
                // is restored, the third page brings 10000 + 5000 = 15000, starting at Debate
                // 40000.
                App.DebatesAddress = "http://127.0.0.1:1/";
                session.Do("tap Right_ico");
                Assert.Contains("10000 Searchable Records Found", session.Screen);
                App.DebatesAddress = session.Address;
                session.Do("tap Right_ico");
                Assert.Contains("15000 Searchable Records Found", session.Screen);
                Assert.EndsWith("| Debate 40000", session.Rows("DetailedList")[0]);
            }
        }

        [Fact]
        public void GuidedSearchRefusesNothingATypeAloneAndStarr()
        {
            using (var session = new PhoneSession())
            {
                const string refused = "alert: Too Many Records: Please Refine Your Search [OK]";
                session.Do("tap Guided Search");
                // An empty form, a debate type alone and the subject Starred Questions are each
                // refused with this alert, and the page stays as it is.
                Assert.Contains(refused, session.Do("tap 🔍 Search"));
                session.Do("type TypeEntry Prayer");
                Assert.Contains(refused, session.Do("tap 🔍 Search"));
                session.Do("type TypeEntry");
                session.Do("type TitleEntry Starred Questions");
                Assert.Contains(refused, session.Do("tap 🔍 Search"));
                Assert.Contains("== GuidedSearchPage ==", session.Screen);
            }
        }

        [Fact]
        public void FiltersMatchAnywhereOrAtTheStartAndTakeAnApostrophe()
        {
            using (var session = new PhoneSession())
            {
                session.Do("tap Member Name");
                session.Do("type searchbar t");
                // By default a filter matches anywhere in a name, so "t" leaves 3 of 6. Ticking
                // the CheckBox restores the full list and makes "t" match only name starts, which
                // leaves one member.
                Assert.Contains("Showing 3/6 Members", session.Screen);
                session.Do("check CheckBox");
                Assert.Contains("6 Members Found", session.Screen);
                session.Do("type searchbar t");
                Assert.Equal(new[] { "1. Tom Baker  (7)" }, session.Rows("DetailedList"));
                // An apostrophe in the filter is matched as typed, on the member list and on the
                // results page, where all 7 records pass.
                session.Do("type searchbar Joseph O'N");
                Assert.Equal(new[] { "1. Joseph O'Neil  (7)" }, session.Rows("DetailedList"));
                session.Do("row 1");
                session.Do("type searchbar Joseph O'Neil");
                Assert.Contains("Showing 7/7 Records", session.Screen);
            }
        }

        [Fact]
        public void OfflineAPageAlertsAndFetchesNothing()
        {
            using (var session = new PhoneSession())
            {
                // The session starts with IsConnected true. Setting it false afterwards makes the
                // next page alert and show 0 members.
                CrossConnectivity.Current.IsConnected = false;
                var screen = session.Do("tap Member Name");
                Assert.Contains("alert: Council Debate: It seems that you are offline. Please check your internet connection [OK]", screen);
                Assert.Contains("0 Members Found", screen);
            }
        }

        [Fact]
        public void AFailedOrMalformedAnswerAlertsWithoutACrash()
        {
            using (var session = new PhoneSession())
            {
                const string unable = "alert: :: We are Unable to Get Latest Data From Web Server. Please Try Again.. [OK]";
                // Nothing answers on port 1, so the page alerts and still renders, with 0 members.
                App.DebatesAddress = "http://127.0.0.1:1/";
                Assert.Contains(unable, session.Do("tap Member Name"));
                Assert.Contains("0 Members Found", session.Screen);
                session.Do("back");
                // An extra path prefix on the working server gives the same alert, and
                // TitleSubjectWisePage stays shown.
                App.DebatesAddress = session.Address + "nowhere/";
                Assert.Contains(unable, session.Do("tap Debate Subject"));
                Assert.Contains("== TitleSubjectWisePage ==", session.Screen);
            }
        }

        [Fact]
        public void AFailedSearchShowsNoEarlierResults()
        {
            using (var session = new PhoneSession())
            {
                // Each list page opens row 1 while the server works, then row 2 while it does not.
                // 0 records shows that row 1's results were not kept.
                foreach (var page in new[] { "Member Name", "Debate Subject", "Debate Date", "Session Number", "Debate Type" })
                {
                    session.Do("tap " + page);
                    session.Do("row 1");
                    session.Do("back");
                    App.DebatesAddress = "http://127.0.0.1:1/";
                    Assert.Contains("0 Searchable Records Found", session.Do("row 2"));
                    App.DebatesAddress = session.Address;
                    session.Do("tap Home");
                }
                // For these two pages the test breaks App.ArchiveAddress rather than
                // DebatesAddress. The second value differs from the first, so any results kept
                // from the first search would show a nonzero count.
                foreach (var (page, entry, first, second) in new[] { ("Guided Search", "NameEntry", "Ann Carter", "Tom Baker"), ("Sort Debates", "DebateListEntry", "Motion", "Bill") })
                {
                    session.Do("tap " + page);
                    session.Do("type " + entry + " " + first);
                    session.Do("tap 🔍 Search");
                    session.Do("back");
                    App.ArchiveAddress = "http://127.0.0.1:1/";
                    session.Do("type " + entry + " " + second);
                    Assert.Contains("0 Searchable Records Found", session.Do("tap 🔍 Search"));
                    App.ArchiveAddress = session.Address;
                    session.Do("tap Home");
                }
            }
        }
    }
}
