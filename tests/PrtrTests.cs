/*
 * Tests PRTR_DBAccess against a fixed data set. They cover per-type counts and facility lists for
 * a county and township, searches by distance, flag and code list, lookup by registration number,
 * air reports both raw and pivoted per period, other report types with their latest rows, and
 * penalty totals. Each assertion joins table values into one string with Col, Row or Mine, so a
 * single comparison checks the values, their row order and any empty cells together.
 */
using System;
using System.Data;
using System.Linq;
using RalviNix.Models.DataAccess;
using Xunit;

namespace RalviNix.Tests
{
    public class PrtrTests
    {
        /// <summary>
        /// xUnit builds a new class instance for each Fact, so every test gets its own
        /// PRTR_DBAccess.
        /// </summary>
        readonly PRTR_DBAccess db = new PRTR_DBAccess();

        /// <summary>
        /// Joins one column over all rows in table order with commas; DBNull prints as an empty
        /// string, so a missing value shows up as an empty field between commas.
        /// </summary>
        static string Col(DataTable t, string c) => string.Join(",", t.Rows.Cast<DataRow>().Select(r => r[c]));
        /// <summary>
        /// Joins the named columns of row i with "|", so an empty cell leaves two bars side by
        /// side, as in "1|1.5000|2.0000||".
        /// </summary>
        static string Row(DataTable t, int i, params string[] cs) => string.Join("|", cs.Select(c => t.Rows[i][c]));
        /// <summary>
        /// Keeps only registration numbers starting with "PT0" and sorts them, so the result
        /// ignores other rows and the order the query returns.
        /// </summary>
        static string Mine(DataTable t) => string.Join(",", t.Rows.Cast<DataRow>().Select(r => (string)r["RegistrationNo"]).Where(n => n.StartsWith("PT0")).OrderBy(n => n));

        [Fact]
        public void CountsAndListsFollowThePolType()
        {
            DataRow n = db.getCount("測試縣", "測試鄉").Rows[0];
            // The expected counts line up with the split column names, so AIR is 1, WASTE 2 and
            // PENALTY 1.
            Assert.Equal("1,1,2,2,2,2,1", string.Join(",", "AIR,WATER,WASTE,TOXIC,METAL,GREENHOUSE,PENALTY".Split(',').Select(c => n[c])));
            // The names are sorted ordinally before comparing, so query order does not matter; the
            // type "?" matches no filter and lists all three facilities.
            foreach (var (type, names) in new[] { ("AIR", "甲廠"), ("WATER", "乙廠"), ("WASTE", "乙廠,甲廠"), ("TOXIC", "丙廠,乙廠"), ("METAL", "丙廠,甲廠"), ("GREENHOUSE", "丙廠,甲廠"), ("PENALTY", "乙廠"), ("?", "丙廠,乙廠,甲廠") })
                Assert.Equal(names, string.Join(",", Col(db.getFacilityInfo("測試縣", "測試鄉", type), "FACILITYNAME").Split(',').OrderBy(s => s, StringComparer.Ordinal)));
            DataTable all = db.getFacilityInfo("測試縣", "測試鄉", "?");
            // The first three rows are read without assuming their order, and Contains then checks
            // only membership.
            var rows = Enumerable.Range(0, 3).Select(i => Row(all, i, "FACILITYNAME", "INDUSTRYAREANAME", "INDUSTRYNAME")).ToList();
            Assert.Contains("甲廠|無特定工業區|化學業(塑膠)", rows);
            Assert.Contains("乙廠|測試工業區|暫無分類", rows);
        }

        [Fact]
        public void FacilitiesByDistanceGreenhouseAndCounty()
        {
            // Longitude 121.5, latitude 25.0 and radius 5000 keep PT0001, PT0002 and PT0004, which
            // leaves PT0003 and PT0005 outside.
            DataTable near = db.getFacilityInfo(121.5, 25.0, 5000);
            Assert.Equal("PT0001,PT0002,PT0004", Mine(near));
            DataRow b = near.Select("RegistrationNo = 'PT0002'")[0];
            // A band of 50 on either side of 2000 absorbs small differences in how the distance is
            // computed.
            Assert.InRange((double)b["Distance"], 1950, 2050);
            // POLTYPE is a list of type names, each ending in ";", and UPDATETIME is formatted as
            // yyyy/MM/dd HH:mm.
            Assert.Equal("水污染;廢棄物;毒性化學物質;|1|1|2023/05/06 07:08", string.Join("|", b["POLTYPE"], b["ISCONTROL"], b["ISMulti"], b["UPDATETIME"]));
            // PT0002 has no fine, so the string ends in a bare "|".
            Assert.Equal("180999|", near.Select("RegistrationNo = 'PT0001'")[0]["PENALTYMONEY"] + "|" + b["PENALTYMONEY"]);
            // Zero coordinates and radius with the flag set still return PT0001, PT0003 and
            // PT0005, so the flag alone picks the rows.
            Assert.Equal("PT0001,PT0003,PT0005", Mine(db.getFacilityInfo(0, 0, 0, true)));
            // In the list "T2,TX" only the first code matches a facility.
            Assert.Equal("PT0005", Mine(db.getFacilityInfo(0, 0, 0, false, "T2,TX")));
            DataTable one = db.getFacilityInfoByRegistrationNo("PT0002");
            Assert.Equal("乙廠|0|1|水污染;廢棄物;毒性化學物質;", Row(one, 0, "FacilityName", "IsAir", "IsWater", "POLTYPE"));
            Assert.Equal(1, one.Rows.Count);
            Assert.Equal(0, db.getFacilityInfoByRegistrationNo("PTNONE").Rows.Count);
        }

        [Fact]
        public void AirReportsArePivotedPerPeriod()
        {
            string[] items = { "QUARTER", "EMIITEM1", "EMIITEM2", "EMIITEM3", "EMIITEM4" };
            DataTable all = db.getReport("PT0001", "AIR", false, true);
            // Periods come newest first, and each period is one pivoted row.
            Assert.Equal("2023/04/01,2023/01/01,2014/01/01", Col(all, "STARTDATE"));
            // Quarter 2 has no value for EMIITEM2, so that cell is empty.
            Assert.Equal("2|3.0000||4.0000|5.5000", Row(all, 0, items));
            Assert.Equal("1|1.5000|2.0000||", Row(all, 2, items));
            // The third argument keeps only the newest period.
            Assert.Equal("2023/04/01", Col(db.getReport("PT0001", "AIR", true, true), "STARTDATE"));
            DataTable raw = db.getReport("PT0001", "AIR");
            // Unpivoted, the report has one row per item, which gives seven rows, still newest
            // first.
            Assert.Equal("2023/04/01,2023/04/01,2023/04/01,2023/04/01,2023/01/01,2014/01/01,2014/01/01", Col(raw, "STARTDATE"));
            Assert.Equal("粒狀污染物|7.0000", Row(raw, 4, "EMIITEM", "EMIVALUE"));
            DataTable two = db.getReport("PT0001,PT0002", "AIR", false, true);
            // Rows from both facilities are merged by date, so PT0002 falls between the rows of
            // PT0001.
            Assert.Equal("PT0001,PT0001,PT0002,PT0001", Col(two, "REGISTRATIONNO"));
            Assert.Equal("1|||9.0000|", Row(two, 2, items));
        }

        [Fact]
        public void OtherReportsAndTheirLatestRows()
        {
            DataTable wat = db.getReport("PT0001", "WAT");
            // WAT rows are ordered by date, newest first, then by item name.
            Assert.Equal("2023/01/01 COD,2023/01/01 SS,2022/07/01 COD", string.Join(",", wat.Rows.Cast<DataRow>().Select(r => r["EMISTARTDATE"] + " " + r["EMIITEMNAME"])));
            Assert.Equal("2023,2023,2022", Col(db.getReport("PT0001", "WAS"), "EMIYEAR"));
            // With the latest flag, only the rows of the newest year and month remain, here both
            // for 2023, month 1.
            DataTable was = db.getReport("PT0001", "WAS", true);
            Assert.Equal(2, was.Rows.Count);
            Assert.Equal("2023|1|污泥|清除甲", Row(was, 0, "EMIYEAR", "EMIMONTH", "EMIITEMNAME", "CLEANNAME"));
            Assert.Equal("2023|1|廢油|清除乙", Row(was, 1, "EMIYEAR", "EMIMONTH", "EMIITEMNAME", "CLEANNAME"));
            Assert.Equal("2|2023/04/01|苯|0.3000", Row(db.getReport("PT0001", "TOX"), 0, "QUARTER", "STARTDATE", "TOXICNAME", "RELEASEQTY"));
            Assert.Equal("2023/03/04|鉛", Row(db.getReport("PT0001", "METAL"), 0, "EXAMODIFYDATE", "EXAMITEMNAME"));
            Assert.Equal("是,否", Col(db.getReport("PT0001", "GREENHOUSE"), "ISCHECK"));
            Assert.Equal("2022", Col(db.getReport("PT0001", "GREENHOUSE", true), "YEAR"));
            DataTable none = db.getReport("PT0001", "NOSUCH");
            // An unknown report type returns a table with no rows and no columns.
            Assert.Equal(0, none.Rows.Count + none.Columns.Count);
        }

        [Fact]
        public void PenaltiesMatchBothWaysAndRecentAirFinesAreSummed()
        {
            Assert.Equal("D2,D1,D3,D4,D5", Col(db.getReport("PT0001", "PENALTY"), "DOCUMENTNO"));
            // The expected penalty years are relative to the current year; for year y-1, two fines
            // add up to 300000.
            int y = DateTime.Now.Year;
            DataTable money = db.getPenaltyMoney("PT0001");
            Assert.Equal($"{y - 3}|30000|1,{y - 1}|300000|2", string.Join(",", Enumerable.Range(0, money.Rows.Count).Select(i => Row(money, i, "PENALTYYEAR", "PENALTYMONEY", "CNT"))));
            Assert.Equal("2023/07/08", db.getLatestReportUpdatetime("AIR"));
            // An unknown type gives an empty string, not null.
            Assert.Equal("", db.getLatestReportUpdatetime("NOSUCH"));
        }
    }
}
