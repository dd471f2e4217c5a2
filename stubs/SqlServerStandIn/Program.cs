// SQL Server stand-in (not SQL Server): listens on 127.0.0.1, speaks the part of the TDS protocol
// that System.Data.SqlClient sends under Mono, accepts any login, and hands each statement on to
// PostgreSQL after the rewrites Entity Framework's SQL needs there ([x] quoting, TOP (n), INSERT
// without INTO). Rows, row counts and errors are PostgreSQL's own.
// Usage: SqlServerStandIn PORT POSTGRES-CONNECTION-STRING
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;

var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{args[0]}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new TdsSession(client, args[1]).Run());
}

class TdsSession(TcpClient client, string postgres)
{
    const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;
    const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10;

    readonly Stream stream = client.GetStream();
    readonly NpgsqlConnection pg = new NpgsqlConnection(postgres);
    NpgsqlTransaction tx;
    long txId;
    int packetSize = 4096;

    public void Run()
    {
        try
        {
            using (client)
            using (pg)
            {
                pg.Open();
                while (Receive() is (byte type, byte status, byte[] data))
                {
                    // A pooled connection handed out again asks for a reset: nothing of the last
                    // user's transaction stays.
                    if ((status & 0x08) != 0) EndTransaction(false);
                    var reply = new BinaryWriter(new MemoryStream());
                    switch (type)
                    {
                        case 0x12: PreLogin(reply); break;
                        case 0x10: Login(reply, data); break;
                        case 0x01: Execute(reply, Encoding.Unicode.GetString(data, SkipHeaders(data), data.Length - SkipHeaders(data)), [], false); break;
                        case 0x03: Rpc(reply, data); break;
                        case 0x0E: TransactionManager(reply, data); break;
                        // An attention packet gets only the acknowledgement, status 0x20.
                        // Statements here run to the end before the next packet is read, so
                        // nothing is cancelled, unlike SQL Server, which stops the running batch.
                        case 0x06: WriteDone(reply, Done, 0x20, 0); break;
                        default: throw new InvalidDataException($"TDS packet type 0x{type:X2}");
                    }
                    Send(((MemoryStream)reply.BaseStream).ToArray());
                }
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine($"Session ended: {ex.Message}");
        }
    }

    (byte, byte, byte[])? Receive()
    {
        var message = new MemoryStream();
        var header = new byte[8];
        do
        {
            if (!ReadExactly(header)) return null;
            var body = new byte[(header[2] << 8 | header[3]) - 8];
            if (!ReadExactly(body)) return null;
            message.Write(body);
        } while ((header[1] & 0x01) == 0);
        return (header[0], header[1], message.ToArray());
    }

    bool ReadExactly(byte[] buffer)
    {
        try { stream.ReadExactly(buffer); return true; }
        catch (EndOfStreamException) { return false; }
    }

    void Send(byte[] payload)
    {
        byte packetId = 1;
        for (int offset = 0; ; offset += packetSize - 8)
        {
            int length = Math.Min(packetSize - 8, payload.Length - offset);
            bool last = offset + length >= payload.Length;
            stream.Write([0x04, (byte)(last ? 1 : 0), (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, packetId++, 0]);
            stream.Write(payload, offset, length);
            if (last) break;
        }
    }

    static int SkipHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

    static void PreLogin(BinaryWriter w)
    {
        // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID (empty), MARS (off).
        byte[][] options = [[12, 0, 0x07, 0xD0, 0, 0], [2], [0], [], [0]];
        int offset = options.Length * 5 + 1;
        for (byte token = 0; token < options.Length; token++)
        {
            w.Write([token, (byte)(offset >> 8), (byte)offset, 0, (byte)options[token].Length]);
            offset += options[token].Length;
        }
        w.Write((byte)0xFF);
        foreach (var option in options) w.Write(option);
    }

    void Login(BinaryWriter w, byte[] data)
    {
        packetSize = BitConverter.ToInt32(data, 8);
        var database = Encoding.Unicode.GetString(data, BitConverter.ToUInt16(data, 68), BitConverter.ToUInt16(data, 70) * 2);
        // Any requested database is reported as the current one, with master as the old one, and
        // nothing checks that it exists, unlike SQL Server, which refuses a login to an unknown
        // database.
        WriteEnvChange(w, 1, BVarChar(database), BVarChar("master"));
        WriteEnvChange(w, 7, BVarByte([0x09, 0x04, 0xD0, 0x00, 0x34]), BVarByte([]));
        var name = BVarChar("SQL Server stand-in");
        w.Write((byte)0xAD);
        w.Write((ushort)(1 + 4 + name.Length + 4));
        w.Write([1, 0x74, 0x00, 0x00, 0x04]);
        w.Write(name);
        w.Write([12, 0, 0x07, 0xD0]);
        WriteEnvChange(w, 4, BVarChar(packetSize.ToString()), BVarChar("4096"));
        WriteDone(w, Done, 0, 0);
    }

    void Rpc(BinaryWriter w, byte[] data)
    {
        var r = new BinaryReader(new MemoryStream(data, SkipHeaders(data), data.Length - SkipHeaders(data)));
        var nameLength = r.ReadUInt16();
        var isExecuteSql = nameLength == 0xFFFF ? r.ReadUInt16() == 10 : new string(r.ReadChars(nameLength)) == "sp_executesql";
        r.ReadUInt16();
        var values = new List<(string Name, object Value)>();
        while (r.BaseStream.Position < r.BaseStream.Length)
        {
            var name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
            r.ReadByte();
            values.Add((name, ReadValue(r)));
        }
        if (!isExecuteSql)
        {
            WriteError(w, "Only sp_executesql is served by the SQL Server stand-in.");
            WriteDone(w, DoneProc, DoneError, 0);
            return;
        }
        // The first two are the statement and its parameter declarations; the rest are the
        // parameters themselves.
        var parameters = values.Skip(2).Select(p => new NpgsqlParameter(p.Name.TrimStart('@'), p.Value)).ToArray();
        Execute(w, (string)values[0].Value, parameters, true);
    }

    static object ReadValue(BinaryReader r)
    {
        // NVARCHAR only, as SqlClient sends strings; a maximum of 0xFFFF means (MAX), sent in chunks.
        var type = r.ReadByte();
        if (type != 0xE7) throw new NotSupportedException($"Parameter type 0x{type:X2} is not served by the SQL Server stand-in.");
        var max = r.ReadUInt16();
        r.ReadBytes(5);
        if (max != 0xFFFF)
        {
            var size = r.ReadUInt16();
            return size == 0xFFFF ? DBNull.Value : Encoding.Unicode.GetString(r.ReadBytes(size));
        }
        if (r.ReadUInt64() == ulong.MaxValue) return DBNull.Value;
        var chunks = new MemoryStream();
        for (uint size; (size = r.ReadUInt32()) != 0;) chunks.Write(r.ReadBytes((int)size));
        return Encoding.Unicode.GetString(chunks.ToArray());
    }

    void Execute(BinaryWriter w, string sql, NpgsqlParameter[] parameters, bool rpc)
    {
        var statementDone = rpc ? DoneInProc : Done;
        try
        {
            using var command = new NpgsqlCommand(Rewrite(sql), pg, tx);
            command.Parameters.AddRange(parameters);
            using var reader = command.ExecuteReader();
            var tables = 0;
            do
            {
                if (reader.FieldCount == 0) continue;
                tables++;
                WriteColumns(w, reader);
                long rows = 0;
                for (; reader.Read(); rows++) WriteRow(w, reader);
                WriteDone(w, statementDone, DoneMore | DoneCount, rows, 0xC1);
            } while (reader.NextResult());
            reader.Close();
            if (tables == 0) WriteDone(w, statementDone, DoneMore | DoneCount, Math.Max(reader.RecordsAffected, 0));
        }
        catch (Exception ex) when (ex is NpgsqlException or NotSupportedException or InvalidOperationException)
        {
            WriteError(w, ex is PostgresException pe ? pe.MessageText : ex.Message);
            WriteDone(w, rpc ? DoneProc : Done, DoneError, 0);
            return;
        }
        if (rpc)
        {
            w.Write((byte)0x79);
            w.Write(0);
        }
        WriteDone(w, rpc ? DoneProc : Done, 0, 0);
    }

    static string Rewrite(string sql)
    {
        sql = Regex.Replace(sql, @"'(?:[^']|'')*'|\[([^\]]*)\]", m => m.Groups[1].Success ? $"\"{m.Groups[1].Value}\"" : m.Value);
        sql = Regex.Replace(sql, @"^(\s*)INSERT\s+(?!INTO\b)", "$1INSERT INTO ", RegexOptions.IgnoreCase);
        var top = Regex.Match(sql, @"^(\s*SELECT\s+)TOP\s*\(\s*(\d+)\s*\)", RegexOptions.IgnoreCase);
        if (top.Success) sql = top.Groups[1].Value + sql[top.Length..].TrimEnd() + " LIMIT " + top.Groups[2].Value;
        return sql;
    }

    void TransactionManager(BinaryWriter w, byte[] data)
    {
        // Only begin (5), commit (7) and rollback (8) are served. The isolation level and name
        // that a begin request carries are ignored, so PostgreSQL's default isolation applies. SQL
        // Server also serves promote and save requests and applies the requested level.
        var request = BitConverter.ToUInt16(data, SkipHeaders(data));
        var descriptor = BVarByte(BitConverter.GetBytes(request == 5 ? ++txId : txId));
        switch (request)
        {
            case 5:
                tx = pg.BeginTransaction();
                WriteEnvChange(w, 8, descriptor, BVarByte([]));
                break;
            case 7:
            case 8:
                EndTransaction(request == 7);
                WriteEnvChange(w, (byte)(request == 7 ? 9 : 10), BVarByte([]), descriptor);
                break;
            default:
                WriteError(w, $"Transaction manager request {request} is not served by the SQL Server stand-in.");
                WriteDone(w, Done, DoneError, 0);
                return;
        }
        WriteDone(w, Done, 0, 0);
    }

    void EndTransaction(bool commit)
    {
        if (tx == null) return;
        if (commit) tx.Commit(); else tx.Rollback();
        tx = null;
    }

    // Every column goes out as NVARCHAR text, which is what config.AppSettings holds.
    static void WriteColumns(BinaryWriter w, NpgsqlDataReader reader)
    {
        w.Write((byte)0x81);
        w.Write((ushort)reader.FieldCount);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            w.Write(0u);
            w.Write((ushort)0x0001);
            w.Write((byte)0xE7);
            w.Write((ushort)8000);
            w.Write([0x09, 0x04, 0xD0, 0x00, 0x34]);
            w.Write(BVarChar(reader.GetName(i)));
        }
    }

    static void WriteRow(BinaryWriter w, NpgsqlDataReader reader)
    {
        w.Write((byte)0xD1);
        for (int i = 0; i < reader.FieldCount; i++)
        {
            var text = reader.IsDBNull(i) ? null : Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture));
            w.Write((ushort)(text?.Length ?? 0xFFFF));
            if (text != null) w.Write(text);
        }
    }

    static void WriteDone(BinaryWriter w, byte token, ushort status, long rows, ushort command = 0)
    {
        w.Write(token);
        w.Write(status);
        w.Write(command);
        w.Write(rows);
    }

    static void WriteError(BinaryWriter w, string message)
    {
        var server = BVarChar("stand-in");
        w.Write((byte)0xAA);
        w.Write((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + server.Length + 1 + 4));
        w.Write(50000);
        w.Write((byte)1);
        w.Write((byte)16);
        w.Write((ushort)message.Length);
        w.Write(Encoding.Unicode.GetBytes(message));
        w.Write(server);
        w.Write((byte)0);
        w.Write(1);
    }

    static void WriteEnvChange(BinaryWriter w, byte type, byte[] newValue, byte[] oldValue)
    {
        w.Write((byte)0xE3);
        w.Write((ushort)(1 + newValue.Length + oldValue.Length));
        w.Write(type);
        w.Write(newValue);
        w.Write(oldValue);
    }

    static byte[] BVarChar(string text) => [(byte)text.Length, .. Encoding.Unicode.GetBytes(text)];

    static byte[] BVarByte(byte[] bytes) => [(byte)bytes.Length, .. bytes];
}
