// Stand-in for the maker's DB library ZalnefenDBConnection, which is not to be had here: only
// the member that ExportProducts calls. It runs the query for real against MariaDB/MySQL through
// MySqlConnector, with the connection string named "DBConnection" in App.config.
using System.Configuration;
using System.Data;
using MySqlConnector;

namespace ZalnefenDBConnection
{
    public class DBConnection
    {
        public DataTable getDataTable(string sql)
        {
            DataTable dt = new DataTable();
            using (MySqlConnection cn = new MySqlConnection(
                ConfigurationManager.ConnectionStrings["DBConnection"].ConnectionString))
            using (MySqlDataAdapter da = new MySqlDataAdapter(sql, cn))
                da.Fill(dt);
            return dt;
        }
    }
}
