// One client connection of the SQL Server stand-in (see Program.cs): PRELOGIN, LOGIN7, then SQL batches, RPCs
// (sp_executesql, sp_prepexec/sp_execute), transaction-manager requests and attention. Statements run one by one on
// this connection's own PostgreSQL session; IF/ELSE, BEGIN...END, WHILE, DECLARE and SET @var are interpreted here.
using System.Collections.Concurrent;
using System.Data;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

sealed class Var
{
    public object? Value; public NpgsqlDbType Type = NpgsqlDbType.Unknown; public Col? OutCol; public bool Output; public string Name = "";
}

sealed class Session
{
    readonly PacketIO io;
    readonly Config cfg;
    NpgsqlConnection pg = null!;
    NpgsqlTransaction? tx;
    int tranCount;
    long txDesc;
    static long txCounter;
    bool spActive;                              // a statement savepoint is set in the open transaction
    Dictionary<string, Var> vars = new();
    bool nocount;
    long rowcount;
    readonly HashSet<string> identityInsert = new();
    readonly Dictionary<int, string> prepared = new();
    int nextHandle = 1;
    volatile bool attention;
    volatile NpgsqlCommand? current;
    string catalog = "";
    byte doneTok = Out.TDone;
    bool errorInRequest;

    public Session(Stream s, Config c) { io = new PacketIO(s); cfg = c; }

    // ================= connection =================
    public void Run()
    {
        try
        {
            var m = io.Read();
            if (m == null) return;
            bool mars = false;
            if (m.Type == Pkt.Prelogin) { mars = PreloginMars(m.Data); io.Write(Pkt.Reply, PreloginReply(mars)); m = io.Read(); if (m == null) return; }
            if (m.Type != Pkt.Login7) return;
            if (!Login(m)) return;
            io.Mars = mars;                             // the client opens its MARS sessions once logged in

            var inbox = new BlockingCollection<Message>();
            var reader = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var x = io.Read();
                        if (x == null) break;
                        if (x.Type == Pkt.Attention) { attention = true; if (cfg.Verbose) Log("attention"); try { current?.Cancel(); } catch (Exception e) { Log("cancel: " + e.Message); } }
                        inbox.Add(x);
                    }
                }
                catch { }
                inbox.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            foreach (var msg in inbox.GetConsumingEnumerable())
            {
                if (msg.Type == Pkt.Attention)
                {
                    var a = new Out(); a.Done(Out.TDone, Out.DoneAttn, 0, 0);
                    io.Write(Pkt.Reply, a.Finish(Out.TDone, Out.DoneAttn), msg.Sid);
                    attention = false;
                    continue;
                }
                if ((msg.Status & 0x18) != 0) ResetConnection();
                byte[] reply;
                try { reply = Handle(msg); }
                catch (Exception e) when (e is not IOException)
                {
                    Log("internal error: " + e);
                    var o = new Out(); o.Message(true, 50000, 1, 16, "SQL Server stand-in: " + e.Message, "localhost", 1);
                    reply = o.Finish(Out.TDone, Out.DoneError);
                }
                if (!attention) io.Write(Pkt.Reply, reply, msg.Sid);  // after an attention the client discards all up to its acknowledgement
                if (pg.FullState != ConnectionState.Open && !Reconnect()) break;
            }
        }
        catch (IOException) { }
        catch (Exception e) { Log("connection ended: " + e.Message); }
        finally
        {
            try { tx?.Rollback(); } catch { }
            try { pg?.Dispose(); } catch { }
        }
    }

    /// <summary>Whether the client's PRELOGIN asks for MARS (option 0x04 = 1).</summary>
    static bool PreloginMars(byte[] d)
    {
        for (int p = 0; p + 5 <= d.Length && d[p] != 0xFF; p += 5)
            if (d[p] == 0x04) { int off = d[p + 1] << 8 | d[p + 2]; return off < d.Length && d[off] == 1; }
        return false;
    }

    byte[] PreloginReply(bool mars)
    {
        var opts = new (byte tok, byte[] data)[]
        {
            (0x00, new byte[] { 13, 0, 0x13, 0xA2, 0, 0 }),     // version 13.0.5026
            (0x01, new byte[] { 0x02 }),                          // ENCRYPT_NOT_SUP
            (0x02, new byte[] { 0x00 }),                          // INSTOPT
            (0x04, new byte[] { (byte)(mars ? 1 : 0) }),          // MARS as the client asks
        };
        var ms = new MemoryStream();
        int off = opts.Length * 5 + 1;
        foreach (var (tok, data) in opts)
        {
            ms.WriteByte(tok); ms.WriteByte((byte)(off >> 8)); ms.WriteByte((byte)off);
            ms.WriteByte((byte)(data.Length >> 8)); ms.WriteByte((byte)data.Length);
            off += data.Length;
        }
        ms.WriteByte(0xFF);
        foreach (var (_, data) in opts) ms.Write(data);
        return ms.ToArray();
    }

    /// <summary>
    /// Accepts any login: the user name and password in LOGIN7 are never read or checked, unlike
    /// SQL Server, which authenticates them. Here error 18456 is sent only when PostgreSQL cannot
    /// be reached.
    /// </summary>
    bool Login(Message m)
    {
        var d = m.Data;
        int packetSize = BitConverter.ToInt32(d, 8);
        string Field(int at) { int ib = BitConverter.ToUInt16(d, at), cch = BitConverter.ToUInt16(d, at + 2); return cch == 0 || ib + cch * 2 > d.Length ? "" : Encoding.Unicode.GetString(d, ib, cch * 2); }
        string db = Field(68);
        catalog = string.IsNullOrEmpty(db) || db.Equals("master", StringComparison.OrdinalIgnoreCase) ? cfg.Catalog : db;
        var o = new Out();
        try
        {
            pg = new NpgsqlConnection(cfg.PgConnectionString);
            pg.Open();
        }
        catch (Exception e)
        {
            Log("PostgreSQL connection failed: " + e.Message);
            o.Message(true, 18456, 1, 14, "Login failed: the SQL Server stand-in cannot reach PostgreSQL: " + e.Message, "localhost", 1);
            io.Write(Pkt.Reply, o.Finish(Out.TDone, Out.DoneError));
            return false;
        }
        o.EnvChange(1, catalog, "master");
        o.EnvChangeBytes(7, TdsTypes.Collation, Array.Empty<byte>());
        o.EnvChange(2, "us_english", "");
        var w = o.W;
        const string prog = "Microsoft SQL Server";
        w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + prog.Length * 2 + 4));
        w.Write((byte)1); w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
        w.Write((byte)prog.Length); w.Write(Encoding.Unicode.GetBytes(prog));
        w.Write(new byte[] { 13, 0, 0x13, 0xA2 });
        int size = packetSize is >= 512 and <= 32767 ? packetSize : 4096;
        o.EnvChange(4, size.ToString(), "4096");
        io.Write(Pkt.Reply, o.Finish());
        io.PacketSize = size;
        return true;
    }

    /// <summary>The PostgreSQL session was lost (server restart): open a new one, keep the client's connection.</summary>
    bool Reconnect()
    {
        Log("PostgreSQL session lost; opening a new one");
        try { pg.Dispose(); } catch { }
        NpgsqlConnection.ClearPool(pg);
        tx = null; tranCount = 0; spActive = false;
        try { pg = new NpgsqlConnection(cfg.PgConnectionString); pg.Open(); return true; }
        catch (Exception e) { Log("reconnect failed, closing the client connection: " + e.Message); return false; }
    }

    void ResetConnection()
    {
        if (tx != null) { try { tx.Rollback(); } catch { } tx = null; tranCount = 0; spActive = false; }
        nocount = false; rowcount = 0; identityInsert.Clear();
    }

    // ================= requests =================
    byte[] Handle(Message m)
    {
        var o = new Out();
        errorInRequest = false;
        var rd = new Rd(m.Data);
        switch (m.Type)
        {
            case Pkt.SqlBatch:
            {
                rd.SkipAllHeaders();
                string text = Encoding.Unicode.GetString(m.Data, rd.P, m.Data.Length - rd.P);
                doneTok = Out.TDone;
                vars = new Dictionary<string, Var>();
                RunText(text, o);
                EndOfRequest(o);
                return o.Finish(Out.TDone, errorInRequest ? Out.DoneError : (ushort)0);
            }
            case Pkt.Rpc:
                rd.SkipAllHeaders();
                doneTok = Out.TDoneInProc;
                while (!rd.End)
                {
                    Rpc(rd, o);
                    if (!rd.End && (rd.B[rd.P] == 0x80 || rd.B[rd.P] == 0xFF)) rd.P++;
                }
                EndOfRequest(o);
                return o.Finish(Out.TDoneProc, errorInRequest ? Out.DoneError : (ushort)0);
            case Pkt.Tm:
                rd.SkipAllHeaders();
                try { TransactionRequest(rd, o); }
                catch (SqlError e) { Error(o, e); }
                catch (NpgsqlException e) { Error(o, Map(e)); }
                return o.Finish(Out.TDone, errorInRequest ? Out.DoneError : (ushort)0);
            default:
                o.Message(true, 50000, 1, 16, $"SQL Server stand-in: unsupported packet type 0x{m.Type:X2}.", "localhost", 1);
                return o.Finish(Out.TDone, Out.DoneError);
        }
    }

    void EndOfRequest(Out o)
    {
        // identity values given explicitly (SET IDENTITY_INSERT ON): move the sequence past them, as SQL Server does
        foreach (var t in identityInsert.ToList()) { try { SyncIdentity(t); } catch (Exception e) { Log("identity sync " + t + ": " + e.Message); } }
        identityInsert.Clear();
    }

    void Rpc(Rd rd, Out o)
    {
        ushort nameLen = rd.U16();
        string proc = ""; int procId = 0;
        if (nameLen == 0xFFFF) procId = rd.U16(); else proc = rd.UStr(nameLen);
        rd.U16(); // option flags
        var ps = new List<(string name, byte status, object? v, NpgsqlDbType t, Col? col)>();
        while (!rd.End && rd.B[rd.P] != 0x80 && rd.B[rd.P] != 0xFF)
        {
            string pn = rd.BVarChar(); byte st = rd.U8();
            var (v, t, c) = TdsTypes.ReadParam(rd);
            ps.Add((pn, st, v, t, c));
        }
        string p = proc.ToLowerInvariant();
        if (p.StartsWith("dbo.")) p = p[4..];
        if (procId == 0) procId = p switch { "sp_executesql" => 10, "sp_prepare" => 11, "sp_execute" => 12, "sp_prepexec" => 13, "sp_unprepare" => 15, _ => 0 };
        vars = new Dictionary<string, Var>();
        void Bind(int from)
        {
            for (int i = from; i < ps.Count; i++)
            {
                var x = ps[i];
                vars[x.name.ToLowerInvariant()] = new Var { Name = x.name, Value = x.v, Type = x.t, OutCol = x.col, Output = (x.status & 1) != 0 };
            }
        }
        var returnValues = new List<(int ordinal, string name, Col col, object? v)>();
        try
        {
            switch (procId)
            {
                case 10:
                    Bind(2);
                    RunText(ps.Count > 0 ? ps[0].v as string ?? "" : "", o);
                    break;
                case 11: case 13:
                {
                    int h = nextHandle++;
                    prepared[h] = ps.Count > 2 ? ps[2].v as string ?? "" : "";
                    returnValues.Add((0, ps[0].name, new Col { T = CT.Int4 }, h));
                    if (procId == 13) { Bind(3); RunText(prepared[h], o); }
                    break;
                }
                case 12:
                {
                    int h = Convert.ToInt32(ps[0].v);
                    if (!prepared.TryGetValue(h, out var sql)) throw new SqlError(8179, $"Could not find prepared statement with handle {h}.");
                    Bind(1); RunText(sql, o);
                    break;
                }
                case 15: if (ps.Count > 0 && ps[0].v != null) prepared.Remove(Convert.ToInt32(ps[0].v)); break;
                default:
                    if (p == "sp_reset_connection") { ResetConnection(); break; }
                    throw new SqlError(2812, $"Could not find stored procedure '{proc}'. (The SQL Server stand-in runs no stored procedures.)");
            }
        }
        catch (SqlError e) { Error(o, e); }
        for (int i = 0; i < ps.Count; i++)
            if ((ps[i].status & 1) != 0 && ps[i].col != null && vars.TryGetValue(ps[i].name.ToLowerInvariant(), out var v))
                returnValues.Add((i, ps[i].name, ps[i].col!, v.Value));
        var w = o.W;
        w.Write((byte)0x79); w.Write(errorInRequest ? -6 : 0);
        foreach (var (ordinal, name, col, value) in returnValues.DistinctBy(x => x.ordinal))
        {
            w.Write((byte)0xAC); w.Write((ushort)ordinal);
            w.Write((byte)name.Length); w.Write(Encoding.Unicode.GetBytes(name));
            w.Write((byte)1); w.Write(0u); w.Write((ushort)0x0009);
            var oc = col.T == CT.Dec ? new Col { T = CT.Dec, Prec = col.Prec, Scale = col.Scale } : col;
            TdsTypes.WriteTypeInfo(w, oc);
            TdsTypes.WriteValue(w, oc, value);
        }
        o.Done(Out.TDoneProc, errorInRequest ? Out.DoneError : (ushort)0, 0, 0);
    }

    void TransactionRequest(Rd rd, Out o)
    {
        ushort req = rd.U16();
        switch (req)
        {
            // The isolation level byte and the transaction name that the client sends are read and
            // dropped, and every transaction runs at PostgreSQL read committed. SQL Server applies
            // the requested level instead.
            case 5: rd.U8(); rd.BVarChar(); Begin(o); break;                       // TM_BEGIN_XACT
            case 7: case 8:                                                         // TM_COMMIT_XACT / TM_ROLLBACK_XACT
            {
                string name = rd.End ? "" : rd.BVarChar();
                byte flags = rd.End ? (byte)0 : rd.U8();
                if (req == 7) { tranCount = Math.Min(tranCount, 1); Commit(o); }
                else if (name.Length > 0 && tx != null) { Exec($"rollback to savepoint \"{name.ToLowerInvariant()}\""); }
                else Rollback(o);
                if ((flags & 1) != 0) { rd.U8(); if (!rd.End) rd.BVarChar(); Begin(o); }
                break;
            }
            case 9: { string name = rd.BVarChar(); Save(name); break; }             // TM_SAVE_XACT
            default: throw new SqlError(50000, $"The SQL Server stand-in does not support transaction-manager request {req}.");
        }
        o.Done(Out.TDone, 0, 0, 0);
    }

    // ================= transactions =================
    void Begin(Out o)
    {
        if (tx == null)
        {
            tx = pg.BeginTransaction(IsolationLevel.ReadCommitted);
            txDesc = Interlocked.Increment(ref txCounter);
            spActive = false;
            o.EnvChangeBytes(8, BitConverter.GetBytes(txDesc), Array.Empty<byte>());
        }
        tranCount++;
    }

    void Commit(Out o)
    {
        if (tx == null || tranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (--tranCount > 0) return;
        try { tx.Commit(); }
        finally { tx = null; o.EnvChangeBytes(9, Array.Empty<byte>(), BitConverter.GetBytes(txDesc)); }
    }

    void Rollback(Out o)
    {
        if (tx == null) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        try { tx.Rollback(); }
        finally { tx = null; tranCount = 0; o.EnvChangeBytes(10, Array.Empty<byte>(), BitConverter.GetBytes(txDesc)); }
    }

    void Save(string name)
    {
        if (tx == null) throw new SqlError(628, "Cannot issue SAVE TRANSACTION when there is no active transaction.");
        Exec($"savepoint \"{name.ToLowerInvariant()}\"");
    }

    void Exec(string sql) { using var c = new NpgsqlCommand(sql, pg, tx); c.ExecuteNonQuery(); }

    // ================= statements =================
    void RunText(string text, Out o)
    {
        List<Stmt> stmts;
        try { stmts = Parser.Parse(text); }
        catch (SqlError e) { Error(o, e); return; }
        if (cfg.Verbose) Log("batch: " + text.Replace("\r", "").Replace("\n", " "));
        foreach (var s in stmts) if (!Run(s, o)) break;
    }

    /// <summary>Runs one statement; false stops the batch (error, RETURN, attention).</summary>
    bool Run(Stmt s, Out o)
    {
        if (attention) return false;
        switch (s)
        {
            case BlockStmt b:
                foreach (var x in b.Body) if (!Run(x, o)) return false;
                return true;
            case IfStmt i:
            {
                bool? c = Condition(i.Cond, o);
                if (c == null) return false;
                var branch = c.Value ? i.Then : i.Else;
                return branch == null || Run(branch, o);
            }
            case WhileStmt wl:
            {
                // A WHILE loop stops quietly after one million iterations and counts as success,
                // whereas SQL Server puts no such cap on a loop.
                for (int n = 0; n < 1_000_000; n++)
                {
                    bool? c = Condition(wl.Cond, o);
                    if (c == null) return false;
                    if (!c.Value) return true;
                    if (!Run(wl.Body!, o)) return false;
                }
                return true;
            }
            case SqlStmt q:
                // Any failed statement ends the rest of the batch here. SQL Server goes on to the
                // next statement after many statement-level errors, such as a constraint
                // violation, unless XACT_ABORT is on.
                try { return Simple(q.Toks, o); }
                catch (SqlError e) { Error(o, e); return false; }
                catch (NpgsqlException e) { Error(o, Map(e)); return false; }
                catch (InvalidOperationException e) when (pg.FullState.HasFlag(ConnectionState.Open)) { Error(o, new SqlError(50000, e.Message)); return false; }
        }
        return true;
    }

    bool? Condition(List<Tok> cond, Out o)
    {
        var toks = new List<Tok> { new(K.Word, "select"), new(K.Word, "case"), new(K.Word, "when") };
        toks.AddRange(cond);
        toks.AddRange(new[] { new Tok(K.Word, "then"), new Tok(K.Num, "1"), new Tok(K.Word, "else"), new Tok(K.Num, "0"), new Tok(K.Word, "end") });
        try
        {
            var rows = Query(Rewrite(toks), o, emit: false);
            return rows.Count > 0 && Convert.ToInt32(rows[0][0]) == 1;
        }
        catch (SqlError e) { Error(o, e); return null; }
        catch (NpgsqlException e) { Error(o, Map(e)); return null; }
    }

    Rewritten Rewrite(List<Tok> toks) => Rewriter.Rewrite(toks, SysVar, rel =>
    {
        using var c = new NpgsqlCommand("select to_regclass(quote_ident($1)) is not null", pg, tx);
        c.Parameters.Add(new NpgsqlParameter { Value = rel });
        return (bool)c.ExecuteScalar()!;
    });

    long? SysVar(string name) => name switch
    {
        "@@rowcount" => rowcount,
        "@@trancount" => tranCount,
        "@@error" => 0,
        "@@fetch_status" => -1,
        "@@datefirst" => 7,
        "@@options" => 5496,
        "@@max_precision" => 38,
        "@@textsize" => 2147483647,
        "@@lock_timeout" => -1,
        "@@nestlevel" => 0,
        _ => null,
    };

    bool Simple(List<Tok> t, Out o)
    {
        if (t.Count == 0) return true;
        string w = t[0].Low;
        Tok? At(int i) => i < t.Count ? t[i] : null;
        switch (w)
        {
            case "set":
                if (At(1) is { Kind: K.Var } v1 && At(2) is { } eq && (eq.Text is "=" or "+=" or "-="))
                {
                    var expr = new List<Tok> { new(K.Word, "select") };
                    if (eq.Text != "=") { expr.Add(v1); expr.Add(new Tok(K.Op, eq.Text[..1])); expr.Add(new Tok(K.LP, "(")); }
                    expr.AddRange(t.Skip(3));
                    if (eq.Text != "=") expr.Add(new Tok(K.RP, ")"));
                    var rows = Query(Rewrite(expr), o, emit: false);
                    Assign(v1.Low, rows.Count > 0 ? rows[0][0] : null);
                    return true;
                }
                SetOption(t);
                return true;
            case "declare":
                Declare(t, o);
                return true;
            case "begin":
                Begin(o); return true;                                   // BEGIN TRAN[SACTION]
            case "commit":
                Commit(o); return true;
            case "rollback":
                if (At(2) is { IsName: true } sp && At(1)!.IsAny("tran", "transaction") && tx != null)
                { try { Exec($"rollback to savepoint \"{sp.Low}\""); return true; } catch (PostgresException) { } }
                Rollback(o); return true;
            case "save":
                Save(At(2)?.Low ?? "sp"); return true;
            // PRINT, USE, CHECKPOINT and DBCC do nothing here. SQL Server sends PRINT text to the
            // client as an informational message, and USE switches the current database.
            case "print": case "use": case "go": case "checkpoint": case "dbcc":
                return true;
            case "return":
                return false;
            case "raiserror": case "throw":
            {
                // RAISERROR and THROW always raise error 50000 at class 16, using the first string
                // literal as the text and ignoring any given number, severity and state. A
                // RAISERROR with severity below 11, which SQL Server sends only as an
                // informational message, still fails the statement here.
                var msg = t.FirstOrDefault(x => x.Kind == K.Str)?.Text ?? "User-defined error.";
                throw new SqlError(50000, msg);
            }
            case "exec": case "execute":
                // EXEC of any procedure fails with error 2812, as does any RPC other than the
                // sp_executesql and prepare family, while SQL Server would run the procedure.
                throw new SqlError(2812, $"Could not find stored procedure '{At(1)?.Text}'. (The SQL Server stand-in runs no stored procedures.)");
            case "select":
            {
                // SELECT @v = expr, ... [FROM ...]: assignment, no result set
                int j = 1;
                if (At(j)?.IsAny("distinct", "all") == true) j++;
                if (At(j)?.Is("top") == true) j += At(j + 1)?.Kind == K.LP ? 4 : 2;
                if (At(j) is { Kind: K.Var } && At(j + 1) is { Kind: K.Op, Text: "=" })
                    return SelectAssign(t, j, o);
                break;
            }
        }
        var rw = Rewrite(t);
        if (rw.NoOp) return true;
        Query(rw, o, emit: true);
        return true;
    }

    bool SelectAssign(List<Tok> t, int j, Out o)
    {
        var targets = new List<string>();
        var q = t.Take(j).ToList();
        int d = 0; bool atItem = true;
        for (int i = j; i < t.Count; i++)
        {
            var x = t[i];
            if (x.Kind == K.LP) d++; else if (x.Kind == K.RP) d--;
            if (d == 0 && atItem && x.Kind == K.Var && i + 1 < t.Count && t[i + 1] is { Kind: K.Op, Text: "=" })
            { targets.Add(x.Low); i++; atItem = false; continue; }
            atItem = d == 0 && x.Kind == K.Comma;
            q.Add(x);
        }
        var rows = Query(Rewrite(q), o, emit: false);
        if (rows.Count > 0)
        {
            var last = rows[^1];
            for (int k = 0; k < targets.Count && k < last.Length; k++) Assign(targets[k], last[k]);
        }
        return true;
    }

    void SetOption(List<Tok> t)
    {
        if (t.Count < 2) return;
        string opt = t[1].Low;
        bool on = t.Count > 2 && t[^1].Is("on");
        if (opt == "nocount") nocount = on;
        else if (opt == "identity_insert" && t.Count > 2)
        {
            var table = t.Where(x => x.IsName).Skip(1).Reverse().Skip(1).FirstOrDefault();   // last name before ON/OFF
            if (table != null && !on) SyncIdentity(table.Low);
            else if (table != null) identityInsert.Add(table.Low);
        }
        // other session options (ANSI_NULLS, QUOTED_IDENTIFIER, DATEFORMAT, TRANSACTION ISOLATION LEVEL, ...) are accepted and ignored
    }

    void SyncIdentity(string table)
    {
        using var c = new NpgsqlCommand(@"select a.attname from pg_attribute a where a.attrelid = to_regclass(quote_ident($1)) and a.attidentity <> ''", pg, tx);
        c.Parameters.Add(new NpgsqlParameter { Value = table });
        if (c.ExecuteScalar() is not string col) return;
        string qt = "\"" + table.Replace("\"", "\"\"") + "\"", qc = "\"" + col.Replace("\"", "\"\"") + "\"";
        Exec($"select setval(pg_get_serial_sequence('{qt.Replace("'", "''")}', '{col.Replace("'", "''")}'), coalesce((select max({qc}) from {qt}), 0) + 1, false)");
    }

    void Declare(List<Tok> t, Out o)
    {
        int i = 1;
        while (i < t.Count)
        {
            if (t[i].Kind != K.Var) throw new SqlError(102, "Incorrect syntax near '" + t[i].Text + "'.");
            string name = t[i].Low; i++;
            if (i < t.Count && t[i].Is("as")) i++;
            // DECLARE of a table variable is refused here, though SQL Server supports table
            // variables.
            if (i < t.Count && t[i].Is("table")) throw new SqlError(50000, "The SQL Server stand-in does not support table variables.");
            int ts = i;
            if (i < t.Count && t[i].IsName) i++;
            if (i < t.Count && t[i].Kind == K.LP) { while (i < t.Count && t[i].Kind != K.RP) i++; i++; }
            var typeToks = t.GetRange(ts, i - ts);
            var v = new Var { Name = name, Type = NpgType(typeToks), OutCol = null };
            vars[name] = v;
            if (i < t.Count && t[i] is { Kind: K.Op, Text: "=" })
            {
                i++;
                int d = 0, s = i;
                while (i < t.Count && !(d == 0 && t[i].Kind == K.Comma)) { if (t[i].Kind == K.LP) d++; else if (t[i].Kind == K.RP) d--; i++; }
                var expr = new List<Tok> { new(K.Word, "select") };
                expr.AddRange(t.GetRange(s, i - s));
                var rows = Query(Rewrite(expr), o, emit: false);
                Assign(name, rows.Count > 0 ? rows[0][0] : null);
            }
            if (i < t.Count && t[i].Kind == K.Comma) i++;
        }
    }

    static NpgsqlDbType NpgType(List<Tok> type)
    {
        string n = type.Count > 0 ? type[0].Low : "";
        return n switch
        {
            "int" or "integer" => NpgsqlDbType.Integer,
            "bigint" => NpgsqlDbType.Bigint,
            "smallint" or "tinyint" => NpgsqlDbType.Smallint,
            "bit" => NpgsqlDbType.Boolean,
            "decimal" or "numeric" or "money" or "smallmoney" or "dec" => NpgsqlDbType.Numeric,
            "float" => NpgsqlDbType.Double,
            "real" => NpgsqlDbType.Real,
            "datetime" or "datetime2" or "smalldatetime" => NpgsqlDbType.Timestamp,
            "date" => NpgsqlDbType.Date,
            "varbinary" or "binary" or "image" => NpgsqlDbType.Bytea,
            _ => NpgsqlDbType.Unknown,
        };
    }

    void Assign(string name, object? value)
    {
        if (!vars.TryGetValue(name, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
        if (value is DBNull) value = null;
        try
        {
            v.Value = value == null ? null : v.Type switch
            {
                NpgsqlDbType.Integer => Convert.ToInt32(value is bool b ? (b ? 1 : 0) : value),
                NpgsqlDbType.Bigint => Convert.ToInt64(value),
                NpgsqlDbType.Smallint => Convert.ToInt16(value),
                NpgsqlDbType.Boolean => value is bool bb ? bb : Convert.ToInt64(value) != 0,
                NpgsqlDbType.Numeric => Convert.ToDecimal(value),
                NpgsqlDbType.Double => Convert.ToDouble(value),
                NpgsqlDbType.Real => Convert.ToSingle(value),
                NpgsqlDbType.Timestamp or NpgsqlDbType.Date => value is DateTime ? value : Convert.ToDateTime(value),
                NpgsqlDbType.Bytea => value,
                _ => TdsTypes.ToStr(value),
            };
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException)
        { throw new SqlError(245, $"Conversion failed when converting the value to the type of {name}."); }
    }

    /// <summary>Runs one rewritten statement. With emit, sends its result set or row count; returns the rows.</summary>
    List<object?[]> Query(Rewritten rw, Out o, bool emit)
    {
        if (cfg.Verbose) Log("pg: " + rw.Sql);
        var rows = new List<object?[]>();
        var cols = new List<(string name, string type)>();
        int affected = -1;
        for (bool retried = false; ; retried = true)
        {
            rows.Clear(); cols.Clear();
            if (tx != null)
            {
                if (spActive) { using var b = new NpgsqlBatch(pg, tx) { BatchCommands = { new("release savepoint tds_sp"), new("savepoint tds_sp") } }; b.ExecuteNonQuery(); }
                else Exec("savepoint tds_sp");
                spActive = true;
            }
            using var cmd = new NpgsqlCommand(rw.Sql, pg, tx);
            foreach (var name in rw.Params)
            {
                if (!vars.TryGetValue(name, out var v)) throw new SqlError(137, $"Must declare the scalar variable \"{name}\".", 15);
                var type = retried && v.Type == NpgsqlDbType.Unknown ? NpgsqlDbType.Text : v.Type;
                cmd.Parameters.Add(new NpgsqlParameter { Value = v.Value ?? DBNull.Value, NpgsqlDbType = type });
            }
            try
            {
                current = cmd;
                using var r = cmd.ExecuteReader();
                for (int i = 0; i < r.FieldCount; i++) cols.Add((r.GetName(i), r.GetDataTypeName(i)));
                while (r.Read())
                {
                    var row = new object?[r.FieldCount];
                    for (int i = 0; i < row.Length; i++) row[i] = ReadValue(r, i);
                    rows.Add(row);
                }
                r.Close();
                affected = r.RecordsAffected;
                break;
            }
            catch (PostgresException e)
            {
                if (tx != null) { try { Exec("rollback to savepoint tds_sp"); } catch { } }
                if (e.SqlState == "42P18" && !retried && cmd.Parameters.Any(p => p.NpgsqlDbType == NpgsqlDbType.Unknown)) continue;
                Log($"error {e.SqlState}: {e.MessageText}\n    sql: {rw.Sql}");
                throw;
            }
            finally { current = null; }
        }

        bool resultSet = cols.Count > 0;
        rowcount = resultSet ? rows.Count : Math.Max(0, affected);
        if (!emit) return rows;
        if (resultSet)
        {
            var meta = cols.Select((c, i) => TdsTypes.Choose(Names.ColumnName(c.name, rw), c.type, rows, i)).ToList();
            TdsTypes.WriteColMetadata(o, meta);
            foreach (var row in rows) TdsTypes.WriteRow(o, meta, row);
            o.Done(doneTok, nocount ? (ushort)0 : Out.DoneCount, 0xC1, rows.Count);
        }
        else
        {
            bool dml = rw.Verb is "insert" or "update" or "delete" or "merge" || (rw.Verb == "with" && affected >= 0) || (rw.Verb == "select" && affected >= 0);
            ushort cmdId = rw.Verb switch { "insert" => 0xC3, "update" => 0xC5, "delete" => 0xC4, _ => 0 };
            o.Done(doneTok, dml && !nocount ? Out.DoneCount : (ushort)0, cmdId, dml ? Math.Max(0, affected) : 0);
            if (rw.DdlRelation != null && rw.Verb is "create" or "alter")
                Names.Save(pg, tx, rw.DdlRelation, rw);
        }
        return rows;
    }

    object? ReadValue(NpgsqlDataReader r, int i)
    {
        if (r.IsDBNull(i)) return null;
        try { return r.GetValue(i); }
        catch (Exception e)
        {
            try { return r.GetFieldValue<double>(i); } catch { }
            try { return r.GetFieldValue<string>(i); }
            catch { throw new SqlError(50000, $"The SQL Server stand-in cannot read a value of type {r.GetDataTypeName(i)}: {e.Message}"); }
        }
    }

    // ================= errors =================
    void Error(Out o, SqlError e)
    {
        errorInRequest = true;
        o.Message(true, e.Number, 1, e.Class, e.Message, "localhost", 1);
        o.Done(doneTok, Out.DoneError, 0, 0);
    }

    /// <summary>
    /// Only the SQLSTATE codes listed below get a SQL Server error number, and their text is
    /// PostgreSQL's message rather than SQL Server's wording. Any other code becomes error 50000,
    /// with the SQLSTATE appended.
    /// </summary>
    static SqlError Map(NpgsqlException e)
    {
        if (e is not PostgresException p) return new SqlError(50000, "SQL Server stand-in: " + e.Message);
        string msg = p.MessageText + (p.Detail != null ? " (" + p.Detail + ")" : "");
        return p.SqlState switch
        {
            "23505" => new SqlError(2627, "Violation of UNIQUE KEY constraint '" + p.ConstraintName + "'. Cannot insert duplicate key. " + msg, 14),
            "23503" => new SqlError(547, "The statement conflicted with the FOREIGN KEY constraint \"" + p.ConstraintName + "\". " + msg),
            "23502" => new SqlError(515, "Cannot insert the value NULL into column '" + p.ColumnName + "'. " + msg),
            "23514" => new SqlError(547, "The statement conflicted with the CHECK constraint \"" + p.ConstraintName + "\". " + msg),
            "42P01" => new SqlError(208, "Invalid object name. " + msg),
            "42703" => new SqlError(207, "Invalid column name. " + msg),
            "42601" => new SqlError(102, "Incorrect syntax. " + msg, 15),
            "42P07" => new SqlError(2714, "There is already an object with that name in the database. " + msg),
            "42701" => new SqlError(2705, "Column names in each table must be unique. " + msg),
            "22P02" or "22007" or "22008" => new SqlError(245, "Conversion failed. " + msg),
            "22003" => new SqlError(8115, "Arithmetic overflow error. " + msg),
            "22012" => new SqlError(8134, "Divide by zero error encountered.", 16),
            "22001" => new SqlError(8152, "String or binary data would be truncated. " + msg),
            "40001" or "40P01" => new SqlError(1205, "Transaction was deadlocked. " + msg, 13),
            "57014" => new SqlError(3617, "The query was canceled.", 11),
            _ => new SqlError(50000, msg + " [PostgreSQL " + p.SqlState + "]"),
        };
    }

    void Log(string s) => Console.Error.WriteLine("[sqlserver-standin] " + s);
}
