/*
 * Reads classification lists and records and reports site visits. The three list methods differ
 * only in the ClassifyType they filter on. AddUniqueVisit stores at most one Sys_Visit row per
 * client IP per day, and GetVisits counts those rows, so its figures are distinct IP-days;
 * AddVisits instead keeps a single counter row per day in web_visits. Each method opens and
 * disposes its own MsSqlDataAccess.
 */
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;

namespace RalviNix.Models.BO
{
    public class Web
    {
        /// <summary>
        /// Database name from the db1 app setting. It is static so the static visit methods can
        /// qualify table names with it.
        /// </summary>
        public static string db1
        {
            get
            {
                return ConfigurationManager.AppSettings["db1"];
            }
        }

        public DataTable ClassifyList()
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            string strSql = $@"
select Id, ClassifyName, ClassifyName_EN from ClassifyList 
where ClassifyType = 1 
order by Id
";

            DataTable dt = d.GetDataTableFromQuery(strSql);

            d.Dispose();

            return dt;
        }
        public DataTable DashBoardWindowClassifyList()
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            string strSql = $@"
select Id, ClassifyName, ClassifyName_EN from ClassifyList 
 where ClassifyType = 2 
order by Id
";

            DataTable dt = d.GetDataTableFromQuery(strSql);

            d.Dispose();

            return dt;
        }
        public DataTable DashBoardClassifyList()
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            string strSql = $@"
select Id, ClassifyName, ClassifyName_EN from ClassifyList 
 where ClassifyType = 3
order by Id
";

            DataTable dt = d.GetDataTableFromQuery(strSql);

            d.Dispose();

            return dt;
        }

        public static void AddVisits()
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _today = d.CreateSqlParameter("today", DateTime.Today);

            // HOLDLOCK holds the lock until the merge ends, so two requests on a new day can't
            // both miss the row and insert twice. For example, the first hit of the day inserts
            // count 1 and the next one updates it to 2.
            string strSql = $@"
merge {db1}.dbo.web_visits with (holdlock) t
using (select @today) b (today)
on (t.vistis_date = today)
when matched then
    update 
    set vistis_count = isnull(vistis_count, 0) + 1
when not matched then
    insert (vistis_date, vistis_count)
    values
    (@today, 1);
";

            d.ExecuteNonQuery(strSql, _today);

            d.Dispose();
        }

        public (int TotalCount, int ThisYearCount, int TodayCount) GetVisits()
        {
            // 安全轉換
            int ToInt(object val)
            {
                // A null or DBNull value becomes an empty string, so it fails the parse and counts
                // as 0, as does any non-numeric value.
                return int.TryParse(Convert.ToString(val), out int v) ? v : 0;
            }

            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            // 總累計人數
            string strSql = $"SELECT COUNT(*) FROM {db1}.dbo.Sys_Visit";
            int totalCount = ToInt(d.GetScalarFromQuery(strSql));

            // 今年累計人數
            strSql = string.Format(
                "SELECT COUNT(*) FROM {0}.dbo.Sys_Visit WHERE YEAR(UpdateTime) = {1}",
                db1, DateTime.Today.Year
            );
            int thisYearCount = ToInt(d.GetScalarFromQuery(strSql));

            // 今日累計人數
            strSql = string.Format(
                "SELECT COUNT(*) FROM {0}.dbo.Sys_Visit WHERE CONVERT(date, UpdateTime) = '{1:yyyy-MM-dd}'",
                db1, DateTime.Today
            );
            // The year and the date come from the web server's clock and are formatted into the
            // SQL text. CONVERT(date, ...) drops the time, so any row stamped today matches.
            int todayCount = ToInt(d.GetScalarFromQuery(strSql));

            d.Dispose();

            return (totalCount, thisYearCount, todayCount);
        }


        public static void AddUniqueVisit(string ip)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _ip = d.CreateSqlParameter("ip", ip);
            object _today = d.CreateSqlParameter("today", DateTime.Today);

            // There is no WHEN MATCHED branch, so a repeat visit from the same IP on the same day
            // changes nothing and Pcount stays 1. The match compares only the day, though
            // UpdateTime stores GETDATE() with its time.
            string strSql = $@"
            MERGE Env.dbo.Sys_Visit WITH (HOLDLOCK) AS t
            USING (SELECT @ip AS ClientIP, @today AS Today) AS s
              ON (t.ClientIP = s.ClientIP AND CONVERT(date, t.UpdateTime) = s.Today)
            WHEN NOT MATCHED THEN
                INSERT (Guid, ClientIP, UpdateTime, Pcount)
                VALUES (NEWID(), @ip, GETDATE(), 1);
            ";

            d.ExecuteNonQuery(strSql, _ip, _today);

            d.Dispose();
        }
    }
}
