// Stand-in for SQL Server: one TDS 7.4 client connection (PRELOGIN without encryption, LOGIN7,
// SQL batches and sp_executesql calls), answered from a PostgreSQL connection.
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Npgsql;

namespace SqlServer
{
    public sealed class Session
    {
        const int PacketSize = 4096;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        readonly TcpClient client;
        readonly NetworkStream stream;
        NpgsqlConnection pg;
        string database = "";

        public Session(TcpClient client)
        {
            this.client = client;
            stream = client.GetStream();
        }

        public void Run()
        {
            try
            {
                while (true)
                {
                    var (type, data) = Receive();
                    if (data == null)
                        break;
                    var o = new Out();
                    switch (type)
                    {
                        case 0x12: Prelogin(o); break;
                        case 0x10: Login(o, data); break;
                        case 0x01: Execute(o, Encoding.Unicode.GetString(data, BitConverter.ToInt32(data, 0), data.Length - BitConverter.ToInt32(data, 0)), new NpgsqlParameter[0], false); break;
                        case 0x03: Rpc(o, data); break;
                        // An attention (0x06) gets a DONE with the attention flag at once; SQL
                        // Server would first cancel a running request, but here each request has
                        // been answered before the next packet is read.
                        default: o.Done(0xFD, type == 0x06 ? 0x20 : 0, 0); break;
                    }
                    Send(o.ToArray());
                }
            }
            catch (Exception e)
            {
                if (!(e is IOException))
                    Console.Error.WriteLine(e);
            }
            finally
            {
                pg?.Dispose();
                client.Dispose();
            }
        }

        (byte, byte[]) Receive()
        {
            var message = new MemoryStream();
            byte type, status;
            do
            {
                byte[] header = ReadExactly(8);
                if (header == null)
                    return (0, null);
                type = header[0];
                status = header[1];
                message.Write(ReadExactly((header[2] << 8 | header[3]) - 8));
            } while ((status & 1) == 0);
            return (type, message.ToArray());
        }

        byte[] ReadExactly(int n)
        {
            var buffer = new byte[n];
            for (int read = 0; read < n;)
            {
                int got = stream.Read(buffer, read, n - read);
                if (got == 0)
                    return null;
                read += got;
            }
            return buffer;
        }

        void Send(byte[] payload)
        {
            byte id = 1;
            for (int at = 0; at < payload.Length || at == 0; at += PacketSize - 8, id++)
            {
                int len = Math.Min(PacketSize - 8, payload.Length - at);
                bool last = at + len >= payload.Length;
                stream.Write(new byte[] { 4, (byte)(last ? 1 : 0), (byte)((len + 8) >> 8), (byte)(len + 8), 0, 0, id, 0 });
                stream.Write(payload, at, len);
                if (last)
                    break;
            }
        }

        static void Prelogin(Out o)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, THREADID, MARS (off), terminator.
            byte[][] options = { new byte[] { 11, 0, 0x0C, 0x38, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; offset += options[i].Length, i++)
                o.Bytes((byte)i, (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length);
            o.Bytes(0xFF);
            foreach (byte[] option in options)
                o.Bytes(option);
        }

        void Login(Out o, byte[] d)
        {
            // Only the database name is read from LOGIN7; user name and password are ignored, so
            // any login succeeds where SQL Server would check them.
            database = Encoding.Unicode.GetString(d, BitConverter.ToUInt16(d, 68), BitConverter.ToUInt16(d, 70) * 2);
            try
            {
                pg = Db.Open(database);
            }
            catch (NpgsqlException e)
            {
                o.Error(4060, e.Message);
                o.Done(0xFD, 2, 0);
                return;
            }
            o.EnvChange(1, o.BVarchar(database), o.BVarchar("master"));
            o.EnvChange(7, new byte[] { 5 }.Concat(Collation).ToArray(), new byte[] { 0 });
            o.EnvChange(4, o.BVarchar(PacketSize.ToString()), o.BVarchar(PacketSize.ToString()));
            byte[] ack = new byte[] { 1, 0x74, 0, 0, 4 }.Concat(o.BVarchar("Microsoft SQL Server")).Concat(new byte[] { 11, 0, 0x0C, 0x38 }).ToArray();
            o.Bytes(0xAD);
            o.UInt16(ack.Length);
            o.Bytes(ack);
            o.Done(0xFD, 0, 0);
        }

        void Rpc(Out o, byte[] d)
        {
            int p = BitConverter.ToInt32(d, 0);
            int nameLength = U16(d, ref p);
            string proc = nameLength == 0xFFFF ? (U16(d, ref p) == 10 ? "sp_executesql" : "") : Encoding.Unicode.GetString(d, p, nameLength * 2);
            p += (nameLength == 0xFFFF ? 0 : nameLength * 2) + 2;
            var values = new List<(string Name, object Value)>();
            while (p < d.Length)
            {
                string name = Encoding.Unicode.GetString(d, p + 1, d[p] * 2);
                p += 2 + d[p] * 2;
                values.Add((name, Value(d, ref p)));
            }
            // Any procedure but sp_executesql, SQL Server's other system procedures included, is
            // answered as missing.
            if (proc != "sp_executesql")
            {
                o.Error(2812, $"Could not find stored procedure '{proc}'.");
                o.Done(0xFE, 2, 0);
                return;
            }
            var parameters = values.Skip(2).Select(v => new NpgsqlParameter(v.Name.TrimStart('@'), v.Value ?? DBNull.Value)).ToArray();
            Execute(o, (string)values[0].Value, parameters, true);
        }

        static int U16(byte[] d, ref int p)
        {
            p += 2;
            return BitConverter.ToUInt16(d, p - 2);
        }

        // A parameter's TYPE_INFO and value, for what SqlClient sends.
        static object Value(byte[] d, ref int p)
        {
            byte type = d[p++];
            switch (type)
            {
                case 0x26: case 0x6D: case 0x6F: case 0x24: case 0x68:
                {
                    int len = d[p + 1];
                    p += 2 + len;
                    return len == 0 ? null : Fixed(type, d, p - len, len);
                }
                case 0x6A: case 0x6C:
                {
                    int scale = d[p + 2], len = d[p + 3];
                    p += 4 + len;
                    if (len == 0)
                        return null;
                    var magnitude = (decimal)new BigInteger(d.AsSpan(p - len + 1, len - 1), isUnsigned: true) / (decimal)Math.Pow(10, scale);
                    return d[p - len] == 1 ? magnitude : -magnitude;
                }
                case 0xE7:
                {
                    int max = U16(d, ref p);
                    p += 5;
                    byte[] bytes = max == 0xFFFF ? Plp(d, ref p) : Chunk(d, ref p, U16(d, ref p), 0xFFFF);
                    return bytes == null ? null : Encoding.Unicode.GetString(bytes);
                }
                case 0x63:
                {
                    p += 9;
                    int len = BitConverter.ToInt32(d, p);
                    p += 4;
                    byte[] bytes = Chunk(d, ref p, len, -1);
                    return bytes == null ? null : Encoding.Unicode.GetString(bytes);
                }
                // Only the types above are decoded; any other parameter type throws here, outside
                // Execute's catch, and ends the session, while SQL Server accepts each of its
                // types.
                default:
                    throw new NotSupportedException($"parameter type 0x{type:X2}");
            }
        }

        static object Fixed(byte type, byte[] d, int p, int len)
        {
            switch (type)
            {
                case 0x26: return len == 4 ? (object)BitConverter.ToInt32(d, p) : BitConverter.ToInt64(d, p);
                case 0x6D: return BitConverter.ToDouble(d, p);
                case 0x6F: return Epoch.AddDays(BitConverter.ToInt32(d, p)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, p + 4) * 10 / 3.0));
                case 0x24: return new Guid(d.AsSpan(p, 16));
                default: return d[p] != 0;
            }
        }

        static byte[] Chunk(byte[] d, ref int p, int len, int nullLength)
        {
            if (len == nullLength)
                return null;
            p += len;
            return d[(p - len)..p];
        }

        static byte[] Plp(byte[] d, ref int p)
        {
            long total = BitConverter.ToInt64(d, p);
            p += 8;
            if (total == -1)
                return null;
            var bytes = new MemoryStream();
            for (int len; (len = BitConverter.ToInt32(d, p)) > 0; p += len)
                bytes.Write(d, p += 4, len);
            p += 4;
            return bytes.ToArray();
        }

        void Execute(Out o, string sql, NpgsqlParameter[] parameters, bool rpc)
        {
            byte done = rpc ? (byte)0xFF : (byte)0xFD;
            try
            {
                using var cmd = new NpgsqlCommand(TSql.Rewrite(sql), pg);
                cmd.Parameters.AddRange(parameters);
                using NpgsqlDataReader reader = cmd.ExecuteReader();
                bool rows = false;
                do
                {
                    if (reader.FieldCount > 0)
                    {
                        rows = true;
                        o.Done(done, 0x11, Result(o, reader));
                    }
                } while (reader.NextResult());
                if (!rows)
                    o.Done(done, rpc ? 0x11 : 0x10, Math.Max(reader.RecordsAffected, 0));
                else if (!rpc)
                    o.Done(done, 0, 0);
            }
            catch (Exception e) when (e is NpgsqlException || e is InvalidCastException || e is NotSupportedException)
            {
                Console.Error.WriteLine($"{database}: {e.Message}\n{sql}");
                // Every failure goes out as error 50000, severity 16, with PostgreSQL's message
                // text, not the number and wording SQL Server would give.
                o.Error(50000, e is PostgresException pe ? pe.MessageText : e.Message);
                o.Done(done, 2, 0);
            }
            if (rpc)
            {
                o.Bytes(0x79, 0, 0, 0, 0);
                o.Done(0xFE, 0, 0);
            }
        }

        // COLMETADATA and ROW tokens for one result; the rows are read first, so that a decimal
        // column gets the largest scale its values have.
        static int Result(Out o, NpgsqlDataReader reader)
        {
            int n = reader.FieldCount;
            var types = Enumerable.Range(0, n).Select(reader.GetFieldType).ToArray();
            var rows = new List<object[]>();
            while (reader.Read())
            {
                var row = new object[n];
                for (int i = 0; i < n; i++)
                    row[i] = reader.IsDBNull(i) ? null : Native(types[i]) ? reader.GetValue(i) : reader.GetValue(i).ToString();
                rows.Add(row);
            }
            var scales = new byte[n];
            foreach (object[] row in rows)
                for (int i = 0; i < n; i++)
                    if (row[i] is decimal m)
                        scales[i] = Math.Min((byte)10, Math.Max(scales[i], m.Scale));
            o.Bytes(0x81);
            o.UInt16(n);
            for (int i = 0; i < n; i++)
            {
                // Every column is described as nullable, with user type 0, whatever its PostgreSQL
                // definition.
                o.Bytes(0, 0, 0, 0, 1, 0);
                Type t = types[i];
                // Unlike SQL Server, a real column goes as an 8-byte float, and a decimal always
                // as decimal(38, s), where s is the largest scale among the returned values,
                // capped at 10, not the column's declared precision and scale.
                if (t == typeof(int) || t == typeof(long))
                    o.Bytes(0x26, (byte)(t == typeof(int) ? 4 : 8));
                else if (t == typeof(double) || t == typeof(float))
                    o.Bytes(0x6D, 8);
                else if (t == typeof(decimal))
                    o.Bytes(0x6A, 17, 38, scales[i]);
                else if (t == typeof(DateTime))
                    o.Bytes(0x6F, 8);
                else if (t == typeof(Guid))
                    o.Bytes(0x24, 16);
                else if (t == typeof(bool))
                    o.Bytes(0x68, 1);
                else
                {
                    // Any other type, a smallint column for one, is sent as nvarchar(max) text of
                    // its ToString, where SQL Server would send a number type.
                    o.Bytes(0xE7, 0xFF, 0xFF);
                    o.Bytes(Collation);
                }
                o.Bytes(o.BVarchar(reader.GetName(i)));
            }
            foreach (object[] row in rows)
            {
                o.Bytes(0xD1);
                for (int i = 0; i < n; i++)
                    o.Value(types[i], row[i], scales[i]);
            }
            return rows.Count;
        }

        // The column types sent as themselves; any other is sent as nvarchar(max) text.
        static bool Native(Type t) => new[] { typeof(int), typeof(long), typeof(double), typeof(float), typeof(decimal), typeof(DateTime), typeof(Guid), typeof(bool) }.Contains(t);

        sealed class Out
        {
            readonly MemoryStream m = new MemoryStream();

            public byte[] ToArray() => m.ToArray();
            public void Bytes(params byte[] b) => m.Write(b);
            public void UInt16(int v) => Bytes((byte)v, (byte)(v >> 8));
            public byte[] BVarchar(string s) => new[] { (byte)s.Length }.Concat(Encoding.Unicode.GetBytes(s)).ToArray();

            public void Done(byte token, int status, long count)
            {
                Bytes(token);
                UInt16(status);
                UInt16(0);
                Bytes(BitConverter.GetBytes(count));
            }

            public void EnvChange(byte type, byte[] now, byte[] before)
            {
                Bytes(0xE3);
                UInt16(1 + now.Length + before.Length);
                Bytes(type);
                Bytes(now);
                Bytes(before);
            }

            public void Error(int number, string message)
            {
                byte[] text = Encoding.Unicode.GetBytes(message);
                byte[] body = BitConverter.GetBytes(number).Concat(new byte[] { 1, 16 }).Concat(BitConverter.GetBytes((ushort)message.Length)).Concat(text)
                    .Concat(BVarchar("SqlServer")).Concat(new byte[] { 0 }).Concat(BitConverter.GetBytes(1)).ToArray();
                Bytes(0xAA);
                UInt16(body.Length);
                Bytes(body);
            }

            public void Value(Type t, object v, byte scale)
            {
                if (!Native(t))
                {
                    if (v == null)
                    {
                        Bytes(BitConverter.GetBytes(-1L));
                        return;
                    }
                    byte[] text = Encoding.Unicode.GetBytes((string)v);
                    Bytes(BitConverter.GetBytes((long)text.Length));
                    if (text.Length > 0)
                    {
                        Bytes(BitConverter.GetBytes(text.Length));
                        Bytes(text);
                    }
                    Bytes(0, 0, 0, 0);
                    return;
                }
                switch (v)
                {
                    case null: Bytes(0); break;
                    case int i: Bytes(4); Bytes(BitConverter.GetBytes(i)); break;
                    case long l: Bytes(8); Bytes(BitConverter.GetBytes(l)); break;
                    case double f: Bytes(8); Bytes(BitConverter.GetBytes(f)); break;
                    case float f: Bytes(8); Bytes(BitConverter.GetBytes((double)f)); break;
                    case bool b: Bytes(1, (byte)(b ? 1 : 0)); break;
                    case Guid g: Bytes(16); Bytes(g.ToByteArray()); break;
                    case DateTime d:
                        Bytes(8);
                        Bytes(BitConverter.GetBytes((d.Date - Epoch).Days));
                        Bytes(BitConverter.GetBytes((uint)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3)));
                        break;
                    case decimal m:
                        var magnitude = new BigInteger(Math.Round(Math.Abs(m), scale) * (decimal)Math.Pow(10, scale)).ToByteArray(isUnsigned: true);
                        Bytes(17, (byte)(m < 0 ? 0 : 1));
                        Bytes(magnitude.Concat(new byte[16 - magnitude.Length]).ToArray());
                        break;
                }
            }
        }
    }
}
