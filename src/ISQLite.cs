/*
 * Declares a contract whose one method returns a SQLiteConnection from the SQLite library.
 */
using SQLite;

namespace MiviVio
{
    public interface ISQLite
    {
        SQLiteConnection GetConnection ();
    }
}
