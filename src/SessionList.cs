/*
 * Stores session sort values on the SQLite connection from the registered ISQLite service,
 * creating the table first. Reads run whatever SQL the caller passes, and deleting empties the
 * table.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiviVio
{
    public class SessionList
    {
        public string sort { get; set; }
        // DebatesPage shows and fills in a sort option under this name.
        public string CustomField1 { get { return sort; } }
    }

    public class SessionListDatabase
    {
        private SQLite.SQLiteConnection conn;

        public SessionListDatabase()
        {
            conn = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            conn.CreateTable<SessionList>();
        }

        public IEnumerable<SessionList> Get_SessionList(string Querryhere)
        {
            return conn.Query<SessionList>(Querryhere).ToList();
        }
        public string Add_SessionList(SessionList row)
        {
            conn.Insert(row);
            return ("");
        }
        public string Delete_SessionList()
        {
            // A delete run through Query yields an empty list, which is dropped. As with the
            // insert, the empty string returned tells the caller nothing.
            conn.Query<SessionList>("delete from SessionList");
            return ("");
        }
    }
}
