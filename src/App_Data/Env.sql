CREATE TABLE dbo.AQX_P_01_Pic (AQX_P_01_Pic_Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, AQX_P_01_Loc_Id nvarchar(50), PhotoFilePath nvarchar(200), LocationName nvarchar(50), UpdateTime datetime NOT NULL)
GO
CREATE TABLE dbo.EEDU_S_01 (Rowno int IDENTITY(1,1) NOT NULL PRIMARY KEY, Org_Name nvarchar(200), Address nvarchar(200), Applicant nvarchar(100), Applicant_Addr nvarchar(200), UuiForm_No nvarchar(50), License_No nvarchar(50), Longitude float NOT NULL, Latitude float NOT NULL, Cert_Date datetime NOT NULL, Valid_Date datetime NOT NULL)
GO
CREATE TABLE dbo.WQX_P_01 (WQX_P_01_Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, WQX_P_01_SiteId int NOT NULL, ItemName nvarchar(100), ItemEngName nvarchar(100), ItemEngAbbreviation nvarchar(50), ItemValue nvarchar(50), ItemUnit nvarchar(50), Note nvarchar(200), SampleDate datetime NOT NULL)
GO
CREATE TABLE dbo.WQX_P_01_SiteInfo (WQX_P_01_SiteId int NOT NULL PRIMARY KEY, SiteName nvarchar(50), SiteEngName nvarchar(100), County nvarchar(50), Township nvarchar(50), Basin nvarchar(50), River nvarchar(50), TWD97Lon float NOT NULL, TWD97Lat float NOT NULL, TWD97TM2X float NOT NULL, TWD97TM2Y float NOT NULL)
GO
CREATE TABLE dbo.WQX_P_02 (WQX_P_02_Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, WQX_P_02_SiteId int NOT NULL, ItemName nvarchar(100), ItemEngName nvarchar(100), ItemEngAbbreviation nvarchar(50), ItemValue nvarchar(50), ItemUnit nvarchar(50), Note nvarchar(200), SampleDate datetime NOT NULL)
GO
CREATE TABLE dbo.WQX_P_02_SiteInfo (WQX_P_02_SiteId int NOT NULL PRIMARY KEY, SiteName nvarchar(50), SiteEngName nvarchar(100), UgwDistName nvarchar(50), County nvarchar(50), Township nvarchar(50), TWD97Lon float NOT NULL, TWD97Lat float NOT NULL, TWD97TM2X float NOT NULL, TWD97TM2Y float NOT NULL)
GO
CREATE TABLE dbo.CWA_O_A0003_001 (O_A0003_001_Id int IDENTITY(1,1) NOT NULL PRIMARY KEY, O_A003_001_SiteId nvarchar(50), Weather nvarchar(50), AirTemperature nvarchar(50), UVIndex nvarchar(50), [DateTime] datetime)
GO
CREATE TABLE dbo.CWA_O_A0003_001_SiteInfo (O_A003_001_SiteId nvarchar(50) NOT NULL PRIMARY KEY, StationName nvarchar(50), StationEngName nvarchar(100), CountyName nvarchar(50), CountyEngName nvarchar(100), TownName nvarchar(50), TownEngName nvarchar(100), TWD67_StationLongitude float, TWD67_StationLatitude float)
GO
CREATE TABLE dbo.AQX_P_432 (AQX_P_432_Id uniqueidentifier NOT NULL PRIMARY KEY, AQX_P_432_SiteInfoId uniqueidentifier NOT NULL, AQI nvarchar(50), Pollutant nvarchar(50), Status nvarchar(50), PM25 nvarchar(50), PM25_AVG nvarchar(50), PM10 nvarchar(50), PM10_AVG nvarchar(50), SO2 nvarchar(50), SO2_AVG nvarchar(50), O3 nvarchar(50), O3_8hr nvarchar(50), CO nvarchar(50), CO_8hr nvarchar(50), NO2 nvarchar(50), DataCreationDate datetime NOT NULL)
GO
CREATE TABLE dbo.AQX_P_432_SiteInfo (AQX_P_432_SiteInfoId uniqueidentifier NOT NULL PRIMARY KEY, SiteId int NOT NULL, SiteName nvarchar(50), SiteEngName nvarchar(100), County nvarchar(50), CountyEng nvarchar(100), Longitude decimal(18,6) NOT NULL, Latitude decimal(18,6) NOT NULL, RegionCode int NOT NULL)
GO
CREATE TABLE dbo.IssueSumList (Id int, IssueGuid nvarchar(50), lang nvarchar(10), Title nvarchar(200), CoverId int, ModifiedDate datetime)
GO
CREATE TABLE dbo.IssuePhoto (Id int, file_path nvarchar(200))
GO
CREATE TABLE dbo.ClassifyList (Id int, ClassifyName nvarchar(100), ClassifyName_EN nvarchar(100), ClassifyType int)
GO
CREATE TABLE dbo.IssueClassify (IssueSumListId int, ClassifyListId int, ModifiedDate datetime)
GO
CREATE TABLE dbo.ManagementUnit (Id int, UnitName nvarchar(100), UnitName_EN nvarchar(100))
GO
CREATE TABLE dbo.Users (UserId int, UserName nvarchar(200), ManagementUnitId int)
GO
CREATE TABLE dbo.IssueManage (IssueSumListId int, UserId int)
GO
CREATE TABLE dbo.DashBoard (DashBoardId int, ClassifyListId int, CoverPhoto nvarchar(200), Url nvarchar(500), DashBoardTitle nvarchar(200), DashBoardTitle_EN nvarchar(200), Source nvarchar(200), Source_EN nvarchar(200))
GO
CREATE TABLE dbo.DataDownloadLinks (IssueSumListId int, Title nvarchar(200), Url nvarchar(500))
GO
CREATE TABLE dbo.RelatedLinks (IssueSumListId int, CoverId int, Title nvarchar(200), Url nvarchar(500))
GO
CREATE TABLE dbo.RelatedLawsLinks (IssueSumListId int, Title nvarchar(200), Url nvarchar(500))
GO
CREATE TABLE dbo.IssueInfoMain (Id int, IssueSumListId int, sort int, Title nvarchar(200))
GO
CREATE TABLE dbo.IssueInfoSub (InfoMainId int, Title nvarchar(200))
GO
CREATE TABLE dbo.TimeLineList (IssueSumListId int, EventDate datetime, Title nvarchar(200))
GO
CREATE TABLE dbo.ExploreList (Id int, ExploreTitle nvarchar(200), ExploreTitle_EN nvarchar(200), ExploreSource nvarchar(200), Source nvarchar(200), API nvarchar(500))
GO
CREATE TABLE dbo.IssueExplore (IssueSumListId int, ExploreId int, Show nvarchar(1))
GO
CREATE TABLE dbo.web_visits (vistis_date datetime, vistis_count int)
GO
CREATE TABLE dbo.Sys_Visit (Guid uniqueidentifier, ClientIP nvarchar(50), UpdateTime datetime, Pcount int)
GO
CREATE FUNCTION dbo.fn_decrypt(@value nvarchar(max)) RETURNS nvarchar(max) AS BEGIN RETURN @value END
GO
