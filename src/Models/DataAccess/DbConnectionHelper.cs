using System;
using System.Configuration;
using System.Text;

namespace RalviNix.Models.DataAccess
{
    public static class DbConnectionHelper
    {
        /// <summary>
        /// Build a connection string by name, appending the decoded
        /// credential from AppSettings if available.
        /// </summary>
        public static string GetConnectionString(string connectionStringName)
        {
            // An unknown name gives an empty base, so only the credential part would be returned.
            var baseConn = ConfigurationManager.ConnectionStrings[connectionStringName]?.ConnectionString ?? string.Empty;
            // PRTR has its own credential key; all others use DbCredential
            var credKey = connectionStringName == "PRTR"
                ? "PRTRDbCredential"
                : "DbCredential";
            var credential = ConfigurationManager.AppSettings[credKey] ?? string.Empty;
            if (string.IsNullOrEmpty(credential))
                return baseConn;
            // Expects Base64 of "user:password"; text that is not valid Base64 throws
            // FormatException here.
            var decoded = Encoding.UTF8.GetString(Convert.FromBase64String(credential));
            // Splits at the first colon, so the password may itself contain colons.
            var sep = decoded.IndexOf(':');
            if (sep < 0)
                return baseConn;
            var user = decoded.Substring(0, sep);
            var pwd = decoded.Substring(sep + 1);
            // Appended as-is, so baseConn must end with ';', e.g. "Data Source=x;" with user a and
            // password b gives "Data Source=x;User ID=a;Password=b;".
            return string.Format("{0}User ID={1};Password={2};", baseConn, user, pwd);
        }
    }
}
