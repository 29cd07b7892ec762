/*
 * Reads facility and report data for a pollutant release register from SQL Server and returns it
 * as DataTables, with one string-returning method for a report type's update time. Each public
 * method builds its SQL text, binds its parameters and runs it on a new connection made from the
 * shared connStr. Some methods use SqlDataAdapter and others use Dapper, depending on whether the
 * query needs list parameters. No state is kept between calls, so the methods can be called in any
 * order. Every query failure is caught and written to the console, and the caller gets an empty or
 * partly filled table rather than an exception.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Web.UI;
using Dapper;

namespace RalviNix.Models.DataAccess
{
    /// <summary>
    /// Holds no per-call state; the only fields are the connection string and the comma separator,
    /// and both are set when the instance is created.
    /// </summary>
    public class PRTR_DBAccess
    {
        /// <summary>
        /// Read once per instance under the "PRTR" key; every method opens and disposes its own
        /// SqlConnection from this string.
        /// </summary>
        private readonly string connStr = DbConnectionHelper.GetConnectionString("PRTR");
        /// <summary>
        /// Splits the comma-separated county ID and registration number lists that callers pass in
        /// as single strings.
        /// </summary>
        private char[] charSeparators = new char[] { ',' };

        public PRTR_DBAccess()
        {

        }

        /// <summary>
        /// Returns a single row whose seven columns (AIR, WATER, WASTE, TOXIC, METAL, GREENHOUSE,
        /// PENALTY) hold facility counts for one county and township. The filter for each column
        /// matches the polType case of the same name in getFacilityInfo(county, township, polType).
        /// AIR through TOXIC also leave out rows whose matching release date is set.
        /// </summary>
        public DataTable getCount(string county, string township)
        {
            string sql = "";

            using (SqlConnection conn = new SqlConnection(connStr))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.Text;

                // Each scalar subquery counts V_FACT rows on its own, but METAL first takes the
                // DISTINCT registration numbers that have a metal item row. Without that step, a
                // facility with three metal items would be counted three times.
                sql = @"SELECT 
                            (SELECT COUNT(1) AIR
                            FROM PRTR.PRTR.V_FACT F
                            LEFT JOIN PRTR.PERDB.COM_BS_TOWNSHIP T ON F.TOWNSHIPID = T.TOWNSHIPID
                            LEFT JOIN PRTR.PERDB.COM_BS_CITY C ON C.COUNTYID = T.COUNTYID
                            WHERE ISAIR = 1 AND AIRRELEASEDATE IS NULL AND C.COUNTY = @COUNTY AND T.TOWNSHIP = @TOWNSHIP) AIR
                            ,
                            (SELECT COUNT(1) WATER
                            FROM PRTR.PRTR.V_FACT F
                            LEFT JOIN PRTR.PERDB.COM_BS_TOWNSHIP T ON F.TOWNSHIPID = T.TOWNSHIPID
                            LEFT JOIN PRTR.PERDB.COM_BS_CITY C ON C.COUNTYID = T.COUNTYID
                            WHERE ISWATER = 1 AND WATERRELEASEDATE IS NULL AND C.COUNTY = @COUNTY AND T.TOWNSHIP = @TOWNSHIP) WATER
                            ,
                            (SELECT COUNT(1) WASTE
                            FROM PRTR.PRTR.V_FACT F
                            LEFT JOIN PRTR.PERDB.COM_BS_TOWNSHIP T ON F.TOWNSHIPID = T.TOWNSHIPID
                            LEFT JOIN PRTR.PERDB.COM_BS_CITY C ON C.COUNTYID = T.COUNTYID
                            WHERE ISWASTE = 1 AND WASTERELEASEDATE IS NULL AND C.COUNTY = @COUNTY AND T.TOWNSHIP = @TOWNSHIP) WASTE
                            ,
                            (SELECT COUNT(1) TOXIC
                            FROM PRTR.PRTR.V_FACT F
                            LEFT JOIN PRTR.PERDB.COM_BS_TOWNSHIP T ON F.TOWNSHIPID = T.TOWNSHIPID
                            LEFT JOIN PRTR.PERDB.COM_BS_CITY C ON C.COUNTYID = T.COUNTYID
                            WHERE ISTOXIC = 1 AND TOXICRELEASEDATE IS NULL AND C.COUNTY = @COUNTY AND T.TOWNSHIP = @TOWNSHIP) TOXIC
                            ,
                            (SELECT COUNT(1) METAL
                            FROM (SELECT DISTINCT F.REGISTRATIONNO 
                                FROM PRTR.PRTR.V_FACT F
                                LEFT JOIN PRTR.PERDB.COM_BS_TOWNSHIP T ON F.TOWNSHIPID = T.TOWNSHIPID
                                LEFT JOIN PRTR.PERDB.COM_BS_CITY C ON C.COUNTYID = T.COUNTYID
                                LEFT JOIN PRTR.PRTR.MV_PRTR_MET_ITEM M ON M.REGISTRATIONNO = F.REGISTRATIONNO
                                WHERE M.REGISTRATIONNO IS NOT NULL AND C.COUNTY = @COUNTY AND T.TOWNSHIP = @TOWNSHIP) AS M)  METAL
                            ,
                            (SELECT COUNT(1) GREENHOUSE
                            FROM PRTR.PRTR.V_FACT F
                            LEFT JOIN PRTR.PERDB.COM_BS_TOWNSHIP T ON F.TOWNSHIPID = T.TOWNSHIPID
                            LEFT JOIN PRTR.PERDB.COM_BS_CITY C ON C.COUNTYID = T.COUNTYID
                            WHERE ISGREENHOUSE = 1 AND C.COUNTY = @COUNTY AND T.TOWNSHIP = @TOWNSHIP) GREENHOUSE
                            ,
                            (SELECT COUNT(1) PENALTY
                            FROM PRTR.PRTR.V_FACT F
                            LEFT JOIN PRTR.PERDB.COM_BS_TOWNSHIP T ON F.TOWNSHIPID = T.TOWNSHIPID
                            LEFT JOIN PRTR.PERDB.COM_BS_CITY C ON C.COUNTYID = T.COUNTYID
                            WHERE ISPENALTY = 1 AND C.COUNTY = @COUNTY AND T.TOWNSHIP = @TOWNSHIP) PENALTY";

                // Both names are used by all seven subqueries, so one pair of bindings covers the
                // whole statement.
                cmd.Parameters.AddWithValue("COUNTY", county);
                cmd.Parameters.AddWithValue("TOWNSHIP", township);
                cmd.Connection = conn;
                cmd.CommandText = sql;

                DataTable dt = new DataTable();
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                // If Fill throws, the exception goes only to the console and the empty table is
                // still returned. Callers therefore can't tell a failed query from a township with
                // no facilities.
                try
                {
                    adapter.Fill(dt);
                }
                catch (Exception e)
                {
                    Console.Write(e);
                }
                finally
                {
                    adapter.Dispose();
                }

                return dt;
            }

        }

        /// <summary>
        /// Lists the distinct facilities in one county and township for a pollutant type. A polType
        /// that isn't handled in the switch, including null, adds no type filter, so every facility
        /// in the township is returned.
        /// </summary>
        public DataTable getFacilityInfo(string county, string township, string polType)
        {
            string sql = "";
            string join = "";
            string where = "";

            using (SqlConnection conn = new SqlConnection(connStr))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.Text;

                //加入排除臨時處分設施
                switch (polType)
                {
                    case "AIR":
                        where = @"AND ISAIR = 1 AND AIRRELEASEDATE IS NULL ";
                        break;
                    case "WATER":
                        where = @"AND ISWATER = 1 AND WATERRELEASEDATE IS NULL ";
                        break;
                    case "WASTE":
                        where = @"AND ISWASTE = 1 AND WASTERELEASEDATE IS NULL ";
                        break;
                    case "TOXIC":
                        where = @"AND ISTOXIC = 1 AND TOXICRELEASEDATE IS NULL ";
                        break;
                    case "METAL":
                        join = @" LEFT JOIN PRTR.PRTR.MV_PRTR_MET_ITEM M ON M.REGISTRATIONNO = F.REGISTRATIONNO ";
                        where = @"AND M.REGISTRATIONNO IS NOT NULL ";
                        break;
                    case "GREENHOUSE":
                        where = @"AND ISGREENHOUSE = 1 ";
                        break;
                    case "PENALTY":
                        where = @"AND ISPENALTY = 1 ";
                        break;
                    // Leaves both join and where empty, so the query keeps only the county and
                    // township conditions.
                    default:
                        break;
                }

                // The SQL is put together in order: the base joins, then the optional METAL join,
                // then "WHERE 1 = 1", the type fragment and the location conditions. Every
                // fragment begins with AND, and the constant true condition lets any of them
                // follow directly. DISTINCT applies to the displayed columns, so two V_FACT rows
                // with the same name, address, area, industry and coordinates appear only once.
                sql = @"SELECT DISTINCT FACILITYNAME, FACILITYADDRESS, ISNULL(INDUSTRYAREANAME, '無特定工業區') AS INDUSTRYAREANAME,
                                    CASE WHEN (INDUSTRYNAME IS NULL) THEN ISNULL(INDUSTRYCAT, '暫無分類') ELSE ISNULL(INDUSTRYCAT, '暫無分類') + '(' + INDUSTRYNAME + ')' END AS INDUSTRYNAME, 
                                    TWD97LAT, TWD97LON
                                FROM PRTR.PRTR.V_FACT F
                                LEFT JOIN PRTR.PERDB.COM_BS_TOWNSHIP T ON F.TOWNSHIPID = T.TOWNSHIPID
                                LEFT JOIN PRTR.PERDB.COM_BS_CITY C ON C.COUNTYID = T.COUNTYID " +
                        join + "WHERE 1 = 1 " + where + @"AND C.COUNTY = @COUNTY AND T.TOWNSHIP = @TOWNSHIP";


                cmd.Parameters.AddWithValue("COUNTY", county);
                cmd.Parameters.AddWithValue("TOWNSHIP", township);
                cmd.Connection = conn;
                cmd.CommandText = sql;

                DataTable dt = new DataTable();
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                try
                {
                    adapter.Fill(dt);
                }
                catch (Exception e)
                {
                    Console.Write(e);
                }
                finally
                {
                    adapter.Dispose();
                }

                return dt;
            }

        }

        /// <summary>
        /// Returns facilities with their pollutant flags, their distance from a point and their
        /// total counted penalty money. Any or all of the distance, greenhouse and county filters
        /// can be applied. Calling it with dX of 0 or less and the default arguments returns every
        /// row of V_FACT.
        /// </summary>
        public DataTable getFacilityInfo(double dX, double dY, int distance, bool isGreenhouse = false, string countyId = "")
        {
            string sql = "";
            DynamicParameters dyParams = new DynamicParameters();


            using (SqlConnection conn = new SqlConnection(connStr))
            {

                // The inner query turns each type into a 0 or 1 flag that is 1 only when the type
                // flag is set and its release date is null. The outer query builds its labels from
                // those flags. For example, IsAir = 1, IsWater = 1 and the others 0 give POLTYPE
                // as the air label followed by the water label, each ending in ';'. The same row
                // gives ISCONTROL = 1 and ISMulti = 1, because the flag sum of 2 reaches the
                // threshold.
                sql = @"SELECT ""RegistrationNo"", ""FacilityName"", ""FacilityAddress"", ""IndustryAreaName"", ""IndustryName"", ""TWD97Lon"", ""TWD97Lat"", ""IsAir"", ""IsWater"", ""IsWaste"", ""IsToxic""
                                , CASE WHEN ""IsAir"" = 1 THEN '空氣污染;' ELSE '' END + CASE WHEN ""IsWater"" = 1 THEN '水污染;' ELSE '' END + 
                                  CASE WHEN ""IsWaste"" = 1 THEN '廢棄物;' ELSE '' END + CASE WHEN ""IsToxic"" = 1 THEN '毒性化學物質;' ELSE '' END AS POLTYPE
                                , CASE WHEN (""IsAir"" = 1) OR (""IsWater"" = 1) OR (""IsWaste"" = 1) OR (""IsToxic"" = 1) THEN 1 ELSE 0 END AS ISCONTROL
                                , CASE WHEN ""IsAir"" + ""IsWater"" + ""IsWaste"" + ""IsToxic"" >= 2 THEN 1 ELSE 0 END AS ""ISMulti""
                                , UPDATETIME, DATA_TYPE, EMS_XY_QUALITY, ""Distance""
                                , (SELECT SUM(PENALTYMONEY) FROM PRTR.PRTR.POP_OT_PRTR_PENALTY PP WHERE PP.RegistrationNo = info.""RegistrationNo"" AND ((PETITIONRESULTS NOT LIKE('撤銷並另立裁處書%') AND PETITIONRESULTS NOT LIKE('原處分撤銷%') AND PETITIONRESULTS NOT LIKE('實體撤銷%')) OR PETITIONRESULTS IS NULL)
                                    AND ((APPEALRESCIND NOT LIKE('撤銷並另立裁處書%') AND APPEALRESCIND NOT LIKE('資料鍵入錯誤%')) OR APPEALRESCIND IS NULL)) as PENALTYMONEY
                        FROM (
                            SELECT DISTINCT
						        P.REGISTRATIONNO AS ""RegistrationNo"", 
						        FACILITYNAME AS ""FacilityName"",
						        FACILITYADDRESS AS ""FacilityAddress"", 
						        ISNULL(INDUSTRYAREANAME, '無特定工業區') AS ""IndustryAreaName"", 
                                --ISNULL(INDUSTRYCAT, '暫無分類') AS ""IndustryName"", 
                                CASE WHEN (P.INDUSTRYNAME IS NULL) THEN ISNULL(INDUSTRYCAT, '暫無分類') ELSE ISNULL(INDUSTRYCAT, '暫無分類') + '(' + P.INDUSTRYNAME + ')' END AS ""IndustryName"", 
						        ISNULL(TWD97LON, 0) AS ""TWD97Lon"", 
						        ISNULL(TWD97LAT, 0) AS ""TWD97Lat"",
						        CASE WHEN (ISAIR = 1 AND AIRRELEASEDATE IS NULL) THEN 1 ELSE 0 END AS ""IsAir"", 
						        CASE WHEN (ISWATER = 1 AND WATERRELEASEDATE IS NULL) THEN 1 ELSE 0 END AS ""IsWater"", 
						        CASE WHEN (ISWASTE = 1 AND WASTERELEASEDATE IS NULL) THEN 1 ELSE 0 END AS ""IsWaste"", 
						        CASE WHEN (ISTOXIC = 1 AND TOXICRELEASEDATE IS NULL) THEN 1 ELSE 0 END AS ""IsToxic"",
						        FORMAT(UPDATETIME, 'yyyy/MM/dd HH:mm') AS UPDATETIME, 'FacilityInfo' AS DATA_TYPE,
                                EMS_XY_QUALITY,
                                geography::Point(@Y, @X, 4326).STDistance(GEOM_WGS84) ""Distance""
                                   
                            FROM PRTR.PRTR.V_FACT P ";

                // Gives each later optional condition a WHERE to attach to with AND, whichever of
                // them are added.
                sql += " WHERE 1 = 1 ";

                // Only the greenhouse filter is added here. The pollutant flags in the select list
                // don't filter any rows.
                if (isGreenhouse)
                {
                    sql += " AND ISGREENHOUSE = 1 ";
                }

                // For example, "63,64," splits into ["63", "64"], since the empty trailing entry
                // is dropped. Dapper then expands "IN @COUNTYID" into a list of two parameters. A
                // blank or whitespace countyId adds no county filter.
                if (!string.IsNullOrWhiteSpace(countyId))
                {
                    sql += " AND COUNTYID IN @COUNTYID ";
                    dyParams.AddDynamicParams(new { COUNTYID = countyId.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries) });
                }

                // X and Y are always added, since the Distance column uses them; the distance
                // filter is applied only when dX is positive.
                dyParams.Add("X", dX);
                dyParams.Add("Y", dY);
                // geography::Point takes latitude before longitude, so @Y is the latitude and @X
                // the longitude. With SRID 4326, STDistance returns meters. For example, distance
                // = 1000 keeps only facilities within one kilometer of the point.
                if (dX > 0)
                {
                    sql += " AND geography::Point(@Y, @X, 4326).STDistance(GEOM_WGS84) <= @DISTANCE ";
                    dyParams.Add("DISTANCE", distance);
                }

                // Closes the derived table "info". The outer PENALTYMONEY subquery matches on
                // info."RegistrationNo". It sums only penalties whose petition and appeal results
                // don't start with the listed prefixes, and the explicit IS NULL branches keep
                // rows that have no result. NOT LIKE on NULL is unknown, so without those branches
                // such rows would be dropped. A facility with no matching penalty gets NULL.
                sql += " ) info";

                DataTable dt = new DataTable();
                try
                {
                    // The Dapper reader fills the table with the column names of the outer select.
                    // A failed query leaves dt empty, and that empty table is what gets returned.
                    var reader = conn.ExecuteReader(sql, dyParams);
                    dt.Load(reader);
                }
                catch (Exception e)
                {
                    Console.Write(e);
                }
                finally
                {
                    conn.Dispose();
                }

                return dt;
            }

        }

        /// <summary>
        /// Returns the same flag and label columns as the distance overload for a single
        /// registration number, without the distance, data type, quality or penalty columns.
        /// </summary>
        public DataTable getFacilityInfoByRegistrationNo(string registrationNo)
        {
            string sql = "";

            using (SqlConnection conn = new SqlConnection(connStr))
            {
                SqlCommand cmd = new SqlCommand();
                cmd.CommandType = CommandType.Text;

                sql = @"SELECT ""RegistrationNo"", ""FacilityName"", ""FacilityAddress"", ""IndustryAreaName"", ""IndustryName"", ""TWD97Lon"", ""TWD97Lat"", ""IsAir"", ""IsWater"", ""IsWaste"", ""IsToxic""
                                , CASE WHEN ""IsAir"" = 1 THEN '空氣污染;' ELSE '' END + CASE WHEN ""IsWater"" = 1 THEN '水污染;' ELSE '' END + 
                                  CASE WHEN ""IsWaste"" = 1 THEN '廢棄物;' ELSE '' END + CASE WHEN ""IsToxic"" = 1 THEN '毒性化學物質;' ELSE '' END AS POLTYPE
                                , CASE WHEN (""IsAir"" = 1) OR (""IsWater"" = 1) OR (""IsWaste"" = 1) OR (""IsToxic"" = 1) THEN 1 ELSE 0 END AS ISCONTROL
                                , CASE WHEN ""IsAir"" + ""IsWater"" + ""IsWaste"" + ""IsToxic"" >= 2 THEN 1 ELSE 0 END AS ""ISMulti""
                                , UPDATETIME
                                
                        FROM (
                            SELECT DISTINCT
						        P.REGISTRATIONNO AS ""RegistrationNo"", 
						        FACILITYNAME AS ""FacilityName"",
						        FACILITYADDRESS AS ""FacilityAddress"", 
						        ISNULL(INDUSTRYAREANAME, '無特定工業區') AS ""IndustryAreaName"", 
                                CASE WHEN (P.INDUSTRYNAME IS NULL) THEN ISNULL(INDUSTRYCAT, '暫無分類') ELSE ISNULL(INDUSTRYCAT, '暫無分類') + '(' + P.INDUSTRYNAME + ')' END AS ""IndustryName"", 
						        ISNULL(TWD97LON, 0) AS ""TWD97Lon"", 
						        ISNULL(TWD97LAT, 0) AS ""TWD97Lat"",
						        CASE WHEN (ISAIR = 1 AND AIRRELEASEDATE IS NULL) THEN 1 ELSE 0 END AS ""IsAir"", 
						        CASE WHEN (ISWATER = 1 AND WATERRELEASEDATE IS NULL) THEN 1 ELSE 0 END AS ""IsWater"", 
						        CASE WHEN (ISWASTE = 1 AND WASTERELEASEDATE IS NULL) THEN 1 ELSE 0 END AS ""IsWaste"", 
						        CASE WHEN (ISTOXIC = 1 AND TOXICRELEASEDATE IS NULL) THEN 1 ELSE 0 END AS ""IsToxic"",
						        FORMAT(UPDATETIME, 'yyyy/MM/dd HH:mm') AS UPDATETIME
                                   
                            FROM PRTR.PRTR.V_FACT P ";

                // This is the only row filter, so the result has one row per distinct combination
                // of the selected columns for that registration number, and no rows if the number
                // is unknown.
                sql += " WHERE 1 = 1 AND P.RegistrationNo = @REGISTRATIONNO";

                cmd.Parameters.Add(new SqlParameter("REGISTRATIONNO", registrationNo));

                sql += " ) info";

                cmd.Connection = conn;
                cmd.CommandText = sql;

                DataTable dt = new DataTable();
                SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                try
                {
                    adapter.Fill(dt);
                }
                catch (Exception e)
                {
                    Console.Write(e);
                }
                finally
                {
                    adapter.Dispose();
                }

                return dt;
            }

        }

        /// <summary>
        /// Builds one report query for the report type in poltype. registrationno can hold one
        /// number or a comma-separated list. isLatest limits the rows to the newest reporting
        /// period. isPivot only affects AIR and turns each emission item into its own column. The
        /// result is ordered by each report type's own period columns, newest first.
        /// </summary>
        public DataTable getReport(string registrationno, string poltype, bool isLatest = false, bool isPivot = false)
        {
            string sql = "";
            string where = "";
            // A null registrationno throws here, before any query runs, because the split is
            // outside the try block.
            string[] aryRegistrationNo = registrationno.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);
            // A single number, or any isLatest call, uses the equality form. Two or more numbers
            // use the IN form, which Dapper expands from the array.
            if (aryRegistrationNo.Length == 1 || isLatest)
            {
                where = @" REGISTRATIONNO = @REGISTRATIONNO ";
            }
            else
            {
                where = @" REGISTRATIONNO IN @REGISTRATIONNO";
            }

            // A poltype that no case handles leaves sql empty. Executing an empty command fails
            // inside the try block, so the caller gets an empty table.
            switch (poltype)
            {
                case "AIR":
                    // Air reports are split at the 2015-01-01 start date into two subqueries, each
                    // pivoted on its own and then joined with UNION. The four pivoted item names
                    // are renamed to EMIITEM1..EMIITEM4, and that order is the column order
                    // callers see. Without isPivot each item stays a row of its own, with EMIITEM
                    // and EMIVALUE.
                    string items = isPivot ? "揮發性有機物 AS EMIITEM1 ,粒狀污染物 AS EMIITEM2,硫氧化物 AS EMIITEM3 ,氮氧化物 AS EMIITEM4" : "EMIITEM, EMIVALUE";
                    // When pivoting, every selected column except EMIITEM and EMIVALUE becomes the
                    // grouping key. For example, a quarter with rows for the first and third
                    // listed items and the same unit gives one row, with EMIITEM1 and EMIITEM3
                    // filled and EMIITEM2 and EMIITEM4 NULL. Rows whose ITEMUNIT or PERSTATUS
                    // differ stay as separate rows.
                    sql = @"SELECT * FROM (
                                SELECT REGISTRATIONNO, QUARTER, STARTDATE, ENDDATE, ITEMUNIT, RPT_TYPE, PERSTATUS, UPDATETIME, " + items + @" FROM (
                                       SELECT REGISTRATIONNO, DATEPART(Quarter, STARTDATE) AS QUARTER, FORMAT(STARTDATE, 'yyyy/MM/dd') AS STARTDATE, FORMAT(ENDDATE, 'yyyy/MM/dd') AS ENDDATE,
				                            EMIITEM, EMIVALUE, ITEMUNIT, 'AIR' AS RPT_TYPE, PERSTATUS, FORMAT(UPDATETIME, 'yyyy/MM/dd') AS UPDATETIME
                                       FROM PRTR.PERDB.POP_OT_PRTR_AIR_RPT
                                       WHERE " + where +
                                   " AND STARTDATE < CONVERT(DATETIME,'2015-01-01',102)";
                    // Keeps only the rows whose STARTDATE equals the registration's latest
                    // STARTDATE in the whole table. In a given call only one of the two date-split
                    // halves can hold that date.
                    if (isLatest)
                    {
                        sql += @" AND STARTDATE = 
					                 (
							                 SELECT MAX(STARTDATE) FROM PRTR.PERDB.POP_OT_PRTR_AIR_RPT
                                                 WHERE REGISTRATIONNO = @REGISTRATIONNO
					                 ) ";
                    }

                    sql += ") t";

                    if (isPivot)
                    {
                        sql += @" PIVOT (
                                        SUM(EMIVALUE)
                                        FOR EMIITEM IN (揮發性有機物, 粒狀污染物, 硫氧化物, 氮氧化物)
                                    ) p";
                    }

                    // UNION also drops rows that are exactly the same across the two halves, not
                    // only within one of them.
                    sql += @" UNION ";
                    sql += @"SELECT REGISTRATIONNO, QUARTER, STARTDATE, ENDDATE, ITEMUNIT, RPT_TYPE, PERSTATUS, UPDATETIME, " + items + @" FROM (
                                       SELECT REGISTRATIONNO, DATEPART(Quarter, STARTDATE) AS QUARTER, FORMAT(STARTDATE, 'yyyy/MM/dd') AS STARTDATE, FORMAT(ENDDATE, 'yyyy/MM/dd') AS ENDDATE,
				                            EMIITEM, EMIVALUE, ITEMUNIT, 'AIR' AS RPT_TYPE, PERSTATUS, FORMAT(UPDATETIME, 'yyyy/MM/dd') AS UPDATETIME
                                       FROM PRTR.PERDB.POP_OT_PRTR_AIR_RPT
                                       WHERE " + where +
                                        " AND STARTDATE >= CONVERT(DATETIME,'2015-01-01',102)";
                    if (isLatest)
                    {
                        sql += @" AND STARTDATE = 
					                 (
							                 SELECT MAX(STARTDATE) FROM PRTR.PERDB.POP_OT_PRTR_AIR_RPT
                                                 WHERE REGISTRATIONNO = @REGISTRATIONNO
					                 ) ";
                    }
                    sql += @") tt";

                    if (isPivot)
                    {
                        sql += @" PIVOT (
                                        SUM(EMIVALUE)
                                        FOR EMIITEM IN (揮發性有機物, 粒狀污染物, 硫氧化物, 氮氧化物)
                                    ) pp";
                    }
                    sql += @" ) rpt";
                    // STARTDATE and ENDDATE are 'yyyy/MM/dd' strings at this point. Because the
                    // format is zero-padded, sorting them as text gives the same order as sorting
                    // them as dates.
                    sql += " ORDER BY STARTDATE DESC, ENDDATE DESC";
                    break;

                // Water reports give one row per discharge point and item. Dates are formatted to
                // day precision, and UPDATETIME is formatted to the minute.
                case "WAT":
                    sql = @"SELECT REGISTRATIONNO, DISCHARGENO, FORMAT(EMISTARTDATE, 'yyyy/MM/dd') AS EMISTARTDATE, FORMAT(EMIENDDATE, 'yyyy/MM/dd') AS EMIENDDATE, EMIWATER, EMIWATERITEMUNIT, EMIITEMNAME, EMIITEMVALUE, EMIITEMUNIT, FORMAT(UPDATETIME, 'yyyy/MM/dd HH:mm') AS UPDATETIME, 'WAT' AS RPT_TYPE
				             FROM PRTR.PERDB.POP_OT_PRTR_WAT_RPT
				             WHERE " + where + " ";

                    // MAX(EMISTARTDATE) is taken over all of the registration's water rows, so
                    // only the newest reporting period is returned.
                    if (isLatest)
                    {
                        sql += @" AND EMISTARTDATE = 
                                       (
					                    SELECT MAX(EMISTARTDATE)
					                    FROM PRTR.PERDB.POP_OT_PRTR_WAT_RPT
					                    WHERE REGISTRATIONNO = @REGISTRATIONNO
				                     )";
                    }

                    sql += " ORDER BY EMISTARTDATE DESC, EMIENDDATE DESC, DISCHARGENO, EMIITEMNAME";
                    break;

                // Waste reports take the item name and the clean name from their code tables
                // through left joins. A code missing from a code table leaves that name NULL
                // instead of dropping the row.
                case "WAS":
                    sql = @"SELECT REGISTRATIONNO, EMIYEAR, EMIMONTH, EMIITEMID, ITEM.ITEMNAME AS EMIITEMNAME, WAS.CLEANCODE CLEANCODE, CLEANNAME, EMIITEMVALUE, EMIITEMUNIT, FORMAT(UPDATETIME, 'yyyy/MM/dd HH:mm') AS UPDATETIME, 'WAS' AS RPT_TYPE, EMISTATUS
				             FROM PRTR.PERDB.POP_OT_PRTR_WAS_RPT WAS
                               LEFT JOIN PRTR.PERDB.POP_OT_PRTR_WAS_ITEM_CODE ITEM ON ITEM.ITEMID = WAS.EMIITEMID
                               LEFT JOIN PRTR.PERDB.POP_OT_PRTR_WAS_CLEAN_CODE CLEAN ON CLEAN.CLEANCODE = WAS.CLEANCODE
				             WHERE " + where + " ";

                    // Both subqueries read the same top row, ordered by year and then month. For
                    // example, rows for (Y-1, 12) and (Y, 3) give year Y and month 3, and not
                    // month 12, which the highest month alone would give.
                    if (isLatest)
                    {
                        sql += @" AND EMIYEAR = 
                                         (
					                            SELECT TOP 1 EMIYEAR
					                            FROM PRTR.PERDB.POP_OT_PRTR_WAS_RPT
					                            WHERE REGISTRATIONNO = @REGISTRATIONNO
					                            ORDER BY EMIYEAR DESC, EMIMONTH DESC
				                       ) AND EMIMONTH = 
                                         (
					                                SELECT TOP 1 EMIMONTH
					                                FROM PRTR.PERDB.POP_OT_PRTR_WAS_RPT
					                                WHERE REGISTRATIONNO = @REGISTRATIONNO
					                                ORDER BY EMIYEAR DESC, EMIMONTH DESC
				                        )";
                    }

                    sql += " ORDER BY EMIYEAR DESC, EMIMONTH DESC";
                    break;

                // Toxic reports take the chemical names from the code table, joined on EMIITEMID =
                // TOXICNO. The quarter is derived from STARTDATE in the same way as for AIR.
                case "TOX":

                    sql = @"SELECT REGISTRATIONNO, DATEPART(Quarter, STARTDATE) AS QUARTER, FORMAT(STARTDATE, 'yyyy/MM/dd') AS STARTDATE, FORMAT(ENDDATE, 'yyyy/MM/dd') AS ENDDATE, TOXICTYPE, EMIITEMID, CODE.TOXICNAME AS TOXICNAME, CODE.TOXICENGNAME AS TOXICENGNAME, EMIVALUE, ITEMUNIT,
                                   FORMAT(UPDATETIME, 'yyyy/MM/dd HH:mm') AS UPDATETIME, 'TOX' AS RPT_TYPE, RELEASE_QTY AS RELEASEQTY
				             FROM PRTR.PERDB.POP_OT_PRTR_TOX_RPT TOX
                               LEFT JOIN PRTR.PERDB.POP_OT_PRTR_TOX_CODE CODE ON CODE.TOXICNO = TOX.EMIITEMID
				             WHERE " + where + " ";

                    if (isLatest)
                    {
                        sql += @" AND STARTDATE = 
					                (
							                SELECT MAX(STARTDATE) FROM PRTR.PERDB.POP_OT_PRTR_TOX_RPT 
                                                WHERE REGISTRATIONNO = @REGISTRATIONNO
					                )";
                    }

                    sql += " ORDER BY STARTDATE DESC, ENDDATE DESC";
                    break;

                // Metal reports are dated by EXAMODIFYDATE, and that date is used both for the
                // latest filter and for the ordering.
                case "METAL":

                    sql = @"SELECT REGISTRATIONNO, EMICHIMNEY, FORMAT(EXAMODIFYDATE, 'yyyy/MM/dd') AS EXAMODIFYDATE, EXAMITEMNAME, EXAMITEMVALUE, EXAMITEMUNIT, EXAMSTATUS, FORMAT(UPDATETIME, 'yyyy/MM/dd HH:mm') AS UPDATETIME, 'METAL' AS RPT_TYPE
                               FROM PRTR.PERDB.POP_OT_PRTR_WAS_MET
                               WHERE " + where + " ";

                    if (isLatest)
                    {
                        sql += @" AND EXAMODIFYDATE =
                                        (
                                                    SELECT MAX(EXAMODIFYDATE) FROM PRTR.PERDB.POP_OT_PRTR_WAS_MET
                                                    WHERE REGISTRATIONNO = @REGISTRATIONNO
                                        )";
                    }

                    sql += " ORDER BY EXAMODIFYDATE DESC";

                    break;

                // The greenhouse query is built in three parts: the SELECT keyword, an optional
                // TOP 1, then the columns and ORDER BY YEAR DESC.
                case "GREENHOUSE":
                    sql = "SELECT ";
                    if (isLatest)
                    {
                        // Here the newest row comes from TOP 1 with the descending YEAR order, not
                        // from a MAX subquery, so exactly one row is returned even when a year has
                        // several.
                        sql += " TOP 1";
                    }
                    sql += @" REGISTRATIONNO, YEAR, CO2, CH4, N2O, HFCS, PFCS, SF6, NF3, INDIRECTEMI, TOTALEMI, ISVOLUNTARY, CASE WHEN ISCHECK = 1 THEN '是' ELSE '否' END AS ISCHECK, FORMAT(UPDATETIME, 'yyyy/MM/dd HH:mm') AS UPDATETIME, 'GREENHOUSE' AS RPT_TYPE
                                FROM PRTR.PERDB.POP_OT_PRTR_GREENHOUSE_EMI
                                WHERE " + where + @"
                                ORDER BY YEAR DESC
                              ";
                    break;

                // Penalty rows are found through two columns. The first half of the UNION matches
                // REGISTRATIONNO and the second matches TRANSGRESSCONTROLID, both with the same
                // registration values.
                case "PENALTY":

                    sql = @"SELECT PENALTYYEAR, PENALTYDATE, REGISTRATIONNO, FACILITYNAME, COUNTY, COUNTYCODE, DOCUMENTNO, TRANSGRESSDATE, TRANSGRESSLAW, PENALTYMONEY, ISPETITION, PETITIONAGENCY, PETITIONRESULTS, APPEALRESCIND, UPDATETIME, IMPROVEDEADLINE, INSPECTIONCONDITION, TRANSGRESSNAME, TRANSGRESSCONTROLID, TRANSGRESSSTATE, ILLEGALMONEY, ISIMPROVE, FACUNIFORMNO, LAWSUITDATE1, TRACKILLEGALMONEY, INSPECTIONDATETIMES, PENALTYKIND, ISIMPORTANT, PAYMENTSTATE, ISREMINDER, ISADMINCOURT, SERIES_FIRST_DEPARTMENT_ID, SERIES_FIRST_DEPARTMENT_NAME, SERIES_FIRST_PENALTY_ID,FACADDRESS,TRANSGRESSADDRESS,SUBJECT,GISTDEFINE,ISREDUCEMONEY,TRANSGRESSTYPE FROM (";
                    // The replaced text includes the trailing " =" or " IN", so only the column
                    // name is prefixed and the @REGISTRATIONNO parameter name is left as it is.
                    sql += @"          SELECT FORMAT(PENALTYDATE,'yyyy') PENALTYYEAR, FORMAT(PENALTYDATE,'yyyy/MM/dd') PENALTYDATE, P.REGISTRATIONNO, FACILITYNAME, COUNTY, COUNTYCODE, DOCUMENTNO, FORMAT(TRANSGRESSDATE,'yyyy/MM/dd') TRANSGRESSDATE, TRANSGRESSLAW, PENALTYMONEY, CASE WHEN ISPETITION = 1 THEN '是' ELSE '否' END ISPETITION, PETITIONAGENCY, PETITIONRESULTS, APPEALRESCIND, FORMAT(P.UPDATETIME, 'yyyy/MM/dd HH:mm') AS UPDATETIME, IMPROVEDEADLINE, INSPECTIONCONDITION, TRANSGRESSNAME, TRANSGRESSCONTROLID, OPENINFOR as TRANSGRESSSTATE, ILLEGALMONEY, ISIMPROVE
                                       ,FACUNIFORMNO, FORMAT(LAWSUITDATE1, 'yyyy/MM/dd') LAWSUITDATE1, TRACKILLEGALMONEY, FORMAT(INSPECTIONDATETIMES, 'yyyy/MM/dd') INSPECTIONDATETIMES, PENALTYKIND, ISIMPORTANT, PAYMENTSTATE, ISREMINDER, ISADMINCOURT, SERIES_FIRST_DEPARTMENT_ID, SERIES_FIRST_DEPARTMENT_NAME, SERIES_FIRST_PENALTY_ID
                                       ,FACADDRESS,TRANSGRESSADDRESS,SUBJECT,GISTDEFINE,ISREDUCEMONEY,TRANSGRESSTYPE
                                       FROM PRTR.PRTR.POP_OT_PRTR_PENALTY P
                                       WHERE (" + where.Replace("REGISTRATIONNO =", "P.REGISTRATIONNO =").Replace("REGISTRATIONNO IN", "P.REGISTRATIONNO IN") + @") 
                                       ";
                    if (isLatest)
                    {
                        sql += @" AND PENALTYDATE =
                                        (
                                                    SELECT MAX(PENALTYDATE) FROM PRTR.PRTR.POP_OT_PRTR_PENALTY
                                                    WHERE REGISTRATIONNO = @REGISTRATIONNO OR TRANSGRESSCONTROLID = @REGISTRATIONNO
                                        )";
                    }

                    // A penalty row whose REGISTRATIONNO and TRANSGRESSCONTROLID both match
                    // appears in both halves, and UNION keeps only one copy of it.
                    sql += " UNION ";

                    sql += @"          SELECT FORMAT(PENALTYDATE,'yyyy') PENALTYYEAR, FORMAT(PENALTYDATE,'yyyy/MM/dd') PENALTYDATE, P.REGISTRATIONNO, FACILITYNAME, COUNTY, COUNTYCODE, DOCUMENTNO, FORMAT(TRANSGRESSDATE,'yyyy/MM/dd') TRANSGRESSDATE, TRANSGRESSLAW, PENALTYMONEY, CASE WHEN ISPETITION = 1 THEN '是' ELSE '否' END ISPETITION, PETITIONAGENCY, PETITIONRESULTS, APPEALRESCIND, FORMAT(P.UPDATETIME, 'yyyy/MM/dd HH:mm') AS UPDATETIME, IMPROVEDEADLINE, INSPECTIONCONDITION, TRANSGRESSNAME, TRANSGRESSCONTROLID, OPENINFOR as TRANSGRESSSTATE, ILLEGALMONEY, ISIMPROVE
                                       ,FACUNIFORMNO, FORMAT(LAWSUITDATE1, 'yyyy/MM/dd') LAWSUITDATE1, TRACKILLEGALMONEY, FORMAT(INSPECTIONDATETIMES, 'yyyy/MM/dd') INSPECTIONDATETIMES, PENALTYKIND, ISIMPORTANT, PAYMENTSTATE, ISREMINDER, ISADMINCOURT, SERIES_FIRST_DEPARTMENT_ID, SERIES_FIRST_DEPARTMENT_NAME, SERIES_FIRST_PENALTY_ID
                                       ,FACADDRESS,TRANSGRESSADDRESS,SUBJECT,GISTDEFINE,ISREDUCEMONEY,TRANSGRESSTYPE
                                       FROM PRTR.PRTR.POP_OT_PRTR_PENALTY P
                                       WHERE (" + where.Replace("REGISTRATIONNO =", "P.TRANSGRESSCONTROLID =").Replace("REGISTRATIONNO IN", "P.TRANSGRESSCONTROLID IN") + @")                                        
                                       ";
                    if (isLatest)
                    {
                        sql += @" AND PENALTYDATE =
                                        (
                                                    SELECT MAX(PENALTYDATE) FROM PRTR.PRTR.POP_OT_PRTR_PENALTY
                                                    WHERE REGISTRATIONNO = @REGISTRATIONNO OR TRANSGRESSCONTROLID = @REGISTRATIONNO
                                        )";
                    }

                    // PENALTYYEAR and TRANSGRESSDATE are formatted strings, and their zero-padded
                    // year-first formats sort as text in date order.
                    sql += @" ) a  ORDER BY PENALTYYEAR DESC, TRANSGRESSDATE DESC";

                    break;
                default:
                    break;
            }

            DataTable dt = new DataTable();

            using (SqlConnection conn = new SqlConnection(connStr))
            {
                try
                {
                    // The whole array is bound in every case. Dapper expands it for both the
                    // equality form and the IN form of the where text.
                    var reader = conn.ExecuteReader(sql, new { REGISTRATIONNO = aryRegistrationNo });
                    dt.Load(reader);
                }
                catch (Exception e)
                {
                    Console.Write(e);
                }
                finally
                {
                    conn.Dispose();
                }

                return dt;
            }

        }

        /// <summary>
        /// Returns the UPDATETIME for one report type as 'yyyy/MM/dd'. It returns an empty string
        /// when no row matches or the query fails.
        /// </summary>
        public string getLatestReportUpdatetime(string rptType)
        {
            string sql = @"SELECT FORMAT(UPDATETIME, 'yyyy/MM/dd') UPDATETIME 
                             FROM PRTR.PRTR.MV_RPT_UPDATETIME WHERE RPT_TYPE = @RPT_TYPE";
            DataTable dt = new DataTable();

            using (SqlConnection conn = new SqlConnection(connStr))
            {

                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.Parameters.AddWithValue("RPT_TYPE", rptType);
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = sql;

                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                    try
                    {
                        adapter.Fill(dt);
                    }
                    catch (Exception e)
                    {
                        Console.Write(e);
                    }
                    finally
                    {
                        adapter.Dispose();
                    }

                    // Only the first column of the first row is read. A NULL UPDATETIME comes back
                    // as an empty string, because DBNull converts to "".
                    if (dt.Rows.Count > 0)
                    {
                        return dt.Rows[0][0].ToString();
                    }
                }

            }

            return "";
        }

        /// <summary>
        /// Returns one row per PENALTYYEAR with the summed penalty money and the number of
        /// penalties. Penalties are matched on either REGISTRATIONNO or TRANSGRESSCONTROLID, must
        /// fall within about the last five years, and are restricted to a single TRANSGRESSTYPE
        /// value. Years are in ascending order.
        /// </summary>
        public DataTable getPenaltyMoney(string registrationno)
        {
            // The threshold goes back five years from now, rounds down to the first day of that
            // month, and then subtracts one day. Because the comparison is a strict greater-than
            // against that midnight, penalties dated from the last day of the month before that
            // month onward are included.
            string sql = @"SELECT PENALTYYEAR, SUM(PENALTYMONEY) PENALTYMONEY, COUNT(1) CNT FROM PRTR.PRTR.POP_OT_PRTR_PENALTY P                                       
                    WHERE (REGISTRATIONNO = @REGISTRATIONNO OR TRANSGRESSCONTROLID = @REGISTRATIONNO) AND PENALTYDATE > DATEADD(DAY, -1, DATEADD(MONTH, DATEDIFF(MONTH, 0, DATEADD(YEAR, -5, GETDATE())), 0)) AND TRANSGRESSTYPE = '固定空污'
                    GROUP BY PENALTYYEAR
                    ORDER BY PENALTYYEAR";

            DataTable dt = new DataTable();

            using (SqlConnection conn = new SqlConnection(connStr))
            {
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(new SqlParameter("REGISTRATIONNO", registrationno));

                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);

                    try
                    {
                        adapter.Fill(dt);
                    }
                    catch (Exception e)
                    {
                        Console.Write(e);
                    }
                    finally
                    {
                        adapter.Dispose();
                    }

                    return dt;
                }
            }
        }

    }
}
