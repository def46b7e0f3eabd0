/*
 * Stores title subjects with a count and a spare column on the SQLite connection from the
 * registered ISQLite service. The constructor creates the table before anything reads or writes
 * it.
 */
using System.Collections.Generic;
using System.Linq;

namespace MiviVio
{
    public class TitleSubject
    {
        public string debatetitlesubject { get; set; }
        public string totalCount { get; set; }
        public string CustomField1 { get; set; }
    }

    public class TitleSubjectDatabase
    {
        private SQLite.SQLiteConnection conn;

        public TitleSubjectDatabase()
        {
            conn = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            conn.CreateTable<TitleSubject>();
        }

        public IEnumerable<TitleSubject> Get_TitleSubject(string Querryhere)
        {
            return conn.Query<TitleSubject>(Querryhere).ToList();
        }
        public string Add_TitleSubject(TitleSubject row)
        {
            // Each call adds a row even if the same subject is already stored, since the row type
            // has no key.
            conn.Insert(row);
            return ("");
        }
        public string Delete_TitleSubject()
        {
            conn.Query<TitleSubject>("delete from TitleSubject");
            return ("");
        }
    }
}
