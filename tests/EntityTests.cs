/*
 * Checks the data model and the JSON endpoints against rows seeded in the test database. Some
 * tests request API paths with Site.Get and look for fragments of the serialized body; the others
 * open a context with EnvEntities.Create and read each set, its site navigation by lazy loading or
 * by Include, and a view model built from one row. Each expected value has to match that seed
 * data.
 */
using System;
using System.Configuration;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using RalviNix.Models;
using RalviNix.ViewModels;
using Xunit;

namespace RalviNix.Tests
{
    public class EntityTests
    {
        [Fact]
        public void GetPicAnswersTheSitePhotoOrNothing()
        {
            // Built with the test's current culture, so it matches only if the site formats the
            // photo time with the same long time pattern.
            string time = new DateTime(2024, 5, 1, 8, 30, 15).ToLongTimeString();
            Assert.Equal("[{\"site\":\"測站甲\",\"file\":\"pic/ef1.jpg\",\"time\":\"" + time + "\"}]", Site.Get("/api/AQX_P_01/GetPic?siteName=測站甲").Body());
            // An unknown site name still answers, with an empty JSON array.
            Assert.Equal("[]", Site.Get("/api/AQX_P_01/GetPic?siteName=nowhere").Body());
        }

        [Fact]
        public void WeatherDatasAnswerEachRow()
        {
            string body = Site.Get("/api/O_A0003_001/GetDatas").Body();
            Assert.Contains("\"O_A003_001_SiteId\":\"EF466\",\"Weather\":\"晴\",\"AirTemperature\":\"23.5\",\"UVIndex\":\"6\",\"DateTime\":\"2024-05-02T14:00:00\"}", body);
            // The second row checks that missing values serialize as JSON null rather than being
            // left out.
            Assert.Contains("\"Weather\":\"EF雨\",\"AirTemperature\":\"18\",\"UVIndex\":null,\"DateTime\":null}", body);
        }

        [Fact]
        public void EducationDatasAnswerEachRow()
        {
            Assert.Contains("\"Org_Name\":\"環教園區\",\"Address\":\"台北市\",\"Applicant\":\"王一\",\"Applicant_Addr\":\"新北市\",\"UuiForm_No\":\"U-1\",\"License_No\":\"EF-L1\",\"Longitude\":121.5,\"Latitude\":25.04,\"Cert_Date\":\"2020-01-02T00:00:00\",\"Valid_Date\":\"2025-01-01T00:00:00\"}",
                Site.Get("/api/EEDU_S_01/GetDatas").Body());
        }

        [Fact]
        public void EachSetLoadsItsRowsAndLazyLoadsTheSites()
        {
            using (var db = EnvEntities.Create())
            {
                // ToList loads the whole set first, so Single and its filter run in memory, not as
                // SQL.
                Assert.Equal(new DateTime(2024, 5, 1, 8, 30, 15), db.AQX_P_01_Pic.ToList().Single(p => p.AQX_P_01_Loc_Id == "EF1").UpdateTime);
                Assert.Equal(25.04, db.EEDU_S_01.ToList().Single(e => e.License_No == "EF-L1").Latitude);
                // With lazy loading on, reading the navigation property issues a further query for
                // the site row.
                Assert.Equal("大甲溪", db.WQX_P_01.ToList().Single(w => w.WQX_P_01_SiteId == 9101).WQX_P_01_SiteInfo.River);
                Assert.Equal("濁水溪", db.WQX_P_02.ToList().Single(w => w.WQX_P_02_SiteId == 9201).WQX_P_02_SiteInfo.UgwDistName);
                var cwa = db.CWA_O_A0003_001.ToList();
                Assert.Equal("Keelung", cwa.Single(c => c.O_A003_001_SiteId == "EF466").CWA_O_A0003_001_SiteInfo.CountyEngName);
                // A weather row whose site id matches no site info gets a null navigation instead
                // of an error.
                Assert.Null(cwa.Single(c => c.Weather == "EF雨").CWA_O_A0003_001_SiteInfo);
                Assert.Equal(22.6m, db.AQX_P_432.ToList().Single(a => a.AQX_P_432_SiteInfoId == new Guid("e1f00000-0000-0000-0000-000000000001")).AQX_P_432_SiteInfo.Latitude);
                // The four site-info sets are checked together: only the sum of their counts, 4,
                // is asserted.
                Assert.Equal(4, db.WQX_P_01_SiteInfo.ToList().Count(s => s.SiteName == "河站") + db.WQX_P_02_SiteInfo.ToList().Count(s => s.County == "雲林縣")
                    + db.CWA_O_A0003_001_SiteInfo.ToList().Count(s => s.TWD67_StationLatitude == 25.1) + db.AQX_P_432_SiteInfo.ToList().Count(s => s.RegionCode == 7));
            }
        }

        [Fact]
        public void IncludeReachesSitesBothWays()
        {
            using (var db = EnvEntities.Create())
            {
                // With lazy loading off, a navigation is filled only by Include, so these lines
                // fail if Include does not load the related rows, in either direction.
                db.Configuration.LazyLoadingEnabled = false;
                Assert.Equal("River Site", db.WQX_P_01.Include(w => w.WQX_P_01_SiteInfo).Single(w => w.WQX_P_01_SiteId == 9101).WQX_P_01_SiteInfo.SiteEngName);
                Assert.Equal("DO", db.WQX_P_01_SiteInfo.Include(s => s.WQX_P_01).Single(s => s.WQX_P_01_SiteId == 9101).WQX_P_01.Single().ItemEngAbbreviation);
                Assert.Equal("仁愛區", db.CWA_O_A0003_001.Include(c => c.CWA_O_A0003_001_SiteInfo).Single(c => c.O_A003_001_SiteId == "EF466").CWA_O_A0003_001_SiteInfo.TownName);
                Assert.Equal("晴", db.CWA_O_A0003_001_SiteInfo.Include(s => s.CWA_O_A0003_001).Single(s => s.O_A003_001_SiteId == "EF466").CWA_O_A0003_001.Single().Weather);
            }
        }

        [Fact]
        public void CreateConnectsWithTheDbCredential()
        {
            // Mono rebuilds AppSettings from this on each read.
            var system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // Both members are non-public, so this line needs a ConfigurationManager with a
            // configSystem field whose object has a Configuration property.
            var setting = ((Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system)).AppSettings.Settings["DbCredential"];
            // With this value set, the connection below must log in as user ef, so Create has to
            // take its credentials from this setting.
            setting.Value = "ZWY6cDpx";
            try
            {
                using (var db = EnvEntities.Create())
                {
                    Assert.Equal("河站", db.WQX_P_01_SiteInfo.Find(9101).SiteName);
                    Assert.Equal("ef", new SqlConnectionStringBuilder(db.Database.Connection.ConnectionString).UserID);
                }
            }
            finally
            {
                // Runs even when an assertion fails, so later tests in the process read an empty
                // DbCredential again.
                setting.Value = "";
            }
        }

        [Fact]
        public void WQX_P_01ViewModelShowsTheRow()
        {
            using (var db = EnvEntities.Create())
            {
                var v = new WQX_P_01ViewModel(db.WQX_P_01.Single(w => w.WQX_P_01_SiteId == 9101));
                // The date gets a fixed pattern, so the expected string does not depend on
                // culture.
                Assert.Equal("溶氧量 Dissolved Oxygen DO 7.2 mg/L EF 2024-04-03", string.Join(" ", v.ItemName, v.ItemEngName, v.ItemEngAbbreviation, v.ItemValue, v.ItemUnit, v.Note, v.SampleDate.ToString("yyyy-MM-dd")));
            }
        }
    }
}
