// Stand-in for Microsoft SQL Server: speaks the part of TDS 7.4 that SqlClient needs (pre-login without
// encryption, login, SQL batches, RPC sp_executesql) and runs each statement on a SQLite file.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer;

public sealed class TdsServer : IDisposable
{
    private const int PacketSize = 4096;

    // SQL_Latin1_General_CP1_CI_AS
    private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

    private static readonly Regex DateText = new(@"^\d{4}-\d{2}-\d{2}[ T]\d{2}:\d{2}(:\d{2}(\.\d+)?)?$");

    private readonly TcpListener _listener;
    private readonly string _connectionString;
    private readonly HashSet<string> _tables = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Opens (and on first use fills from the schema script) the SQLite file; port 0 takes a free port.
    /// </summary>
    public TdsServer(string databasePath, int port = 0, string? scriptPath = null)
    {
        _connectionString = new SqliteConnectionStringBuilder { DataSource = databasePath, Pooling = false }.ToString();
        _listener = new TcpListener(IPAddress.Loopback, port);

        using var db = new SqliteConnection(_connectionString);
        db.Open();
        using var cmd = db.CreateCommand();
        cmd.CommandText = "SELECT name FROM sqlite_master WHERE type IN ('table', 'view')";
        if (cmd.ExecuteScalar() == null)
        {
            cmd.CommandText = File.ReadAllText(scriptPath ?? Path.Combine(AppContext.BaseDirectory, "schema.sql"));
            cmd.ExecuteNonQuery();
            cmd.CommandText = "SELECT name FROM sqlite_master WHERE type IN ('table', 'view')";
        }
        using var reader = cmd.ExecuteReader();
        while (reader.Read())
            _tables.Add(reader.GetString(0));
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    public void Start()
    {
        _listener.Start();
        _ = Task.Run(async () =>
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Serve(client));
            }
        });
    }

    public void Dispose() => _listener.Stop();

    private async Task Serve(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        using var db = new SqliteConnection(_connectionString);
        db.Open();
        try
        {
            while (true)
            {
                var (type, data) = await ReadMessage(stream);
                if (data == null)
                    return;
                var w = new TokenWriter();
                switch (type)
                {
                    case 0x12: PreLogin(w); break;
                    case 0x10: Login(w, data); break;
                    case 0x01: Execute(db, w, Encoding.Unicode.GetString(data, AllHeadersLength(data), data.Length - AllHeadersLength(data)), new(), false); break;
                    case 0x03: Rpc(db, w, data); break;
                    // An attention message is answered at once with a DONE carrying the attention
                    // flag. Each message is answered in full before the next one is read, so
                    // nothing is cancelled here, whereas SQL Server stops the request that is
                    // running.
                    case 0x06: w.Done(0xFD, 0x20, 0, 0); break;
                    default: w.Error($"Unsupported TDS message type 0x{type:X2}."); w.Done(0xFD, 0x02, 0, 0); break;
                }
                await Send(stream, w.ToArray());
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
    }

    private static async Task<(byte, byte[]?)> ReadMessage(NetworkStream stream)
    {
        var header = new byte[8];
        var body = new MemoryStream();
        byte type = 0;
        while (true)
        {
            if (!await ReadExactly(stream, header))
                return (0, null);
            type = header[0];
            var payload = new byte[((header[2] << 8) | header[3]) - 8];
            if (!await ReadExactly(stream, payload))
                return (0, null);
            body.Write(payload);
            if ((header[1] & 0x01) != 0)
                return (type, body.ToArray());
        }
    }

    private static async Task<bool> ReadExactly(NetworkStream stream, byte[] buffer)
    {
        try { await stream.ReadExactlyAsync(buffer); return true; }
        catch (EndOfStreamException) { return false; }
    }

    private static async Task Send(NetworkStream stream, byte[] data)
    {
        byte packetId = 1;
        var offset = 0;
        do
        {
            var size = Math.Min(PacketSize - 8, data.Length - offset);
            var last = offset + size == data.Length;
            var packet = new byte[size + 8];
            packet[0] = 0x04;
            packet[1] = (byte)(last ? 0x01 : 0x00);
            packet[2] = (byte)((size + 8) >> 8);
            packet[3] = (byte)(size + 8);
            packet[6] = packetId++;
            Array.Copy(data, offset, packet, 8, size);
            await stream.WriteAsync(packet);
            offset += size;
        } while (offset < data.Length);
    }

    private static int AllHeadersLength(byte[] data) => BitConverter.ToInt32(data, 0);

    private static void PreLogin(TokenWriter w)
    {
        // VERSION, ENCRYPTION (not supported), INSTOPT, MARS; 4 options of 5 bytes and the terminator.
        byte[][] values = { new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
        byte[] tokens = { 0, 1, 2, 4 };
        var offset = tokens.Length * 5 + 1;
        for (var i = 0; i < tokens.Length; i++)
        {
            w.Byte(tokens[i]);
            w.Byte((byte)(offset >> 8)); w.Byte((byte)offset);
            w.Byte(0); w.Byte((byte)values[i].Length);
            offset += values[i].Length;
        }
        w.Byte(0xFF);
        foreach (var value in values)
            w.Bytes(value);
    }

    /// <summary>
    /// Any login succeeds here. The user name and password are never read, and the requested
    /// database is echoed back as the current one without checking that it exists. SQL Server
    /// rejects bad credentials or an unknown database.
    /// </summary>
    private static void Login(TokenWriter w, byte[] data)
    {
        var database = Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, 68), BitConverter.ToUInt16(data, 70) * 2);
        w.EnvChange(1, TokenWriter.BVarChar(database), TokenWriter.BVarChar(""));
        w.EnvChange(7, [5, .. Collation], [0]);
        // The packet size is fixed at 4096 whatever the client asked for in its login, unlike SQL
        // Server, which normally takes the size the client requests.
        w.EnvChange(4, TokenWriter.BVarChar(PacketSize.ToString()), TokenWriter.BVarChar(PacketSize.ToString()));
        var ack = new TokenWriter();
        ack.Byte(1);
        ack.Bytes([0x74, 0x00, 0x00, 0x04]);
        ack.Bytes(TokenWriter.BVarChar("Microsoft SQL Server"));
        ack.Bytes([16, 0, 0x07, 0xD0]);
        w.Token(0xAD, ack.ToArray());
        w.Done(0xFD, 0, 0, 0);
    }

    private void Rpc(SqliteConnection db, TokenWriter w, byte[] data)
    {
        var pos = AllHeadersLength(data);
        var nameLength = BitConverter.ToUInt16(data, pos);
        pos += 2;
        string procedure;
        if (nameLength == 0xFFFF)
        {
            procedure = BitConverter.ToUInt16(data, pos) == 10 ? "sp_executesql" : $"#{BitConverter.ToUInt16(data, pos)}";
            pos += 2;
        }
        else
        {
            procedure = Encoding.Unicode.GetString(data, pos, nameLength * 2);
            pos += nameLength * 2;
        }
        pos += 2;

        var values = new List<(string Name, object Value)>();
        string? missing = null;
        try
        {
            while (pos < data.Length && data[pos] != 0xFF && data[pos] != 0x80)
            {
                var name = Encoding.Unicode.GetString(data, pos + 1, data[pos] * 2);
                pos += 1 + data[pos] * 2;
                // fDefaultValue: the caller left the value out.
                if ((data[pos++] & 0x02) != 0)
                    missing ??= name;
                values.Add((name, ReadValue(data, ref pos)));
            }
        }
        catch (Exception ex)
        {
            w.Error($"Bad RPC parameter: {ex.Message}");
            w.Done(0xFE, 0x02, 0, 0);
            return;
        }

        // Only sp_executesql is run. Any other procedure name gets error 2812 here, including
        // stored procedures that SQL Server would run.
        if (!procedure.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) || values.Count == 0 || values[0].Value is not string statement)
        {
            w.Error($"Could not find stored procedure '{procedure}'.", 2812);
            w.Done(0xFE, 0x02, 0, 0);
            return;
        }
        if (missing != null)
        {
            w.Error($"The parameterized query expects the parameter '{missing}', which was not supplied.", 8178);
            w.Done(0xFE, 0x02, 0, 0);
            return;
        }
        // The first value is the statement and the second is its parameter declaration list. That
        // list is skipped unchecked, and the rest are bound by name to the SQLite command, whereas
        // SQL Server checks the parameters against the declarations.
        Execute(db, w, statement, values.Skip(2).ToList(), true);
    }

    /// <summary>
    /// Reads one TYPE_INFO and its value (RPC parameter form).
    /// </summary>
    private static object ReadValue(byte[] d, ref int pos)
    {
        var type = d[pos++];
        int length;
        switch (type)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: // INTN, BITN, FLTN, DATETIMN, GUID
                pos++;
                length = d[pos++];
                var span = d.AsSpan(pos, length);
                pos += length;
                if (length == 0)
                    return DBNull.Value;
                return type switch
                {
                    0x26 => length switch { 1 => (long)span[0], 2 => BitConverter.ToInt16(span), 4 => BitConverter.ToInt32(span), _ => BitConverter.ToInt64(span) },
                    0x68 => span[0] != 0 ? 1L : 0L,
                    0x6D => length == 4 ? BitConverter.ToSingle(span) : BitConverter.ToDouble(span),
                    0x6F => length == 4
                        ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(span)).AddMinutes(BitConverter.ToUInt16(span[2..]))
                        : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(span)).AddTicks((long)Math.Round(BitConverter.ToUInt32(span[4..]) * TimeSpan.TicksPerSecond / 300.0)),
                    _ => new Guid(span)
                };
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                pos++;
                var scale = d[pos + 1];
                pos += 2;
                length = d[pos++];
                if (length == 0)
                    return DBNull.Value;
                var magnitude = new System.Numerics.BigInteger(d.AsSpan(pos + 1, length - 1), isUnsigned: true);
                var number = (double)magnitude / Math.Pow(10, scale) * (d[pos] == 0 ? -1 : 1);
                pos += length;
                return number;
            case 0x28: case 0x2A: // DATEN, DATETIME2N
                var timeScale = type == 0x2A ? d[pos++] : 0;
                length = d[pos++];
                if (length == 0)
                    return DBNull.Value;
                var timeLength = length - 3;
                long time = 0;
                for (var i = timeLength - 1; i >= 0; i--)
                    time = (time << 8) | d[pos + i];
                var days = d[pos + timeLength] | (d[pos + timeLength + 1] << 8) | (d[pos + timeLength + 2] << 16);
                pos += length;
                return new DateTime(1, 1, 1).AddDays(days).AddTicks(time * (long)Math.Pow(10, 7 - timeScale));
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: // n/var char, var binary
                var maxLength = BitConverter.ToUInt16(d, pos);
                pos += 2;
                var isText = type != 0xA5 && type != 0xAD;
                if (isText)
                    pos += 5;
                byte[]? bytes;
                if (maxLength == 0xFFFF)
                {
                    // PLP: total length, then chunks up to a zero-length one.
                    var total = BitConverter.ToUInt64(d, pos);
                    pos += 8;
                    if (total == ulong.MaxValue)
                        bytes = null;
                    else
                    {
                        var chunks = new MemoryStream();
                        for (var chunk = BitConverter.ToInt32(d, pos); chunk != 0; chunk = BitConverter.ToInt32(d, pos))
                        {
                            chunks.Write(d, pos + 4, chunk);
                            pos += 4 + chunk;
                        }
                        pos += 4;
                        bytes = chunks.ToArray();
                    }
                }
                else
                {
                    length = BitConverter.ToUInt16(d, pos);
                    pos += 2;
                    bytes = length == 0xFFFF ? null : d[pos..(pos + length)];
                    if (bytes != null)
                        pos += length;
                }
                return Decode(type, bytes);
            case 0x63: case 0x23: case 0x22: // NTEXT, TEXT, IMAGE
                pos += 4 + (type == 0x22 ? 0 : 5);
                length = BitConverter.ToInt32(d, pos);
                pos += 4;
                var data = length < 0 ? null : d[pos..(pos + length)];
                pos += Math.Max(length, 0);
                return Decode(type, data);
            default:
                throw new NotSupportedException($"type 0x{type:X2}");
        }
    }

    private static object Decode(byte type, byte[]? bytes)
    {
        if (bytes == null)
            return DBNull.Value;
        return type switch
        {
            0xE7 or 0xEF or 0x63 => Encoding.Unicode.GetString(bytes),
            0xA7 or 0xAF or 0x23 => Encoding.Latin1.GetString(bytes),
            _ => bytes
        };
    }

    /// <summary>
    /// Runs the statement on SQLite and writes its result sets, or an ERROR token.
    /// </summary>
    private void Execute(SqliteConnection db, TokenWriter w, string sql, List<(string Name, object Value)> parameters, bool rpc)
    {
        var error = false;
        long affected = -1;
        try
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = SqlRewriter.Rewrite(sql, _tables);
            foreach (var (name, value) in parameters)
            {
                cmd.Parameters.AddWithValue(name, value switch
                {
                    DateTime date => date.ToString("yyyy-MM-dd HH:mm:ss.FFF", CultureInfo.InvariantCulture),
                    Guid guid => guid.ToString(),
                    _ => value
                });
            }
            using var reader = cmd.ExecuteReader();
            do
            {
                if (reader.FieldCount > 0)
                {
                    var declared = Enumerable.Range(0, reader.FieldCount)
                        .Select(i => SQLitePCL.raw.sqlite3_column_decltype(reader.Handle, i).utf8_to_string()?.ToUpperInvariant()).ToList();
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    w.Bytes(ResultSet(reader, declared, rows));
                    w.Done(rpc ? (byte)0xFF : (byte)0xFD, 0x11, 0xC1, rows.Count);
                }
            } while (reader.NextResult());
            affected = reader.RecordsAffected;
        }
        catch (Exception ex)
        {
            // Every failure, SQLite syntax errors included, is reported with the SQLite message
            // text as error 50000 at severity 16, not with SQL Server's own error numbers.
            w.Error(ex.Message);
            error = true;
        }

        var status = (ushort)((error ? 0x02 : 0) | (affected >= 0 ? 0x10 : 0));
        if (rpc)
        {
            w.Byte(0x79);
            w.Int(error ? -6 : 0);
            w.Done(0xFE, status, 0xE0, Math.Max(affected, 0));
        }
        else
            w.Done(0xFD, status, 0, Math.Max(affected, 0));
    }

    /// <summary>
    /// Result columns are narrowed to these seven wire types. Bit columns come back as int, decimal
    /// and numeric as float, and all text as nvarchar(max), so readers see different column types
    /// than SQL Server would send.
    /// </summary>
    private enum ColumnType { Int, BigInt, Float, DateTime, Guid, NVarChar, VarBinary }

    /// <summary>
    /// COLMETADATA and ROW tokens; the SQL Server type comes from the declared column type, or for
    /// expressions from the values.
    /// </summary>
    private static byte[] ResultSet(SqliteDataReader reader, List<string?> declared, List<object[]> rows)
    {
        var w = new TokenWriter();
        var types = new ColumnType[reader.FieldCount];
        w.Byte(0x81);
        w.UShort((ushort)types.Length);
        for (var i = 0; i < types.Length; i++)
        {
            var values = rows.Select(r => r[i]).Where(v => v is not DBNull).ToList();
            types[i] = ColumnTypeOf(declared[i], values);
            w.Int(0);
            w.UShort(0x0001);
            switch (types[i])
            {
                case ColumnType.Int: w.Bytes([0x26, 4]); break;
                case ColumnType.BigInt: w.Bytes([0x26, 8]); break;
                case ColumnType.Float: w.Bytes([0x6D, 8]); break;
                case ColumnType.DateTime: w.Bytes([0x6F, 8]); break;
                case ColumnType.Guid: w.Bytes([0x24, 16]); break;
                case ColumnType.NVarChar: w.Bytes([0xE7, 0xFF, 0xFF, .. Collation]); break;
                default: w.Bytes([0xA5, 0xFF, 0xFF]); break;
            }
            w.Bytes(TokenWriter.BVarChar(reader.GetName(i)));
        }

        foreach (var row in rows)
        {
            w.Byte(0xD1);
            for (var i = 0; i < types.Length; i++)
            {
                var value = row[i];
                if (value is DBNull)
                {
                    if (types[i] is ColumnType.NVarChar or ColumnType.VarBinary)
                        w.Bytes(BitConverter.GetBytes(ulong.MaxValue));
                    else
                        w.Byte(0);
                    continue;
                }
                switch (types[i])
                {
                    case ColumnType.Int: w.Byte(4); w.Int(Convert.ToInt32(value, CultureInfo.InvariantCulture)); break;
                    case ColumnType.BigInt: w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToInt64(value, CultureInfo.InvariantCulture))); break;
                    case ColumnType.Float: w.Byte(8); w.Bytes(BitConverter.GetBytes(Convert.ToDouble(value, CultureInfo.InvariantCulture))); break;
                    case ColumnType.DateTime:
                        var date = DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture)!, CultureInfo.InvariantCulture);
                        w.Byte(8);
                        w.Int((date.Date - new DateTime(1900, 1, 1)).Days);
                        w.Int((int)Math.Min(Math.Round(date.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond), 300 * 86400 - 1));
                        break;
                    case ColumnType.Guid:
                        w.Byte(16);
                        w.Bytes(value is byte[] raw ? raw : Guid.Parse((string)value).ToByteArray());
                        break;
                    default:
                        var bytes = value as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture)!);
                        w.Bytes(BitConverter.GetBytes((ulong)bytes.Length));
                        if (bytes.Length > 0)
                        {
                            w.Int(bytes.Length);
                            w.Bytes(bytes);
                        }
                        w.Int(0);
                        break;
                }
            }
        }
        return w.ToArray();
    }

    private static ColumnType ColumnTypeOf(string? declared, List<object> values)
    {
        var integer = values.All(v => v is not long l || l is >= int.MinValue and <= int.MaxValue) ? ColumnType.Int : ColumnType.BigInt;
        if (declared != null)
        {
            if (declared.Contains("UNIQUEIDENTIFIER")) return ColumnType.Guid;
            if (declared.Contains("DATE") || declared.Contains("TIME")) return ColumnType.DateTime;
            if (declared.Contains("BIGINT")) return ColumnType.BigInt;
            if (declared.Contains("INT") || declared.Contains("BIT")) return integer;
            if (declared.Contains("CHAR") || declared.Contains("TEXT")) return ColumnType.NVarChar;
            if (declared.Contains("BINARY") || declared.Contains("IMAGE") || declared.Contains("BLOB")) return ColumnType.VarBinary;
            if (declared.Contains("REAL") || declared.Contains("FLOA") || declared.Contains("DOUB") || declared.Contains("DECIMAL") || declared.Contains("NUMERIC")) return ColumnType.Float;
        }
        return values.FirstOrDefault() switch
        {
            long => integer,
            double => ColumnType.Float,
            byte[] => ColumnType.VarBinary,
            string when values.All(v => v is string s && DateText.IsMatch(s)) => ColumnType.DateTime,
            _ => ColumnType.NVarChar
        };
    }

    private sealed class TokenWriter
    {
        private readonly MemoryStream _stream = new();

        public void Byte(byte value) => _stream.WriteByte(value);
        public void Bytes(byte[] value) => _stream.Write(value);
        public void UShort(ushort value) => _stream.Write(BitConverter.GetBytes(value));
        public void Int(int value) => _stream.Write(BitConverter.GetBytes(value));
        public byte[] ToArray() => _stream.ToArray();

        public static byte[] BVarChar(string value) => [(byte)value.Length, .. Encoding.Unicode.GetBytes(value)];

        public void Token(byte token, byte[] body)
        {
            Byte(token);
            UShort((ushort)body.Length);
            Bytes(body);
        }

        public void EnvChange(byte type, byte[] newValue, byte[] oldValue) => Token(0xE3, [type, .. newValue, .. oldValue]);

        public void Done(byte token, ushort status, ushort command, long count)
        {
            Byte(token);
            UShort(status);
            UShort(command);
            Bytes(BitConverter.GetBytes(count));
        }

        public void Error(string message, int number = 50000)
        {
            var body = new TokenWriter();
            body.Int(number);
            body.Byte(1);
            body.Byte(16);
            body.UShort((ushort)message.Length);
            body.Bytes(Encoding.Unicode.GetBytes(message));
            body.Bytes(BVarChar("SqlServer"));
            body.Bytes(BVarChar(""));
            body.Int(1);
            Token(0xAA, body.ToArray());
        }
    }
}
