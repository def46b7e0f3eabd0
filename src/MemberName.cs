/*
 * Stores member names with a count and a spare text column on the SQLite connection from the
 * registered ISQLite service. The constructor creates the table if it is missing, so the other
 * methods can assume it exists.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiviVio
{
    public class MemberName
    {
        public string membername { get; set; }
        public string totalcount { get; set; }
        public string CustomField1 { get; set; }
    }

    public class MemberNameDatabase
    {
        private SQLite.SQLiteConnection conn;

        public MemberNameDatabase()
        {
            conn = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            conn.CreateTable<MemberName>();
        }

        public IEnumerable<MemberName> Get_MemberName(string Querryhere)
        {
            // Result columns are matched to properties by name, so any property the query doesn't
            // return stays null.
            return conn.Query<MemberName>(Querryhere).ToList();
        }
        public string Add_MemberName(MemberName row)
        {
            conn.Insert(row);
            return ("");
        }
        public string Delete_MemberName()
        {
            conn.Query<MemberName>("delete from MemberName");
            return ("");
        }
    }
}
