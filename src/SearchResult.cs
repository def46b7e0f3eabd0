/*
 * Stores search results in a local SQLite table, one SearchResult per row. SearchResultDatabase
 * gets its connection from the platform's ISQLite service and makes sure the table exists when it
 * is constructed. Callers then insert rows, read them back with their own SQL text, clear the
 * table, or run any statement for its side effects.
 */
using System.Collections.Generic;
using System.Linq;
using SQLite;
namespace MiviVio
{
    public class SearchResult
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }
        public string debate { get; set; }
        // The results page splits the results on this name for the type.
        public string debatetype { get { return debate; } set { debate = value; } }
        public string debatedate { get; set; }
        public string debatetitle { get; set; }
        public string debatetitlesubject { get; set; }
        public string handle { get; set; }
        public string sessionnumber { get; set; }
        public string resource_id { get; set; }
        public string membername { get; set; }
        public string CustomField2 { get; set; }
        public string CustomField3 { get; set; }

    }
    public class SearchResultDatabase
    {
        SQLiteConnection conn;
        public SearchResultDatabase()
        {
            conn = Xamarin.Forms.DependencyService.Get<ISQLite>().GetConnection();
            // CreateTable runs on every construction, so the table exists before any insert or
            // query.
            conn.CreateTable<SearchResult>();
        }

        // READ
        /// <summary>
        /// Read the items returned by the given query
        /// </summary>
        public IEnumerable<SearchResult> Get_SearchResult(string Querryhere)
        {
            // ToList runs the query right away, so the rows are loaded before the method returns.
            return (from t in conn.Query<SearchResult>(Querryhere) select t).ToList();
        }




        // CREATE
        /// <summary>
        /// Create 
        /// </summary>
        public string Add_SearchResult(SearchResult rSMember)
        {
            conn.Insert(rSMember);
            return "";
        }

        /// <summary>
        /// Delete 
        /// </summary> 
        public string Delete_SearchResult()
        {
            // Query is used here only for its effect; it removes every row and the returned list
            // is dropped.
            conn.Query<SearchResult>("delete from SearchResult");
            return "";
        }
        /// <summary>
        /// Run a custom query
        /// </summary> 
        public string CustomQuerry(string customQuerry)
        {
            // Any rows the statement returns are thrown away, so this suits statements run for
            // their effect rather than reads.
            conn.Query<SearchResult>(customQuerry);
            return "";
        }
    }
}
