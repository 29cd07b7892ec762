/*
 * Runs read-only SQL Server queries for issue topics and their related records (classifications,
 * managing units, links, info sections, timelines and explore entries) and returns them as
 * DataTables, DataRows or a string. Each method opens its own MsSqlDataAccess, builds the SQL
 * text, binds values as parameters, fills a DataTable and disposes the accessor, so no connection
 * state is shared between calls. Tables qualified with the configured db1 name are read from that
 * database, and unqualified ones from the accessor's default database. Single-row methods return
 * the first row of the ordered result, or null when nothing matches.
 */
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;

namespace RalviNix.Models.BO
{
    public class Issue
    {
        /// <summary>
        /// Database name from the db1 app setting, read on every access. It is spliced into the
        /// query text to qualify tables such as IssuePhoto and ClassifyList, because SQL parameters
        /// can't name objects.
        /// </summary>
        public string db1
        {
            get
            {
                return ConfigurationManager.AppSettings["db1"];
            }
        }
        public string db2
        {
            get
            {
                return ConfigurationManager.AppSettings["db2"];
            }
        }


        public enum enumLang { cht, en }

        public DataTable GetDashBoardList(enumLang lang)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _lang = d.CreateSqlParameter("lang", lang.ToString());

            // Language is chosen by column, not by row. cht reads DashBoardTitle and Source, en
            // reads DashBoardTitle_EN and Source_EN, and both are aliased back to DashBoardTitle
            // and Source so readers use one column name either way.
            string key = (lang.ToString() == "cht") ? "DashBoardTitle" : "DashBoardTitle_EN";
            string key_source = (lang.ToString() == "cht") ? "Source" : "Source_EN";

            string strSql = $@"
select DashBoardId, ClassifyListId, CoverPhoto, Url, {key} as DashBoardTitle, {key_source} as Source
from DashBoard a
order by a.ClassifyListId
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _lang);

            d.Dispose();

            return dt;
        }
        /// <summary>
        /// Lists every topic in the given language, newest edit first. The left join keeps topics
        /// without a cover, and their file_path is DBNull.
        /// </summary>
        public DataTable GetIssueSumList(enumLang lang)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _lang = d.CreateSqlParameter("lang", lang.ToString());

            string strSql = $@"
select a.*, b.file_path
from IssueSumList a
left join {db1}.dbo.IssuePhoto b on a.CoverId = b.Id
where a.lang = @lang
order by a.ModifiedDate desc
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _lang);

            d.Dispose();

            return dt;
        }
        /// <summary>
        /// Fetches one topic by guid and language. If several rows match, the most recently
        /// modified one wins, and null means no match.
        /// </summary>
        public DataRow GetIssueSumList(enumLang lang, string IssueGuid)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueGuid = d.CreateSqlParameter("IssueGuid", IssueGuid);
            object _lang = d.CreateSqlParameter("lang", lang.ToString());

            string strSql = $@"
select a.*, b.file_path
from IssueSumList a
left join {db1}.dbo.IssuePhoto b on a.CoverId = b.Id
where a.IssueGuid = @IssueGuid and a.lang = @lang
order by a.ModifiedDate desc
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueGuid, _lang);

            d.Dispose();

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }

            return null;
        }

        /// <summary>
        /// Same lookup without the language filter, so when a Chinese and an English row share one
        /// guid, whichever was modified last is returned.
        /// </summary>
        public DataRow GetIssueSumList(string IssueGuid)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueGuid = d.CreateSqlParameter("IssueGuid", IssueGuid);

            string strSql = $@"
select a.*, b.file_path
from IssueSumList a
left join {db1}.dbo.IssuePhoto b on a.CoverId = b.Id
where a.IssueGuid = @IssueGuid
order by a.ModifiedDate desc
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueGuid);

            d.Dispose();

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }

            return null;
        }


        /// <summary>
        /// Only the newest classification row of the topic is returned, or null.
        /// </summary>
        public DataRow GetIssueClassify(int IssueSumListId)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueSumListId = d.CreateSqlParameter("IssueSumListId", IssueSumListId);

            // Although this is a right join, the where test on a.IssueSumListId drops ClassifyList
            // rows that have no IssueClassify match, so only classifications linked to this topic
            // come back.
            string strSql = $@"
select 
a.IssueSumListId, b.Id as ClassifyListId, b.ClassifyName, b.ClassifyType, b.ClassifyName_EN
from IssueClassify a
right join {db1}.dbo.ClassifyList b on a.ClassifyListId = b.Id
where a.IssueSumListId = @IssueSumListId
order by a.ModifiedDate desc
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueSumListId);

            d.Dispose();

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }

            return null;
        }

        /// <summary>
        /// Returns every ClassifyList row, linked or not. Unlinked classifications carry a DBNull
        /// IssueSumListId.
        /// </summary>
        public DataTable GetIssueClassify(enumLang lang = enumLang.cht)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _lang = d.CreateSqlParameter("lang", lang.ToString());

            // LangIssueSumListId is filled only when the linked topic has a row in the requested
            // language, which shows which links have a topic in that language. ModifiedDate comes
            // from IssueClassify, and SQL Server sorts NULL last in descending order, so unlinked
            // classifications end the list.
            string strSql = $@"
select 
a.IssueSumListId, b.Id as ClassifyListId, b.ClassifyName, b.ClassifyType, b.ClassifyName_EN, c.Id as LangIssueSumListId
from IssueClassify a
right join {db1}.dbo.ClassifyList b on a.ClassifyListId = b.Id
left join {db1}.dbo.IssueSumList c on c.Id = a.IssueSumListId and c.lang = @lang
order by a.ModifiedDate desc
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _lang);

            d.Dispose();

            return dt;
        }

        /// <summary>
        /// Maps every topic to its managing units through each manager's user record. Distinct
        /// collapses several users of one unit; for example, two unit-5 users on topic 7 give the
        /// single row (7, unit 5).
        /// </summary>
        public DataTable GetIssueManage()
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            string strSql = $@"
select 
distinct
a.IssueSumListId, c.UnitName, c.UnitName_EN, b.ManagementUnitId
from IssueManage a
join {db1}.dbo.Users b on a.UserId = b.UserId
join {db1}.dbo.ManagementUnit c on b.ManagementUnitId = c.Id
order by b.ManagementUnitId
";

            DataTable dt = d.GetDataTableFromQuery(strSql);

            d.Dispose();

            return dt;
        }

        /// <summary>
        /// Same mapping, limited to one topic.
        /// </summary>
        public DataTable GetIssueManage(int IssueSumListId)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueSumListId = d.CreateSqlParameter("IssueSumListId", IssueSumListId);

            string strSql = $@"
select 
distinct
a.IssueSumListId, c.UnitName, c.UnitName_EN, b.ManagementUnitId
from IssueManage a
join {db1}.dbo.Users b on a.UserId = b.UserId
join {db1}.dbo.ManagementUnit c on b.ManagementUnitId = c.Id
where a.IssueSumListId = @IssueSumListId
order by b.ManagementUnitId
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueSumListId);

            d.Dispose();

            return dt;
        }

        /// <summary>
        /// Unlike GetIssueManage there is no distinct, so each managing user gets its own row, with
        /// UserName passed through the db1 function fn_decrypt.
        /// </summary>
        public DataTable GetIssueManageUser(int IssueSumListId)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueSumListId = d.CreateSqlParameter("IssueSumListId", IssueSumListId);

            string strSql = $@"
select 
a.IssueSumListId, c.UnitName, c.UnitName_EN, b.ManagementUnitId, {db1}.dbo.fn_decrypt(b.UserName) UserName
from IssueManage a
join {db1}.dbo.Users b on a.UserId = b.UserId
join {db1}.dbo.ManagementUnit c on b.ManagementUnitId = c.Id
where a.IssueSumListId = @IssueSumListId
order by b.ManagementUnitId
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueSumListId);

            d.Dispose();

            return dt;
        }


        /// <summary>
        /// Returns the topic's download-link rows in no set order. An unknown id gives an empty
        /// table, not null.
        /// </summary>
        public DataTable GetDataDownloadLinks(int IssueSumListId)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueSumListId = d.CreateSqlParameter("IssueSumListId", IssueSumListId);

            string strSql = $@"
select 
a.*
from DataDownloadLinks a
where IssueSumListId = @IssueSumListId
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueSumListId);

            d.Dispose();

            return dt;
        }

        /// <summary>
        /// The left join to IssuePhoto keeps links that have no cover, and their file_path is
        /// DBNull.
        /// </summary>
        public DataTable GetRelatedLinks(int IssueSumListId)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueSumListId = d.CreateSqlParameter("IssueSumListId", IssueSumListId);

            string strSql = $@"
select 
a.*, b.file_path
from RelatedLinks a
left join {db1}.dbo.IssuePhoto b on a.CoverId = b.id
where IssueSumListId = @IssueSumListId
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueSumListId);

            d.Dispose();

            return dt;
        }

        public DataTable GetRelatedLawsLinks(int IssueSumListId)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueSumListId = d.CreateSqlParameter("IssueSumListId", IssueSumListId);

            string strSql = $@"
select 
a.*
from RelatedLawsLinks a
where IssueSumListId = @IssueSumListId
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueSumListId);

            d.Dispose();

            return dt;
        }

        /// <summary>
        /// Info sections of the topic in ascending sort order; GetIssueInfoSub returns their child
        /// rows.
        /// </summary>
        public DataTable GetIssueInfoMain(int IssueSumListId)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueSumListId = d.CreateSqlParameter("IssueSumListId", IssueSumListId);

            string strSql = $@"
select 
a.*
from IssueInfoMain a
where IssueSumListId = @IssueSumListId
order by sort
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueSumListId);

            d.Dispose();

            return dt;
        }

        /// <summary>
        /// Sub rows carry no topic id, so they are reached through their parent IssueInfoMain row.
        /// The result is unordered across parents.
        /// </summary>
        public DataTable GetIssueInfoSub(int IssueSumListId)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueSumListId = d.CreateSqlParameter("IssueSumListId", IssueSumListId);

            string strSql = $@"
select 
a.*
from IssueInfoSub a
join IssueInfoMain b on a.InfoMainId = b.Id
where b.IssueSumListId = @IssueSumListId
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueSumListId);

            d.Dispose();

            return dt;
        }
        
        /// <summary>
        /// Timeline rows of the topic, in no set order.
        /// </summary>
        public DataTable GetTimeLineList(int IssueSumListId)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueSumListId = d.CreateSqlParameter("IssueSumListId", IssueSumListId);

            string strSql = $@"
select 
a.*
from TimeLineList a
where IssueSumListId = @IssueSumListId
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueSumListId);

            d.Dispose();

            return dt;
        }

        public DataTable GetExplore(int IssueSumListId)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _IssueSumListId = d.CreateSqlParameter("IssueSumListId", IssueSumListId);

            // The where clause on b.Show keeps only explore entries that this topic marks 'Y'.
            // Entries without an IssueExplore row for the topic are dropped, so the Show column
            // always reads 'Y'.
            string strSql = $@"
select 
a.Id, a.ExploreTitle, a.ExploreTitle_EN, a.ExploreSource, a.Source, isnull(b.Show, 'N') Show, a.API
from {db1}.dbo.ExploreList a
left join IssueExplore b on a.Id = b.ExploreId
    and b.IssueSumListId = @IssueSumListId
where b.Show = 'Y'
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _IssueSumListId);

            d.Dispose();

            return dt;
        }

        /// <summary>
        /// Returns the API value of one ExploreList row, or an empty string when the id is unknown
        /// or the column is NULL.
        /// </summary>
        public string GetExploreAPI(int Id)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _Id = d.CreateSqlParameter("Id", Id);

            string strSql = $@"
select API from ExploreList where Id = @Id
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _Id);

            d.Dispose();

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["API"]?.ToString()??"";
            }

            return "";
        }

        /// <summary>
        /// Whole ExploreList row for the id, or null when no row has it.
        /// </summary>
        public DataRow GetExploreData(int Id)
        {
            Elsavex.DataAccess.MsSqlDataAccess d = new Elsavex.DataAccess.MsSqlDataAccess();

            object _Id = d.CreateSqlParameter("Id", Id);

            string strSql = $@"
select * from ExploreList where Id = @Id
";

            DataTable dt = d.GetDataTableFromQuery(strSql, _Id);

            d.Dispose();

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }

            return null;
        }
    }
}
