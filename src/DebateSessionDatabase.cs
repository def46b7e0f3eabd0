/*
 * Keeps sitting rows in a local SQLite database through the connection the platform service
 * supplies. The constructor makes sure both tables exist before any other call. The methods then
 * insert rows, read with caller-written SQL, clear the session table or run any statement, and
 * every writing method returns an empty string.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiviVio
{
    public class DebateSession
    {
        public string sessionnumber { get; set; }
        public string totalcount { get; set; }
        public string CustomField1 { get; set; }
    }

    /// <summary>
    /// A sitting that DebatesPage offers for its date entry: a DebateSession row kept in its own table.
    /// </summary>
    public class DebateDates : DebateSession
    {
        public string Date { get; set; }
    }

    public class DebateSessionDatabase
    {
        private SQLite.SQLiteConnection conn;

        public DebateSessionDatabase()
        {
            conn = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            conn.CreateTable<DebateSession>();
            // DebateDates gets its own table with the inherited columns plus Date, and
            // Delete_DebateSession leaves it untouched.
            conn.CreateTable<DebateDates>();
        }

        /// <summary>
        /// The query runs as written, with no parameters, so any values must already be in the
        /// text.
        /// </summary>
        public IEnumerable<DebateSession> Get_DebateSession(string Querryhere)
        {
            return conn.Query<DebateSession>(Querryhere).ToList();
        }
        public string Add_DebateSession(DebateSession rSMember)
        {
            conn.Insert(rSMember);
            return ("");
        }
        public string Delete_DebateSession()
        {
            conn.Query<DebateSession>("delete from DebateSession");
            return ("");
        }
        public string CustomQuerry(string customQuerry)
        {
            conn.Query<DebateSession>(customQuerry);
            return ("");
        }
    }
}
