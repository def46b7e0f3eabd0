/*
 * Keeps debate dates with their counts on the SQLite connection that the registered ISQLite
 * service gives. The constructor creates the table before anything reads, inserts or deletes.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiviVio
{
    public class DebateDate
    {
        public string debatedate { get; set; }
        public string totalcount { get; set; }
    }

    public class DebateDateDatabase
    {
        private SQLite.SQLiteConnection conn;

        public DebateDateDatabase()
        {
            conn = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            conn.CreateTable<DebateDate>();
        }

        public IEnumerable<DebateDate> Get_DebateDate(string Querryhere)
        {
            return conn.Query<DebateDate>(Querryhere).ToList();
        }
        public string Add_DebateDate(DebateDate row)
        {
            // The row has no primary key, so inserting the same date twice keeps both rows.
            conn.Insert(row);
            return ("");
        }
        public string Delete_DebateDate()
        {
            conn.Query<DebateDate>("delete from DebateDate");
            return ("");
        }
    }
}
