// Stand-in for SQL Server (no SQL Server runs here): listens for TDS and runs each batch on a
// PostgreSQL database named after the login's database, lower-cased. `-d DB -i FILE` runs a T-SQL
// file into DB, batches split at GO, the way sqlcmd -i would.
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 4 && args[0] == "-d" && args[2] == "-i")
            {
                return RunScript(args[1], args[3]);
            }
            int port = int.Parse(Environment.GetEnvironmentVariable("SQLSERVER_PORT") ?? "1433");
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}");
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
            }
        }

        static int RunScript(string database, string file)
        {
            using NpgsqlConnection conn = Db.Open(database);
            // Only a line holding GO alone splits batches here; sqlcmd also takes a repeat count
            // such as GO 5, which this split leaves inside the batch text.
            foreach (string batch in Regex.Split(File.ReadAllText(file), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(batch))
                    continue;
                try
                {
                    using var cmd = new NpgsqlCommand(TSql.Rewrite(batch), conn);
                    cmd.ExecuteNonQuery();
                }
                catch (PostgresException e)
                {
                    // The first failing batch stops the script with exit code 1, whereas sqlcmd
                    // without -b reports the error and goes on with the next batch.
                    Console.Error.WriteLine($"{file}: {e.MessageText}\n{batch.Trim()}");
                    return 1;
                }
            }
            return 0;
        }
    }

    public static class Db
    {
        static readonly string Base = Environment.GetEnvironmentVariable("PG_CONNECTION") ?? "Host=127.0.0.1;Username=postgres";
        static readonly object Gate = new object();

        // What SQL Server has and PostgreSQL lacks, created with each database.
        const string Helpers = """
            CREATE SCHEMA dbo;
            CREATE EXTENSION earthdistance CASCADE;
            CREATE OPERATOR + (leftarg = text, rightarg = text, function = textcat);
            CREATE FUNCTION format(d timestamp, f text) RETURNS text AS $$ SELECT to_char(d, replace(replace(replace(replace(f, 'mm', 'MI'), 'HH', 'HH24'), 'dd', 'DD'), 'yyyy', 'YYYY')) $$ LANGUAGE sql;
            CREATE FUNCTION getdate() RETURNS timestamp AS $$ SELECT localtimestamp $$ LANGUAGE sql;
            CREATE FUNCTION newid() RETURNS uuid AS $$ SELECT gen_random_uuid() $$ LANGUAGE sql;
            CREATE FUNCTION year(d timestamp) RETURNS int AS $$ SELECT date_part('year', d)::int $$ LANGUAGE sql;
            CREATE FUNCTION datepart(u text, d timestamp) RETURNS int AS $$ SELECT date_part(u, d)::int $$ LANGUAGE sql;
            CREATE FUNCTION dateadd(u text, n int, d timestamp) RETURNS timestamp AS $$ SELECT d + n * ('1 ' || u)::interval $$ LANGUAGE sql;
            CREATE FUNCTION dateadd(u text, n int, d int) RETURNS timestamp AS $$ SELECT dateadd(u, n, timestamp '1900-01-01' + d * interval '1 day') $$ LANGUAGE sql;
            CREATE FUNCTION datediff(u text, a timestamp, b timestamp) RETURNS int AS $$ SELECT CASE lower(u)
                WHEN 'year' THEN date_part('year', b) - date_part('year', a)
                WHEN 'month' THEN (date_part('year', b) - date_part('year', a)) * 12 + date_part('month', b) - date_part('month', a)
                ELSE b::date - a::date END $$ LANGUAGE sql;
            CREATE FUNCTION datediff(u text, a int, b timestamp) RETURNS int AS $$ SELECT datediff(u, timestamp '1900-01-01' + a * interval '1 day', b) $$ LANGUAGE sql;
            """;

        public static NpgsqlConnection Open(string database)
        {
            string name = database.ToLowerInvariant();
            lock (Gate)
            {
                try
                {
                    return Connect(name, "dbo,public");
                }
                catch (PostgresException e) when (e.SqlState == "3D000")
                {
                    // A login to a database that doesn't exist creates it here, with the helpers,
                    // where SQL Server would refuse the login with error 4060.
                    using (NpgsqlConnection admin = Connect("postgres", "public"))
                        new NpgsqlCommand($"CREATE DATABASE \"{name}\"", admin).ExecuteNonQuery();
                    using (NpgsqlConnection conn = Connect(name, "public"))
                        new NpgsqlCommand(Helpers, conn).ExecuteNonQuery();
                    return Connect(name, "dbo,public");
                }
            }
        }

        static NpgsqlConnection Connect(string name, string searchPath)
        {
            var conn = new NpgsqlConnection($"{Base};Database={name};Search Path={searchPath};Pooling=false");
            conn.Open();
            return conn;
        }
    }
}
