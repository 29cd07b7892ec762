// Stand-in for the maker's unserved Elsavex.DataAccess library: only the members BO.Issue and BO.Web call.
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace Elsavex.DataAccess
{
    public class MsSqlDataAccess : IDisposable
    {
        private readonly SqlConnection conn;

        public MsSqlDataAccess()
        {
            conn = new SqlConnection(ConfigurationManager.ConnectionStrings["Env"].ConnectionString);
        }

        public object CreateSqlParameter(string name, object value)
        {
            return new SqlParameter(name.StartsWith("@") ? name : "@" + name, value ?? DBNull.Value);
        }

        public DataTable GetDataTableFromQuery(string sql, params object[] parameters)
        {
            DataTable dt = new DataTable();
            using (SqlDataAdapter da = new SqlDataAdapter(Command(sql, parameters)))
                da.Fill(dt);
            return dt;
        }

        public object GetScalarFromQuery(string sql)
        {
            return Run(() => Command(sql, null).ExecuteScalar());
        }

        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            return Run(() => Command(sql, parameters).ExecuteNonQuery());
        }

        public void Dispose()
        {
            conn.Dispose();
        }

        private T Run<T>(Func<T> f)
        {
            conn.Open();
            try { return f(); }
            finally { conn.Close(); }
        }

        private SqlCommand Command(string sql, object[] parameters)
        {
            SqlCommand cmd = new SqlCommand(sql, conn);
            if (parameters != null)
                foreach (object p in parameters)
                    cmd.Parameters.Add((SqlParameter)p);
            return cmd;
        }
    }
}
