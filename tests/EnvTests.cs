/*
 * Tests the Issue business object's topic, classification, manager, section and dashboard queries,
 * Web's lists and visit counters, and the home page, all against seeded rows. Most checks go
 * through Col, so each test sees only its own seed ids among other rows. The preview test rewrites
 * src/Web.config on disk, waits for the site to pick the change up, then writes the original back.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Xunit;
using RalviNix.Models.BO;
using L = RalviNix.Models.BO.Issue.enumLang;

namespace RalviNix.Tests
{
    public class EnvTests
    {
        readonly Issue o = new Issue();
        /// <summary>
        /// Turns one column into strings; with from 600 only rows whose value is an int from 601 to
        /// 609 are kept, and a from of 0 keeps every row.
        /// </summary>
        static string[] Col(DataTable t, string col, int from = 0) =>
            t.Rows.Cast<DataRow>().Where(r => from == 0 || r[col] is int i && i > from && i < from + 10).Select(r => r[col].ToString()).ToArray();

        [Fact]
        public void HomePageShowsChineseTopicsNewestFirstWithTheirLists()
        {
            string body = Site.Get("/").Body();
            Assert.True(body.IndexOf("水質專題") < body.IndexOf("空氣專題"));
            foreach (string s in new[] { "/up/air.jpg", "空氣類", "空保處", "水保處", "空品看板" })
                Assert.Contains(s, body);
            Assert.DoesNotContain("Air topic", body);
        }

        [Fact]
        public void PreviewSendsVisitorsWithoutLoginAccountToLogin()
        {
            // The path leads from the test output folder to the site's own Web.config, so this
            // test changes the running site's settings.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../src/Web.config"), config = File.ReadAllText(path);
            HttpStatusCode Await(string text, HttpStatusCode code)
            {
                // Writing a separate file and swapping it in with File.Replace changes the config
                // in one step instead of writing it in place.
                File.WriteAllText(path + ".new", text);
                File.Replace(path + ".new", path, null);
                Thread.Sleep(2000);
                var r = Site.Get("/");
                // After the 2-second wait, polls up to 60 more times at 500 ms, about 30 seconds,
                // and returns the last status, so a site that never reaches the code fails the
                // assert.
                for (int i = 0; i < 60 && r.StatusCode != code; i++, Thread.Sleep(500))
                    r = Site.Get("/");
                return r.StatusCode;
            }
            try
            {
                Assert.Equal(HttpStatusCode.Found, Await(config.Replace("\"preview\" value=\"N\"", "\"preview\" value=\"Y\""), HttpStatusCode.Found));
                Assert.Equal(ConfigurationManager.AppSettings["login_url"], Site.Get("/").Headers.Location.OriginalString);
                // An empty login_account still gets the redirect; only a non-empty one, as in the
                // next line, sees the page.
                Assert.Equal(HttpStatusCode.Found, Site.Get("/", "login_account=").StatusCode);
                Assert.Contains("空氣專題", Site.Get("/", "login_account=amy").Body());
            }
            finally
            {
                // Puts the original config, with preview N, back and waits for a 200, so later
                // tests see the site as before.
                Await(config, HttpStatusCode.OK);
            }
        }

        [Fact]
        public void TopicByGuid()
        {
            DataRow cht = o.GetIssueSumList(L.cht, "g-air");
            Assert.Equal("空氣專題 /up/air.jpg", $"{cht["Title"]} {cht["file_path"]}");
            Assert.Equal("Air topic", o.GetIssueSumList("g-air")["Title"]);
            Assert.Null(o.GetIssueSumList(L.en, "g-water"));
            Assert.Null(o.GetIssueSumList("g-none"));
        }

        [Fact]
        public void ClassificationAndManagers()
        {
            Assert.Equal(602, o.GetIssueClassify(401)["ClassifyListId"]);
            Assert.Null(o.GetIssueClassify(499));
            DataTable en = o.GetIssueClassify(L.en);
            string[] ids = Col(en, "ClassifyListId", 600);
            // The first three ids are asserted in table order, the remaining two only as a set.
            Assert.Equal(new[] { "601", "602", "601" }, ids.Take(3));
            Assert.Equal(new[] { "603", "604" }, ids.Skip(3).OrderBy(i => i));
            Assert.Equal(new[] { "403" }, Col(en, "LangIssueSumListId", 400));
            Assert.Equal(new[] { "701", "702", "702" }, Col(o.GetIssueManage(), "ManagementUnitId", 700));
            Assert.Equal(new[] { "空保處", "水保處" }, Col(o.GetIssueManage(401), "UnitName"));
            DataTable users = o.GetIssueManageUser(401);
            // Names are sorted ordinally because their order is not part of the check, while the
            // unit ids below are asserted as returned.
            Assert.Equal(new[] { "李華", "王明", "陳文" }, Col(users, "UserName").OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(new[] { "701", "701", "702" }, Col(users, "ManagementUnitId"));
        }

        [Fact]
        public void TopicSections()
        {
            Assert.Equal(new[] { "/aq.csv" }, Col(o.GetDataDownloadLinks(401), "Url"));
            Assert.Equal(new[] { "/up/air.jpg" }, Col(o.GetRelatedLinks(401), "file_path"));
            Assert.Equal(new[] { "/law" }, Col(o.GetRelatedLawsLinks(401), "Url"));
            Assert.Equal(new[] { "第一節", "第二節" }, Col(o.GetIssueInfoMain(401), "Title"));
            Assert.Equal(new[] { "一之一", "二之一" }, Col(o.GetIssueInfoSub(401), "Title").OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(new[] { "公告" }, Col(o.GetTimeLineList(401), "Title"));
            Assert.Equal(new[] { "1101 Y /api/s" }, o.GetExplore(401).Rows.Cast<DataRow>().Select(r => $"{r["Id"]} {r["Show"]} {r["API"]}"));
            Assert.Equal("/api/s", o.GetExploreAPI(1101));
            // Concatenation gives an empty string when each call returns null or empty, so either
            // is accepted for an entry without an API and for an unknown id.
            Assert.Equal("", o.GetExploreAPI(1102) + o.GetExploreAPI(1199));
            Assert.Equal("Stations", o.GetExploreData(1101)["ExploreTitle_EN"]);
            Assert.Null(o.GetExploreData(1199));
            string board(L l) => string.Join(" ", o.GetDashBoardList(l).Rows.Cast<DataRow>().Where(r => (int)r[0] == 901).Select(r => $"{r["DashBoardTitle"]} {r["Source"]}"));
            Assert.Equal("空品看板 環境部 AQ board MOENV", board(L.cht) + " " + board(L.en));
        }

        [Fact]
        public void ClassifyListsHoldTheirType()
        {
            var w = new Web();
            Assert.Equal(new[] { "601", "602" }, Col(w.ClassifyList(), "Id", 600));
            Assert.Equal(new[] { "603" }, Col(w.DashBoardWindowClassifyList(), "Id", 600));
            Assert.Equal(new[] { "604" }, Col(w.DashBoardClassifyList(), "Id", 600));
        }

        [Fact]
        public void VisitCounters()
        {
            var d = new Elsavex.DataAccess.MsSqlDataAccess();
            string[] Today() => Col(d.GetDataTableFromQuery("select vistis_count from web_visits where vistis_date = @d", d.CreateSqlParameter("d", DateTime.Today)), "vistis_count");
            int before = Today().Select(int.Parse).Sum();
            Web.AddVisits();
            Web.AddVisits();
            // Two calls must leave exactly one row for today, holding the earlier sum plus 2; for
            // example 5 becomes 7.
            Assert.Equal(new[] { (before + 2).ToString() }, Today());

            var w = new Web();
            var was = w.GetVisits();
            Assert.True(was.TotalCount > was.ThisYearCount);
            // A date in this year that is not today: January 1, or January 2 when today is January
            // 1.
            DateTime t = DateTime.Today, other = t.DayOfYear == 1 ? t.AddDays(1) : new DateTime(t.Year, 1, 1);
            d.ExecuteNonQuery("insert into Sys_Visit (ClientIP, UpdateTime) values ('other day', @d)", d.CreateSqlParameter("d", other));
            string ip = Guid.NewGuid().ToString();
            Web.AddUniqueVisit(ip);
            Web.AddUniqueVisit(ip);
            Web.AddUniqueVisit(ip + "2");
            // Expected gains are 3 in total and this year (the raw row plus two distinct IPs) but
            // 2 today, since the raw row is not today and a repeated IP is counted once.
            Assert.Equal((was.TotalCount + 3, was.ThisYearCount + 3, was.TodayCount + 2), w.GetVisits());
        }
    }
}
