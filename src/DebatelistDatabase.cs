/*
 * Stores debate list rows in local SQLite through the connection the platform service supplies.
 * Construction makes sure the table exists, and the methods then add, read, clear or run any SQL
 * against it.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiviVio
{
    public class Debatelist
    {
        public string debate { get; set; }
        public string totalCount { get; set; }
        public string CustomField1 { get; set; }
    }

    public class DebatelistDatabase
    {
        private SQLite.SQLiteConnection conn;

        public DebatelistDatabase()
        {
            conn = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            conn.CreateTable<Debatelist>();
        }

        public IEnumerable<Debatelist> Get_Debatelist(string Querryhere, params object[] args)
        {
            // ToList reads every matching row now, before returning. Each ? takes the next of args.
            return conn.Query<Debatelist>(Querryhere, args).ToList();
        }
        public string Add_Debatelist(Debatelist rSMember)
        {
            conn.Insert(rSMember);
            return ("");
        }
        public string Delete_Debatelist()
        {
            // Query runs a statement that returns no rows, so the result is dropped, and the
            // returned string is always empty.
            conn.Query<Debatelist>("delete from Debatelist");
            return ("");
        }
        public string CustomQuerry(string customQuerry)
        {
            // Any rows this statement returns are discarded.
            conn.Query<Debatelist>(customQuerry);
            return ("");
        }
    }
}
