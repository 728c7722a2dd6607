// TDS 7.4 wire format for the SQL Server stand-in (see Program.cs), written from the public MS-TDS specification:
// packets, the tokens the server sends, the column types it sends and the parameter types SqlClient sends.
using System.Buffers.Binary;
using System.Globalization;
using System.Numerics;
using System.Text;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>
/// Speaks the server side of the TDS wire format, turning PostgreSQL results and SQL Server client
/// requests into each other. PacketIO splits outgoing payloads into packets and joins incoming
/// packets into one Message per session, adding SMP frames when Mars is set. Rd reads little-endian
/// fields from a joined message body. Out builds one reply token stream and holds each DONE token
/// back so that the last one goes out as final. TdsTypes maps PostgreSQL column types and values to
/// TDS column metadata and rows, and turns RPC parameters into .NET values with an NpgsqlDbType to
/// bind them as.
/// </summary>
static class Pkt
{
    public const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Attention = 0x06, Tm = 0x0E, Login7 = 0x10, Prelogin = 0x12;
}

/// <summary>One client message (all its packets joined).</summary>
sealed record Message(byte Type, byte Status, byte[] Data, ushort Sid = 0);

/// <summary>
/// TDS packets of one connection. With MARS (MultipleActiveResultSets=True) each packet after the login travels in an
/// SMP frame (MS-TDS 2.2.1.2 / MC-SMP): 16 bytes of SMID 0x53, flags (SYN 1, ACK 2, FIN 4, DATA 8), session id,
/// length, sequence number and window; a message belongs to the session it came on and its reply goes back on it.
/// </summary>
sealed class PacketIO
{
    readonly Stream s;
    public int PacketSize = 4096;
    public bool Mars;
    byte packetId;
    readonly Dictionary<ushort, (byte type, byte status, MemoryStream body)> partial = new();
    readonly Dictionary<ushort, (uint sent, uint received)> smp = new();
    public PacketIO(Stream stream) { s = stream; }

    public Message? Read()
    {
        var hdr = new byte[8];
        while (true)
        {
            ushort sid = 0;
            if (Mars && (sid = ReadFrame()) == 0xFFFF) return null;
            if (!ReadExact(hdr, 8)) return null;
            int len = BinaryPrimitives.ReadUInt16BigEndian(hdr.AsSpan(2));
            var buf = new byte[Math.Max(0, len - 8)];
            if (!ReadExact(buf, buf.Length)) return null;
            if (!partial.TryGetValue(sid, out var m)) partial[sid] = m = (hdr[0], hdr[1], new MemoryStream());
            m.body.Write(buf);
            if ((hdr[1] & 0x01) != 0) { partial.Remove(sid); return new Message(m.type, m.status, m.body.ToArray(), sid); }
        }
    }

    /// <summary>Reads SMP frames up to the next DATA frame and gives back its session (0xFFFF at the end of the stream).</summary>
    ushort ReadFrame()
    {
        var h = new byte[16];
        while (true)
        {
            if (!ReadExact(h, 16)) return 0xFFFF;
            ushort sid = BinaryPrimitives.ReadUInt16LittleEndian(h.AsSpan(2));
            uint seq = BinaryPrimitives.ReadUInt32LittleEndian(h.AsSpan(8));
            lock (this)
            {
                if ((h[1] & 0x05) != 0) smp[sid] = (0, seq);         // SYN opens the session, FIN ends it
                if ((h[1] & 0x08) == 0) continue;
                smp[sid] = (smp.GetValueOrDefault(sid).sent, seq);
                Frame(s, 0x02, sid, 0);                               // ACK: the client may send 4 more packets
                s.Flush();
            }
            return sid;
        }
    }

    void Frame(Stream to, byte flags, ushort sid, int length)
    {
        var (sent, received) = smp.GetValueOrDefault(sid);
        if (flags == 0x08) smp[sid] = (++sent, received);
        var h = new byte[16];
        h[0] = 0x53; h[1] = flags;
        BinaryPrimitives.WriteUInt16LittleEndian(h.AsSpan(2), sid);
        BinaryPrimitives.WriteUInt32LittleEndian(h.AsSpan(4), (uint)(16 + length));
        BinaryPrimitives.WriteUInt32LittleEndian(h.AsSpan(8), sent);
        BinaryPrimitives.WriteUInt32LittleEndian(h.AsSpan(12), received + 4);
        to.Write(h);
    }

    bool ReadExact(byte[] b, int n)
    {
        int o = 0;
        while (o < n) { int r = s.Read(b, o, n - o); if (r <= 0) return false; o += r; }
        return true;
    }

    public void Write(byte type, byte[] payload, ushort sid = 0)
    {
        lock (this)
        {
            int max = PacketSize - 8, off = 0;
            var buf = new MemoryStream();
            do
            {
                int n = Math.Min(max, payload.Length - off);
                bool last = off + n >= payload.Length;
                var hdr = new byte[8];
                hdr[0] = type; hdr[1] = (byte)(last ? 1 : 0);
                BinaryPrimitives.WriteUInt16BigEndian(hdr.AsSpan(2), (ushort)(n + 8));
                hdr[6] = ++packetId;
                if (Mars) Frame(buf, 0x08, sid, n + 8);
                buf.Write(hdr); buf.Write(payload, off, n);
                off += n;
            } while (off < payload.Length);
            s.Write(buf.GetBuffer(), 0, (int)buf.Length);
            s.Flush();
        }
    }
}

/// <summary>Little-endian reader over a message body.</summary>
sealed class Rd
{
    public readonly byte[] B; public int P;
    public Rd(byte[] b, int p = 0) { B = b; P = p; }
    public bool End => P >= B.Length;
    public byte U8() => B[P++];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(B.AsSpan(P)); P += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(B.AsSpan(P)); P += 4; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(B.AsSpan(P)); P += 4; return v; }
    public ulong U64() { var v = BinaryPrimitives.ReadUInt64LittleEndian(B.AsSpan(P)); P += 8; return v; }
    public byte[] Bytes(int n) { var r = B.AsSpan(P, n).ToArray(); P += n; return r; }
    public string UStr(int chars) { var r = Encoding.Unicode.GetString(B, P, chars * 2); P += chars * 2; return r; }
    public string BVarChar() => UStr(U8());
    public string UsVarChar() => UStr(U16());
    public void SkipAllHeaders() { if (B.Length - P >= 4) { int total = BinaryPrimitives.ReadInt32LittleEndian(B.AsSpan(P)); if (total >= 4 && total <= B.Length - P) P += total; } }
}

/// <summary>Token stream writer for one reply; DONE tokens are held back one step so the last one goes out as final.</summary>
sealed class Out
{
    public readonly MemoryStream Ms = new();
    readonly BinaryWriter w;
    (byte tok, ushort status, ushort cmd, long count)? pending;
    public Out() { w = new BinaryWriter(Ms, Encoding.Unicode); }
    public BinaryWriter W { get { FlushPending(); return w; } }

    public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
    public const byte TDone = 0xFD, TDoneProc = 0xFE, TDoneInProc = 0xFF;

    void FlushPending()
    {
        if (pending is not { } d) return;
        pending = null;
        WriteDone(d.tok, (ushort)(d.status | DoneMore), d.cmd, d.count);
    }
    void WriteDone(byte tok, ushort status, ushort cmd, long count) { w.Write(tok); w.Write(status); w.Write(cmd); w.Write(count); }
    public void Done(byte tok, ushort status, ushort cmd, long count) { FlushPending(); pending = (tok, status, cmd, count); }
    public bool HasPending => pending != null;
    /// <summary>Writes the held-back DONE as the final one (or a plain final DONE of the given kind).</summary>
    public byte[] Finish(byte finalTok = TDone, ushort extra = 0)
    {
        if (pending is { } d && d.tok == finalTok) { pending = null; WriteDone(d.tok, (ushort)(d.status | extra), d.cmd, d.count); }
        else { FlushPending(); WriteDone(finalTok, extra, 0, 0); }
        return Ms.ToArray();
    }

    public void BVarChar(string s) { var ww = W; ww.Write((byte)s.Length); ww.Write(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { var ww = W; ww.Write((ushort)s.Length); ww.Write(Encoding.Unicode.GetBytes(s)); }

    public void EnvChange(byte type, string newV, string oldV)
    {
        var nb = Encoding.Unicode.GetBytes(newV); var ob = Encoding.Unicode.GetBytes(oldV);
        var ww = W; ww.Write((byte)0xE3); ww.Write((ushort)(1 + 1 + nb.Length + 1 + ob.Length)); ww.Write(type);
        ww.Write((byte)newV.Length); ww.Write(nb); ww.Write((byte)oldV.Length); ww.Write(ob);
    }
    public void EnvChangeBytes(byte type, byte[] newV, byte[] oldV)
    {
        var ww = W; ww.Write((byte)0xE3); ww.Write((ushort)(1 + 1 + newV.Length + 1 + oldV.Length)); ww.Write(type);
        ww.Write((byte)newV.Length); ww.Write(newV); ww.Write((byte)oldV.Length); ww.Write(oldV);
    }

    public void Message(bool error, int number, byte state, byte cls, string text, string server, int line)
    {
        if (text.Length > 4000) text = text[..4000];
        var ww = W;
        ww.Write(error ? (byte)0xAA : (byte)0xAB);
        ww.Write((ushort)(4 + 1 + 1 + 2 + text.Length * 2 + 1 + server.Length * 2 + 1 + 4));
        ww.Write(number); ww.Write(state); ww.Write(cls);
        ww.Write((ushort)text.Length); ww.Write(Encoding.Unicode.GetBytes(text));
        ww.Write((byte)server.Length); ww.Write(Encoding.Unicode.GetBytes(server));
        ww.Write((byte)0); ww.Write(line);
    }
}

// ---------------- result columns ----------------
enum CT { Int2, Int4, Int8, Bit, Dec, F4, F8, DateTime, DateTime2, Date, Time, Guid, NVar, NVarMax, VarBinMax }

sealed class Col
{
    public string Name = ""; public CT T; public byte Prec = 38, Scale;
}

static class TdsTypes
{
    /// <summary>
    /// Every string column carries this one fixed collation, whereas SQL Server reports each
    /// column's own collation.
    /// </summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime Base1900 = new(1900, 1, 1), Min1753 = new(1753, 1, 1);

    /// <summary>Chooses the SQL Server type of a column from PostgreSQL's type name and the values it holds.</summary>
    public static Col Choose(string name, string pgType, List<object?[]> rows, int i)
    {
        var c = new Col { Name = name };
        string t = pgType.ToLowerInvariant();
        int paren = t.IndexOf('(');
        string bare = paren >= 0 ? t[..paren].Trim() + (t.Contains(" without") ? " without time zone" : t.Contains(" with time") ? " with time zone" : "") : t;
        switch (bare)
        {
            case "smallint": c.T = CT.Int2; break;
            case "integer": c.T = CT.Int4; break;
            case "bigint": case "oid": c.T = CT.Int8; break;
            case "boolean": c.T = CT.Bit; break;
            case "real": c.T = CT.F4; break;
            case "double precision": c.T = CT.F8; break;
            case "numeric": case "money":
                c.T = CT.Dec;
                if (paren >= 0 && bare == "numeric")
                {
                    var ps = t[(paren + 1)..t.IndexOf(')')].Split(',');
                    c.Prec = (byte)Math.Min(38, int.Parse(ps[0].Trim()));
                    c.Scale = (byte)(ps.Length > 1 ? int.Parse(ps[1].Trim()) : 0);
                }
                else
                {
                    int scale = 0, intDigits = 1;
                    foreach (var r in rows)
                        if (r[i] is decimal d)
                        {
                            scale = Math.Max(scale, d.Scale);
                            intDigits = Math.Max(intDigits, decimal.Truncate(Math.Abs(d)).ToString(CultureInfo.InvariantCulture).Length);
                        }
                    c.Prec = 38; c.Scale = (byte)Math.Min(scale, 38 - intDigits);
                }
                break;
            case "timestamp without time zone": case "timestamp with time zone": case "timestamp": case "timestamptz":
                // The type here is picked from the PostgreSQL type and the values in the rows. The
                // same query can therefore give datetime for one result and datetime2 for another,
                // whereas SQL Server reports the column's declared type.
                c.T = rows.All(r => r[i] is not DateTime d || (d >= Min1753)) ? CT.DateTime : CT.DateTime2; break;
            case "date": c.T = CT.Date; break;
            case "time without time zone": case "time": c.T = CT.Time; break;
            case "uuid": c.T = CT.Guid; break;
            case "bytea": c.T = CT.VarBinMax; break;
            default:
                c.T = rows.Any(r => r[i] is string s && s.Length > 4000) ? CT.NVarMax : CT.NVar; break;
        }
        return c;
    }

    public static void WriteTypeInfo(BinaryWriter w, Col c)
    {
        switch (c.T)
        {
            case CT.Int2: w.Write((byte)0x26); w.Write((byte)2); break;
            case CT.Int4: w.Write((byte)0x26); w.Write((byte)4); break;
            case CT.Int8: w.Write((byte)0x26); w.Write((byte)8); break;
            case CT.Bit: w.Write((byte)0x68); w.Write((byte)1); break;
            case CT.F4: w.Write((byte)0x6D); w.Write((byte)4); break;
            case CT.F8: w.Write((byte)0x6D); w.Write((byte)8); break;
            // Every decimal is announced at the 17-byte maximum length, whatever its precision.
            // SQL Server sizes DECIMALN to 5, 9, 13 or 17 bytes by precision.
            case CT.Dec: w.Write((byte)0x6A); w.Write((byte)17); w.Write(c.Prec); w.Write(c.Scale); break;
            case CT.DateTime: w.Write((byte)0x6F); w.Write((byte)8); break;
            case CT.DateTime2: w.Write((byte)0x2A); w.Write((byte)7); break;
            case CT.Date: w.Write((byte)0x28); break;
            case CT.Time: w.Write((byte)0x29); w.Write((byte)7); break;
            case CT.Guid: w.Write((byte)0x24); w.Write((byte)16); break;
            // Every non-max string column is announced as 8000 bytes long. SQL Server reports the
            // column's declared length instead.
            case CT.NVar: w.Write((byte)0xE7); w.Write((ushort)8000); w.Write(Collation); break;
            case CT.NVarMax: w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(Collation); break;
            case CT.VarBinMax: w.Write((byte)0xA5); w.Write((ushort)0xFFFF); break;
        }
    }

    public static void WriteColMetadata(Out o, List<Col> cols)
    {
        var w = o.W;
        w.Write((byte)0x81); w.Write((ushort)cols.Count);
        foreach (var c in cols)
        {
            w.Write(0u);                 // UserType
            w.Write((ushort)0x0009);     // nullable, updateable: unknown
            WriteTypeInfo(w, c);
            var name = c.Name.Length > 128 ? c.Name[..128] : c.Name;
            w.Write((byte)name.Length); w.Write(Encoding.Unicode.GetBytes(name));
        }
    }

    public static void WriteRow(Out o, List<Col> cols, object?[] row)
    {
        var w = o.W;
        w.Write((byte)0xD1);
        for (int i = 0; i < cols.Count; i++) WriteValue(w, cols[i], row[i]);
    }

    public static void WriteValue(BinaryWriter w, Col c, object? v)
    {
        bool nul = v == null || v is DBNull;
        switch (c.T)
        {
            case CT.Int2: if (nul) w.Write((byte)0); else { w.Write((byte)2); w.Write(Convert.ToInt16(v)); } break;
            case CT.Int4: if (nul) w.Write((byte)0); else { w.Write((byte)4); w.Write(Convert.ToInt32(v)); } break;
            case CT.Int8: if (nul) w.Write((byte)0); else { w.Write((byte)8); w.Write(Convert.ToInt64(v)); } break;
            case CT.Bit: if (nul) w.Write((byte)0); else { w.Write((byte)1); w.Write((byte)(ToBool(v!) ? 1 : 0)); } break;
            case CT.F4: if (nul) w.Write((byte)0); else { w.Write((byte)4); w.Write(Convert.ToSingle(v)); } break;
            case CT.F8: if (nul) w.Write((byte)0); else { w.Write((byte)8); w.Write(Convert.ToDouble(v)); } break;
            case CT.Dec:
                if (nul) { w.Write((byte)0); break; }
                {
                    decimal d = Math.Round(Convert.ToDecimal(v), c.Scale, MidpointRounding.AwayFromZero);
                    var unscaled = BigInteger.Parse(Math.Abs(d).ToString("F" + c.Scale, CultureInfo.InvariantCulture).Replace(".", ""));
                    var bytes = new byte[16];
                    unscaled.TryWriteBytes(bytes, out _, isUnsigned: true);
                    w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(bytes);
                }
                break;
            case CT.DateTime:
                if (nul) { w.Write((byte)0); break; }
                {
                    var dt = ToDateTime(v!);
                    int days = (dt.Date - Base1900).Days;
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (ticks >= 25920000) { days++; ticks = 0; }
                    w.Write((byte)8); w.Write(days); w.Write((uint)ticks);
                }
                break;
            case CT.DateTime2:
                if (nul) { w.Write((byte)0); break; }
                { var dt = ToDateTime(v!); w.Write((byte)8); Write5(w, dt.TimeOfDay.Ticks); Write3(w, dt.Date.Ticks / TimeSpan.TicksPerDay); }
                break;
            case CT.Date:
                if (nul) { w.Write((byte)0); break; }
                { var dt = ToDateTime(v!); w.Write((byte)3); Write3(w, dt.Date.Ticks / TimeSpan.TicksPerDay); }
                break;
            case CT.Time:
                if (nul) { w.Write((byte)0); break; }
                { var ts = v is TimeSpan t ? t : v is TimeOnly to ? to.ToTimeSpan() : TimeSpan.Parse(v!.ToString()!); w.Write((byte)5); Write5(w, ts.Ticks); }
                break;
            case CT.Guid:
                if (nul) { w.Write((byte)0); break; }
                w.Write((byte)16); w.Write((v is Guid g ? g : Guid.Parse(v!.ToString()!)).ToByteArray());
                break;
            case CT.NVar:
                if (nul) { w.Write((ushort)0xFFFF); break; }
                { var b = Encoding.Unicode.GetBytes(ToStr(v!)); w.Write((ushort)b.Length); w.Write(b); }
                break;
            case CT.NVarMax: WritePlp(w, nul ? null : Encoding.Unicode.GetBytes(ToStr(v!))); break;
            case CT.VarBinMax: WritePlp(w, nul ? null : v as byte[] ?? Encoding.UTF8.GetBytes(v!.ToString()!)); break;
        }
    }

    static void WritePlp(BinaryWriter w, byte[]? b)
    {
        if (b == null) { w.Write(ulong.MaxValue); return; }
        w.Write((ulong)b.Length);
        for (int off = 0; off < b.Length; off += 32768)
        {
            int n = Math.Min(32768, b.Length - off);
            w.Write(n); w.Write(b, off, n);
        }
        w.Write(0);
    }

    static void Write5(BinaryWriter w, long v) { for (int i = 0; i < 5; i++) w.Write((byte)(v >> (8 * i))); }
    static void Write3(BinaryWriter w, long v) { for (int i = 0; i < 3; i++) w.Write((byte)(v >> (8 * i))); }
    static bool ToBool(object v) => v switch { bool b => b, string s => s is "1" or "t" or "true" or "True", _ => Convert.ToInt64(v) != 0 };
    static DateTime ToDateTime(object v) => v switch
    {
        DateTime d => d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        DateTimeOffset o => o.LocalDateTime,
        _ => DateTime.Parse(v.ToString()!, CultureInfo.InvariantCulture),
    };
    public static string ToStr(object v) => v switch
    {
        string s => s,
        bool b => b ? "1" : "0",
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        Array a => "{" + string.Join(",", a.Cast<object>().Select(x => x?.ToString())) + "}",
        _ => v.ToString() ?? "",
    };

    // ---------------- RPC parameters (TYPE_INFO + value as SqlClient sends them) ----------------
    /// <summary>Reads one parameter value. Returns the .NET value (null for NULL) and the PostgreSQL type to bind it as
    /// (Unknown for strings and GUIDs, so PostgreSQL infers the type from where the parameter is used).</summary>
    public static (object? value, NpgsqlDbType type, Col? outCol) ReadParam(Rd r)
    {
        byte t = r.U8();
        switch (t)
        {
            // fixed-length
            case 0x30: return (r.U8(), NpgsqlDbType.Smallint, new Col { T = CT.Int2 });
            case 0x32: return (r.U8() != 0, NpgsqlDbType.Boolean, new Col { T = CT.Bit });
            case 0x34: return ((short)r.U16(), NpgsqlDbType.Smallint, new Col { T = CT.Int2 });
            case 0x38: return (r.I32(), NpgsqlDbType.Integer, new Col { T = CT.Int4 });
            case 0x7F: return ((long)r.U64(), NpgsqlDbType.Bigint, new Col { T = CT.Int8 });
            case 0x3B: return (BitConverter.Int32BitsToSingle(r.I32()), NpgsqlDbType.Real, new Col { T = CT.F4 });
            case 0x3E: return (BitConverter.Int64BitsToDouble((long)r.U64()), NpgsqlDbType.Double, new Col { T = CT.F8 });
            case 0x3D: return (ReadDateTime8(r), NpgsqlDbType.Timestamp, new Col { T = CT.DateTime });
            case 0x3A: return (ReadDateTime4(r), NpgsqlDbType.Timestamp, new Col { T = CT.DateTime });
            case 0x3C: return (ReadMoney8(r), NpgsqlDbType.Numeric, new Col { T = CT.Dec, Scale = 4 });
            case 0x7A: return (r.I32() / 10000m, NpgsqlDbType.Numeric, new Col { T = CT.Dec, Scale = 4 });
            case 0x26: // INTN
            {
                int max = r.U8(); int len = r.U8();
                var col = new Col { T = max == 8 ? CT.Int8 : max == 4 ? CT.Int4 : CT.Int2 };
                var ty = max == 8 ? NpgsqlDbType.Bigint : max == 4 ? NpgsqlDbType.Integer : NpgsqlDbType.Smallint;
                object? v = len switch { 0 => null, 1 => (short)r.U8(), 2 => (short)r.U16(), 4 => r.I32(), _ => (long)r.U64() };
                if (v != null && ty == NpgsqlDbType.Integer) v = Convert.ToInt32(v);
                if (v != null && ty == NpgsqlDbType.Bigint) v = Convert.ToInt64(v);
                return (v, ty, col);
            }
            case 0x68: { r.U8(); int len = r.U8(); return (len == 0 ? null : r.U8() != 0, NpgsqlDbType.Boolean, new Col { T = CT.Bit }); }
            case 0x6D:
            {
                int max = r.U8(); int len = r.U8();
                object? v = len == 0 ? null : len == 4 ? BitConverter.Int32BitsToSingle(r.I32()) : BitConverter.Int64BitsToDouble((long)r.U64());
                return (v, max == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double, new Col { T = max == 4 ? CT.F4 : CT.F8 });
            }
            case 0x6E:
            {
                r.U8(); int len = r.U8();
                object? v = len == 0 ? null : len == 4 ? r.I32() / 10000m : ReadMoney8(r);
                return (v, NpgsqlDbType.Numeric, new Col { T = CT.Dec, Scale = 4 });
            }
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
            {
                r.U8(); byte prec = r.U8(), scale = r.U8(); int len = r.U8();
                object? v = null;
                if (len > 0)
                {
                    byte sign = r.U8();
                    var mag = new BigInteger(r.Bytes(len - 1), isUnsigned: true);
                    var d = (decimal)mag / (decimal)BigInteger.Pow(10, scale);
                    v = sign == 0 ? -d : d;
                }
                return (v, NpgsqlDbType.Numeric, new Col { T = CT.Dec, Prec = prec, Scale = scale });
            }
            case 0x6F:
            {
                r.U8(); int len = r.U8();
                object? v = len == 0 ? null : len == 4 ? ReadDateTime4(r) : ReadDateTime8(r);
                return (v, NpgsqlDbType.Timestamp, new Col { T = CT.DateTime });
            }
            case 0x28: { int len = r.U8(); return (len == 0 ? null : new DateTime(Read3(r) * TimeSpan.TicksPerDay), NpgsqlDbType.Date, new Col { T = CT.Date }); }
            case 0x29: { byte sc = r.U8(); int len = r.U8(); return (len == 0 ? null : new TimeSpan(ReadTime(r, sc, len)), NpgsqlDbType.Time, new Col { T = CT.Time }); }
            case 0x2A:
            {
                byte sc = r.U8(); int len = r.U8();
                if (len == 0) return (null, NpgsqlDbType.Timestamp, new Col { T = CT.DateTime2 });
                long time = ReadTime(r, sc, len - 3); long days = Read3(r);
                return (new DateTime(days * TimeSpan.TicksPerDay + time), NpgsqlDbType.Timestamp, new Col { T = CT.DateTime2 });
            }
            case 0x2B:
            {
                byte sc = r.U8(); int len = r.U8();
                if (len == 0) return (null, NpgsqlDbType.TimestampTz, new Col { T = CT.DateTime2 });
                long time = ReadTime(r, sc, len - 5); long days = Read3(r); short off = (short)r.U16();
                var utc = new DateTime(days * TimeSpan.TicksPerDay + time, DateTimeKind.Utc);
                // The offset is read and then dropped, so the parameter keeps only its UTC
                // instant. SQL Server keeps the offset of a datetimeoffset value.
                _ = off;
                return (utc, NpgsqlDbType.TimestampTz, new Col { T = CT.DateTime2 });
            }
            case 0x24:
            {
                r.U8(); int len = r.U8();
                return (len == 0 ? null : new Guid(r.Bytes(16)).ToString(), NpgsqlDbType.Unknown, new Col { T = CT.Guid });
            }
            case 0xE7: case 0xEF: case 0xA7: case 0xAF: // nvarchar, nchar, varchar, char
            {
                ushort max = r.U16(); r.Bytes(5);
                bool unicode = t is 0xE7 or 0xEF;
                byte[]? b = max == 0xFFFF ? ReadPlp(r) : ReadUsBytes(r);
                object? v = b == null ? null : unicode ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                return (v, NpgsqlDbType.Unknown, new Col { T = max == 0xFFFF ? CT.NVarMax : CT.NVar });
            }
            case 0xA5: case 0xAD: // varbinary, binary
            {
                ushort max = r.U16();
                byte[]? b = max == 0xFFFF ? ReadPlp(r) : ReadUsBytes(r);
                return (b, NpgsqlDbType.Bytea, new Col { T = CT.VarBinMax });
            }
            case 0x63: case 0x23: case 0x22: // ntext, text, image
            {
                r.U32(); if (t != 0x22) r.Bytes(5);
                int len = r.I32();
                byte[]? b = len < 0 ? null : r.Bytes(len);
                if (t == 0x22) return (b, NpgsqlDbType.Bytea, new Col { T = CT.VarBinMax });
                object? v = b == null ? null : t == 0x63 ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);
                return (v, NpgsqlDbType.Unknown, new Col { T = CT.NVarMax });
            }
            default:
                // Parameter types outside this switch are refused here, such as xml, sql_variant
                // or table-valued parameters, whereas SQL Server accepts them.
                throw new SqlError(8016, $"The stand-in does not support parameter type 0x{t:X2}.");
        }
    }

    static byte[]? ReadUsBytes(Rd r) { ushort len = r.U16(); return len == 0xFFFF ? null : r.Bytes(len); }
    static byte[]? ReadPlp(Rd r)
    {
        ulong total = r.U64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true) { uint n = r.U32(); if (n == 0) break; ms.Write(r.B, r.P, (int)n); r.P += (int)n; }
        return ms.ToArray();
    }
    static DateTime ReadDateTime8(Rd r) { int days = r.I32(); uint t = r.U32(); return Base1900.AddDays(days).AddTicks((long)Math.Round(t * (TimeSpan.TicksPerSecond / 300.0))); }
    static DateTime ReadDateTime4(Rd r) { ushort days = r.U16(); ushort mins = r.U16(); return Base1900.AddDays(days).AddMinutes(mins); }
    static decimal ReadMoney8(Rd r) { long hi = r.I32(); long lo = r.U32(); return ((hi << 32) | lo) / 10000m; }
    static long Read3(Rd r) { long v = r.U8(); v |= (long)r.U8() << 8; v |= (long)r.U8() << 16; return v; }
    static long ReadTime(Rd r, byte scale, int len)
    {
        long v = 0; for (int i = 0; i < len; i++) v |= (long)r.U8() << (8 * i);
        for (int s = scale; s < 7; s++) v *= 10;
        return v;
    }
}
