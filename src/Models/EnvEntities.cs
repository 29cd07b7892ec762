/*
 * Entity Framework context over a database-first model, exposing one DbSet for each table class in
 * these models. Create can add a login to the configured EnvEntities connection. It reads the
 * DbCredential app setting, Base64-decodes it, splits it into user and password at the first
 * colon, and writes both into the SQL part of the entity connection string. If the setting is
 * empty or has no colon, the plain named connection is used unchanged.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Configuration;
using System.Data.SqlClient;
using System.Text;
using System.Data.Entity.Core.EntityClient;

namespace RalviNix.Models
{
    public class EnvEntities : DbContext
    {
        public static EnvEntities Create()
        {
            var baseConn = ConfigurationManager.ConnectionStrings["EnvEntities"]?.ConnectionString ?? string.Empty;
            var credential = ConfigurationManager.AppSettings["DbCredential"] ?? string.Empty;
            if (string.IsNullOrEmpty(credential))
                return new EnvEntities();
            // Convert.FromBase64String throws FormatException on invalid Base64, and nothing here
            // catches it.
            var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(credential));
            var sep = decoded.IndexOf(':');
            if (sep < 0)
                return new EnvEntities();
            // IndexOf finds the first colon, so a decoded "u:p:q" gives user "u" and password
            // "p:q".
            var user = decoded.Substring(0, sep);
            var pwd = decoded.Substring(sep + 1);
            // The entity connection string wraps a provider string, so the login must be set
            // inside that inner SQL string rather than on the outer one.
            var builder = new EntityConnectionStringBuilder(baseConn);
            var sql = new SqlConnectionStringBuilder(builder.ProviderConnectionString);
            // This replaces any User ID and Password already present in the configured provider
            // string.
            sql.UserID = user;
            sql.Password = pwd;
            builder.ProviderConnectionString = sql.ConnectionString;
            return new EnvEntities(builder.ConnectionString);
        }

        public EnvEntities(string connectionString)
            : base(connectionString)
        {

        }

        /// <summary>
        /// "name=EnvEntities" makes Entity Framework load that named connection string from
        /// configuration as it stands, so no login is added.
        /// </summary>
        public EnvEntities()
            : base("name=EnvEntities")
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Entity Framework calls this only when it builds a model from code; throwing here
            // means the model must come from the metadata named in the connection string.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<AQX_P_01_Pic> AQX_P_01_Pic { get; set; }
        public virtual DbSet<EEDU_S_01> EEDU_S_01 { get; set; }
        public virtual DbSet<WQX_P_01> WQX_P_01 { get; set; }
        public virtual DbSet<WQX_P_01_SiteInfo> WQX_P_01_SiteInfo { get; set; }
        public virtual DbSet<WQX_P_02> WQX_P_02 { get; set; }
        public virtual DbSet<WQX_P_02_SiteInfo> WQX_P_02_SiteInfo { get; set; }
        public virtual DbSet<CWA_O_A0003_001> CWA_O_A0003_001 { get; set; }
        public virtual DbSet<CWA_O_A0003_001_SiteInfo> CWA_O_A0003_001_SiteInfo { get; set; }
        public virtual DbSet<AQX_P_432> AQX_P_432 { get; set; }
        public virtual DbSet<AQX_P_432_SiteInfo> AQX_P_432_SiteInfo { get; set; }
    }
}
