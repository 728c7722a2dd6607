// T-SQL -> PostgreSQL rewriting for the SQL Server stand-in (see Program.cs).
// Rules over the token list of one statement, never whole statements: names, literals, functions, types, TOP,
// select-list aliases, LIKE, derived tables, APPLY, DML shorthands and the DDL forms (CREATE TABLE, ALTER TABLE,
// CREATE INDEX, CREATE VIEW). What PostgreSQL can do itself is set up once in the database (PgSetup.cs):
// text '+', int/boolean comparisons, T-SQL functions, sys.* and INFORMATION_SCHEMA views.
using System.Text;

namespace SqlServerStandIn;

sealed class Rewritten
{
    public string Sql = "";
    public List<string> Params = new();                 // variable names (lower case) in $1.. order
    public string Verb = "";                            // select / insert / update / delete / create / alter / drop / ...
    public string? DdlRelation;                         // table or view created or altered (lower case)
    public bool NoOp;                                   // nothing to run (e.g. ALTER TABLE ... CHECK CONSTRAINT)
    public Dictionary<string, string> Aliases = new(), SelectNames = new(), AllNames = new();
    public HashSet<string> Words = new();
}

sealed class Rewriter
{
    List<Tok> T;
    readonly Rewritten R = new();
    readonly Func<string, long?> sysVar;                // @@ROWCOUNT etc.; null = unknown
    readonly Func<string, bool> relationExists;
    int aliasNo;

    Rewriter(List<Tok> toks, Func<string, long?> sysVar, Func<string, bool> relExists)
    { T = new List<Tok>(toks); this.sysVar = sysVar; relationExists = relExists; }

    public static Rewritten Rewrite(List<Tok> toks, Func<string, long?> sysVar, Func<string, bool> relExists)
    {
        var rw = new Rewriter(toks, sysVar, relExists);
        rw.Run();
        return rw.R;
    }

    void Run()
    {
        CollectSpellings();
        R.Verb = T.Count > 0 ? T[0].Low : "";
        Names();
        switch (R.Verb)
        {
            case "create": case "alter": case "drop": case "truncate": Ddl(); break;
        }
        if (R.NoOp) return;
        Functions();
        Variables();
        SelectListAliases();
        Top();
        NullsOrder();
        Misc();
        DerivedTableAliases();
        R.Sql = Emit(T);
    }

    // ---------- spellings of names as written (for result column names) ----------
    void CollectSpellings()
    {
        int depth = 0; bool inList = false;
        for (int i = 0; i < T.Count; i++)
        {
            var t = T[i];
            if (t.Kind == K.LP) depth++; else if (t.Kind == K.RP) depth--;
            if (depth == 0 && t.Is("select")) inList = true;
            else if (depth == 0 && t.IsAny("from", "where", "into")) inList = false;
            if (!t.IsName) continue;
            string low = t.Low;
            R.Words.Add(low);
            R.AllNames.TryAdd(low, t.Text);
            if (inList && depth == 0) R.SelectNames.TryAdd(low, t.Text);
            bool alias = (i > 0 && T[i - 1].Is("as") && !(i + 1 < T.Count && T[i + 1].Kind == K.LP))
                         || (i + 1 < T.Count && T[i + 1].Kind == K.Op && T[i + 1].Text == "=" && i > 0 && (T[i - 1].Is("select") || T[i - 1].Kind == K.Comma || T[i - 1].IsAny("distinct")));
            if (alias) R.Aliases[low] = t.Text;
        }
    }

    // ---------- helpers ----------
    int Close(int lp)
    {
        int d = 0;
        for (int i = lp; i < T.Count; i++)
        {
            if (T[i].Kind == K.LP) d++;
            else if (T[i].Kind == K.RP && --d == 0) return i;
        }
        throw new SqlError(102, "Incorrect syntax: missing ')'.");
    }

    /// <summary>Argument ranges [start, end) between lp and its closing paren.</summary>
    List<(int s, int e)> Args(int lp, int rp)
    {
        var res = new List<(int, int)>();
        int d = 0, st = lp + 1;
        for (int i = lp + 1; i < rp; i++)
        {
            if (T[i].Kind == K.LP) d++; else if (T[i].Kind == K.RP) d--;
            else if (T[i].Kind == K.Comma && d == 0) { res.Add((st, i)); st = i + 1; }
        }
        if (rp > lp + 1) res.Add((st, rp));
        return res;
    }

    List<Tok> Slice(int s, int e) => T.GetRange(s, e - s);
    void Replace(int s, int e, IEnumerable<Tok> with) { T.RemoveRange(s, e - s); T.InsertRange(s, with); }
    static Tok Raw(string s) => Tok.R(s);

    // ---------- names: dbo. and database prefixes, INFORMATION_SCHEMA ----------
    void Names()
    {
        for (int i = 0; i < T.Count; i++)
        {
            if (!T[i].IsName || i + 1 >= T.Count || T[i + 1].Kind != K.Dot) continue;
            if (i > 0 && T[i - 1].Kind == K.Dot) continue;
            // collect parts: name (. name | . . )*
            var parts = new List<int> { i };
            int j = i + 1;
            while (j < T.Count && T[j].Kind == K.Dot)
            {
                if (j + 1 < T.Count && T[j + 1].IsName) { parts.Add(j + 1); j += 2; }
                else if (j + 1 < T.Count && T[j + 1].Kind == K.Dot) { parts.Add(-1); j += 1; }
                else break;
            }
            bool IsDbo(int k) => parts[k] < 0 || T[parts[k]].Low == "dbo";
            // A database prefix is dropped, so otherdb.dbo.Orders reads Orders in the one
            // PostgreSQL database, where SQL Server would read otherdb.
            if (parts.Count >= 3 && IsDbo(1) && parts[2] >= 0) { T.RemoveRange(i, parts[2] - i); }
            else if (parts.Count >= 2 && T[i].Low == "dbo" && parts[1] >= 0) { T.RemoveRange(i, 2); }
            else if (T[i].Low == "information_schema") T[i] = Raw("tds_information_schema");
        }
    }

    // ---------- functions, CAST/CONVERT, IIF, COUNT ----------
    static readonly HashSet<string> DatePartFns = new() { "datediff", "dateadd", "datepart", "datename", "datediff_big" };

    void Functions()
    {
        for (int i = 0; i < T.Count; i++)
        {
            var t = T[i];
            if (t.Kind != K.Word) continue;
            string w = t.Low;
            bool call = i + 1 < T.Count && T[i + 1].Kind == K.LP && !(i > 0 && T[i - 1].Kind == K.Dot);
            if (!call)
            {
                if (w == "current_timestamp") T[i] = Raw("localtimestamp");
                else if (w is "system_user" or "session_user") T[i] = Raw("current_user");
                continue;
            }
            int lp = i + 1, rp = Close(lp);
            switch (w)
            {
                case "isnull": T[i] = Raw("coalesce"); break;
                // localtimestamp is fixed at the start of the PostgreSQL transaction, so every
                // statement in one transaction gets the same GETDATE(), where SQL Server reads the
                // clock for each statement.
                case "getdate": case "sysdatetime": Replace(i, rp + 1, new[] { Raw("localtimestamp") }); break;
                case "getutcdate": case "sysutcdatetime": Replace(i, rp + 1, new[] { Raw("(now() at time zone 'utc')") }); break;
                case "sysdatetimeoffset": Replace(i, rp + 1, new[] { Raw("now()") }); break;
                case "newid": Replace(i, rp + 1, new[] { Raw("gen_random_uuid()") }); break;
                // PostgreSQL's random() takes no seed and is drawn again for each row, while SQL
                // Server's RAND() gives one value per query; a seeded RAND(5) is passed to
                // random(), which takes no argument.
                case "rand": T[i] = Raw("random"); break;
                case "char": case "nchar": T[i] = Raw("chr"); break;
                case "sum": T[i] = Raw("tsql_sum"); break;
                case "avg": T[i] = Raw("tsql_avg"); break;
                case "count_big": T[i] = Raw("count"); break;
                // A two-argument LOG is passed on unchanged, but PostgreSQL's log takes the base
                // first: LOG(8, 2) is 3 in SQL Server (base 2) and about 0.333 here.
                case "log": if (Args(lp, rp).Count == 1) T[i] = Raw("ln"); break;
                case "count":
                {
                    int end = rp;
                    if (end + 2 < T.Count && T[end + 1].Is("over") && T[end + 2].Kind == K.LP) end = Close(end + 2);
                    T[i] = Raw("count");
                    T.Insert(end + 1, Raw("as integer)"));
                    T.Insert(i, Raw("cast("));
                    i++;
                    break;
                }
                case "iif":
                {
                    var a = Args(lp, rp);
                    if (a.Count != 3) throw new SqlError(174, "The iif function requires 3 argument(s).");
                    var nt = new List<Tok> { Raw("(case when") };
                    nt.AddRange(Slice(a[0].s, a[0].e)); nt.Add(Raw("then"));
                    nt.AddRange(Slice(a[1].s, a[1].e)); nt.Add(Raw("else"));
                    nt.AddRange(Slice(a[2].s, a[2].e)); nt.Add(Raw("end)"));
                    Replace(i, rp + 1, nt);
                    break;
                }
                case "cast": case "try_cast":
                {
                    int asAt = -1, d = 0;
                    for (int k = lp + 1; k < rp; k++)
                    {
                        if (T[k].Kind == K.LP) d++; else if (T[k].Kind == K.RP) d--;
                        else if (d == 0 && T[k].Is("as")) asAt = k;
                    }
                    if (asAt < 0) break;
                    string type = TypeMap.Map(Slice(asAt + 1, rp), false);
                    Replace(asAt + 1, rp, new[] { Raw(type) });
                    T[i] = Raw("cast");
                    break;
                }
                case "convert": case "try_convert":
                {
                    var a = Args(lp, rp);
                    if (a.Count < 2) break;
                    var typeToks = Slice(a[0].s, a[0].e);
                    string type = TypeMap.Map(typeToks, false);
                    string kind = TypeMap.Kind(typeToks);
                    var nt = new List<Tok> { Raw("cast(") };
                    bool styled = a.Count >= 3 && (kind == "string" || kind == "date");
                    if (styled) nt.Add(Raw(kind == "string" ? "tsql_fmt(" : "tsql_todate("));
                    nt.AddRange(Slice(a[1].s, a[1].e));
                    if (styled) { nt.Add(Raw(",")); nt.AddRange(Slice(a[2].s, a[2].e)); nt.Add(Raw(")")); }
                    nt.Add(Raw("as " + type + ")"));
                    Replace(i, rp + 1, nt);
                    break;
                }
                default:
                    if (DatePartFns.Contains(w) && T[lp + 1].Kind == K.Word && (T[lp + 2].Kind == K.Comma))
                        T[lp + 1] = new Tok(K.Str, T[lp + 1].Low);
                    break;
            }
        }
    }

    // ---------- variables and @@ functions ----------
    void Variables()
    {
        for (int i = 0; i < T.Count; i++)
        {
            var t = T[i];
            if (t.Kind == K.Var)
            {
                string name = t.Low;
                int k = R.Params.IndexOf(name);
                if (k < 0) { R.Params.Add(name); k = R.Params.Count - 1; }
                T[i] = Raw("$" + (k + 1));
            }
            else if (t.Kind == K.SysVar)
            {
                string name = t.Low;
                switch (name)
                {
                    case "@@identity": T[i] = Raw("scope_identity()"); break;
                    case "@@version": T[i] = Raw("tsql_version()"); break;
                    case "@@spid": T[i] = Raw("pg_backend_pid()"); break;
                    case "@@servername": T[i] = Raw("'" + Environment.MachineName.Replace("'", "''") + "'"); break;
                    case "@@language": T[i] = Raw("'us_english'"); break;
                    default:
                        long? v = sysVar(name);
                        if (v == null) throw new SqlError(137, $"Must declare the scalar variable \"{t.Text}\".", 15);
                        T[i] = Raw(v.Value.ToString());
                        break;
                }
            }
        }
    }

    // ---------- select-list "name = expr" ----------
    static readonly HashSet<string> ListEnd = new() { "from", "into", "where", "group", "having", "order", "union", "except", "intersect", "option", "for", "offset", "window" };

    void SelectListAliases()
    {
        for (int i = 0; i < T.Count; i++)
        {
            if (!T[i].Is("select")) continue;
            int j = i + 1;
            if (j < T.Count && T[j].IsAny("distinct", "all")) j++;
            if (j < T.Count && T[j].Is("top")) j = SkipTop(j).end;
            // items
            int d = 0, st = j;
            var items = new List<(int s, int e)>();
            int k = j;
            for (; k < T.Count; k++)
            {
                var x = T[k];
                if (x.Kind == K.LP) d++;
                else if (x.Kind == K.RP) { if (d == 0) break; d--; }
                else if (d == 0 && (x.Kind == K.Semi || (x.Kind == K.Word && ListEnd.Contains(x.Low)))) break;
                else if (d == 0 && x.Kind == K.Comma) { items.Add((st, k)); st = k + 1; }
            }
            items.Add((st, k));
            for (int n = items.Count - 1; n >= 0; n--)
            {
                var (s, e) = items[n];
                if (e - s >= 3 && T[s].IsName && T[s + 1].Kind == K.Op && T[s + 1].Text == "=")
                {
                    var name = T[s];
                    var expr = Slice(s + 2, e);
                    expr.Add(Raw("as")); expr.Add(name);
                    Replace(s, e, expr);
                }
            }
        }
    }

    (int end, List<Tok> expr, bool percent) SkipTop(int j)
    {
        List<Tok> expr; int k;
        if (T[j + 1].Kind == K.LP) { int rp = Close(j + 1); expr = Slice(j + 1, rp + 1); k = rp + 1; }
        else { expr = Slice(j + 1, j + 2); k = j + 2; }
        bool percent = false;
        if (k < T.Count && T[k].Is("percent")) { percent = true; k++; }
        // WITH TIES is dropped together with TOP, so exactly n rows come back, where SQL Server
        // adds the rows tied with the last one.
        if (k + 1 < T.Count && T[k].Is("with") && T[k + 1].Is("ties")) k += 2;
        return (k, expr, percent);
    }

    // ---------- TOP n -> LIMIT n ----------
    void Top()
    {
        for (int i = 0; i < T.Count; i++)
        {
            if (!T[i].IsAny("select", "update", "delete", "insert")) continue;
            int j = i + 1;
            if (j < T.Count && T[j].IsAny("distinct", "all")) j++;
            if (j >= T.Count || !T[j].Is("top")) continue;
            if (!T[i].Is("select")) throw new SqlError(102, "The stand-in does not support TOP in " + T[i].Text.ToUpperInvariant() + ".");
            var (end, expr, percent) = SkipTop(j);
            T.RemoveRange(j, end - j);
            // Any percentage drops the limit: TOP 10 PERCENT returns every row here and a tenth of
            // them in SQL Server.
            if (percent) continue; // TOP 100 PERCENT: all rows
            // end of this query level
            int d = 0, m = j; bool setOp = false;
            for (; m < T.Count; m++)
            {
                var x = T[m];
                if (x.Kind == K.LP) d++;
                else if (x.Kind == K.RP) { if (d == 0) break; d--; }
                else if (d == 0 && x.Kind == K.Semi) break;
                else if (d == 0 && x.IsAny("union", "except", "intersect")) { setOp = true; break; }
            }
            var lim = new List<Tok> { Raw("limit") }; lim.AddRange(expr);
            if (setOp) lim.Add(Raw(")"));
            T.InsertRange(m, lim);
            if (setOp) T.Insert(i, Raw("("));
        }
    }

    // ---------- ORDER BY: SQL Server puts NULLs first when ascending, last when descending ----------
    static readonly HashSet<string> OrderEnd = new() { "offset", "limit", "for", "option", "union", "except", "intersect", "rows", "range", "fetch" };

    void NullsOrder()
    {
        for (int i = 0; i + 1 < T.Count; i++)
        {
            if (!(T[i].Is("order") && T[i + 1].Is("by"))) continue;
            int d = 0, k = i + 2;
            var ends = new List<int>();
            for (; k < T.Count; k++)
            {
                var x = T[k];
                if (x.Kind == K.LP) d++;
                else if (x.Kind == K.RP) { if (d == 0) break; d--; }
                else if (d == 0 && (x.Kind == K.Semi || (x.Kind is K.Word or K.Raw && OrderEnd.Contains(x.Text.Split(' ')[0].ToLowerInvariant())))) break;
                else if (d == 0 && x.Kind == K.Comma) ends.Add(k);
            }
            ends.Add(k);
            for (int n = ends.Count - 1; n >= 0; n--)
            {
                var last = T[ends[n] - 1];
                T.Insert(ends[n], Raw(last.Is("desc") ? "nulls last" : "nulls first"));
            }
        }
    }

    // ---------- LIKE, APPLY, DELETE/INSERT shorthands, table hints, SELECT INTO #t ----------
    static readonly HashSet<string> Hints = new() { "nolock", "readuncommitted", "readcommitted", "rowlock", "updlock", "holdlock", "tablock", "tablockx", "paglock", "xlock", "readpast", "serializable", "repeatableread", "noexpand", "forceseek", "index" };

    void Misc()
    {
        if (T.Count > 1 && T[0].Is("delete") && !T[1].Is("from")) T.Insert(1, Raw("from"));
        if (T.Count > 1 && T[0].Is("insert") && !T[1].Is("into")) T.Insert(1, Raw("into"));
        if (T.Count > 1 && T[0].Is("truncate")) T.Add(Raw("restart identity"));
        for (int i = 0; i < T.Count; i++)
        {
            var t = T[i];
            // ILIKE treats '[' as a plain character and backslash as an escape, so T-SQL patterns
            // such as '[a-c]%' lose their character class.
            if (t.Is("like")) T[i] = Raw("ilike");
            else if (t.Is("into") && i + 1 < T.Count && T[i + 1].Kind == K.Word && T[i + 1].Text.StartsWith('#') && !T[0].Is("insert")) T.Insert(i + 1, Raw("temp"));
            else if (t.Is("with") && i + 1 < T.Count && T[i + 1].Kind == K.LP && i > 0 && T[i - 1].IsName)
            {
                int rp = Close(i + 1);
                // Removed hints take no locks: WITH (UPDLOCK) or HOLDLOCK doesn't block other
                // writers as in SQL Server, and NOLOCK still reads only committed rows.
                if (Slice(i + 2, rp).All(x => x.Kind == K.Comma || (x.Kind == K.Word && Hints.Contains(x.Low)))) { T.RemoveRange(i, rp + 1 - i); i--; }
            }
            else if (t.Kind == K.LP && i > 0 && T[i - 1].IsName && !T[i - 1].Is("as") && i + 2 < T.Count && T[i + 1].Kind == K.Word && Hints.Contains(T[i + 1].Low) && T[i + 2].Kind == K.RP
                     && i > 1 && (T[i - 2].IsAny("from", "join") || T[i - 2].IsName))
            { T.RemoveRange(i, 3); i--; }
            else if (t.IsAny("cross", "outer") && i + 1 < T.Count && T[i + 1].Is("apply"))
            {
                bool outer = t.Is("outer");
                T[i] = Raw(outer ? "left join lateral" : "cross join lateral");
                T.RemoveAt(i + 1);
                if (!outer) continue;
                int k = i + 1;
                if (k < T.Count && T[k].Kind == K.LP) k = Close(k) + 1;
                else { while (k < T.Count && (T[k].IsName || T[k].Kind == K.Dot)) k++; if (k < T.Count && T[k].Kind == K.LP) k = Close(k) + 1; }
                if (k < T.Count && T[k].Is("as")) k++;
                if (k < T.Count && T[k].IsName && !IsClauseWord(T[k])) k++;
                T.Insert(k, Raw("on true"));
            }
        }
    }

    // ---------- derived tables need an alias in PostgreSQL 15 ----------
    static readonly HashSet<string> ClauseWords = new() { "where", "on", "join", "inner", "left", "right", "full", "cross", "outer", "group", "order", "union", "except", "intersect", "having", "limit", "offset", "for", "option", "window", "using", "fetch", "natural" };
    static bool IsClauseWord(Tok t) => (t.Kind == K.Word || t.Kind == K.Raw) && ClauseWords.Contains(t.Text.Split(' ')[0].ToLowerInvariant());

    void DerivedTableAliases()
    {
        for (int i = 1; i < T.Count; i++)
        {
            if (T[i].Kind != K.LP || i + 1 >= T.Count || !(T[i + 1].Is("select") || T[i + 1].Kind == K.LP)) continue;
            if (!InFromClause(i)) continue;
            int rp = Close(i);
            var nx = rp + 1 < T.Count ? T[rp + 1] : null;
            if (nx == null || nx.Kind is K.Semi or K.RP or K.Comma || IsClauseWord(nx))
                T.Insert(rp + 1, Raw("as _t" + (++aliasNo)));
        }
    }

    bool InFromClause(int i)
    {
        var prev = T[i - 1];
        if (prev.IsAny("from", "join") || prev.Kind == K.Raw && prev.Text.EndsWith("lateral")) return true;
        if (prev.Kind != K.Comma) return false;
        int d = 0;
        for (int k = i - 1; k >= 0; k--)
        {
            if (T[k].Kind == K.RP) d++;
            else if (T[k].Kind == K.LP) { if (d == 0) return false; d--; }
            else if (d == 0 && T[k].IsAny("from")) return true;
            else if (d == 0 && T[k].IsAny("select", "where", "set", "values", "on", "by")) return false;
        }
        return false;
    }

    // ---------- DDL ----------
    void Ddl()
    {
        int i = 1;
        bool orAlter = false;
        if (R.Verb == "create" && T.Count > 2 && T[1].Is("or") && T[2].Is("alter")) { orAlter = true; T.RemoveRange(1, 2); T.Insert(1, Raw("or replace")); i = 2; }
        while (i < T.Count && T[i].IsAny("unique", "clustered", "nonclustered"))
        {
            if (T[i].Is("unique")) i++; else T.RemoveAt(i);
        }
        if (i >= T.Count) return;
        string what = T[i].Low;
        switch ((R.Verb, what))
        {
            case ("create", "table"): CreateTable(i); break;
            case ("alter", "table"): AlterTable(i); break;
            case ("create", "index"): CreateIndex(i); break;
            case ("drop", "index"): DropIndex(i); break;
            case ("create", "view"): case ("alter", "view"): View(i, orAlter); break;
            case ("create", "procedure"): case ("create", "proc"): case ("create", "function"): case ("create", "trigger"):
            case ("alter", "procedure"): case ("alter", "proc"): case ("alter", "function"): case ("alter", "trigger"):
                throw new SqlError(2812, "The SQL Server stand-in does not run T-SQL procedures, functions or triggers.");
            case ("create", "database"): case ("create", "schema"): case ("drop", "database"): case ("drop", "schema"):
            case ("alter", "database"): case ("create", "statistics"): case ("drop", "statistics"):
                R.NoOp = true; break;
            case ("drop", "table"): case ("drop", "view"):
                R.DdlRelation = null; break;
        }
    }

    string RelName(int at) => T[at].Low;

    void CreateTable(int i)
    {
        int nameAt = i + 1;
        // '##' names also become PostgreSQL temporary tables that only their own session sees, not
        // shared with other connections as in SQL Server.
        if (T[nameAt].Text.StartsWith('#')) T.Insert(i, Raw("temp"));
        nameAt = T.FindIndex(x => x.Is("table")) + 1;
        R.DdlRelation = RelName(nameAt);
        int lp = T.FindIndex(nameAt, x => x.Kind == K.LP);
        if (lp < 0) return;
        int rp = Close(lp);
        var items = Args(lp, rp).Select(a => TableItem(Slice(a.s, a.e), R.DdlRelation, false)).Where(x => x.Count > 0).ToList();
        var body = new List<Tok>();
        foreach (var it in items) { if (body.Count > 0) body.Add(new Tok(K.Comma, ",")); body.AddRange(it); }
        T.RemoveRange(rp + 1, T.Count - rp - 1);                // ON [PRIMARY] TEXTIMAGE_ON [PRIMARY] WITH (...)
        Replace(lp + 1, rp, body);
    }

    /// <summary>One column definition or table constraint, cleaned of SQL Server storage options.</summary>
    List<Tok> TableItem(List<Tok> it, string table, bool alter)
    {
        if (it.Count == 0) return it;
        var o = new List<Tok>();
        int k = 0;
        bool constraint = it[0].IsAny("constraint", "primary", "unique", "foreign", "check", "index", "default");
        if (it[0].Is("index")) return new List<Tok>();
        if (!constraint)
        {
            o.Add(it[0]);
            k = 1;
            if (k < it.Count && it[k].Is("as")) throw new SqlError(1759, "The SQL Server stand-in does not support computed columns.");
            int ts = k;
            if (k < it.Count && it[k].IsName) k++;
            if (k < it.Count && it[k].Kind == K.LP) { int d = 0; for (; k < it.Count; k++) { if (it[k].Kind == K.LP) d++; else if (it[k].Kind == K.RP && --d == 0) { k++; break; } } }
            o.Add(Raw(TypeMap.Map(it.GetRange(ts, k - ts), true)));
        }
        int keyList = 0; // 1 after PRIMARY KEY / UNIQUE, 2 inside its column list
        for (; k < it.Count; k++)
        {
            var t = it[k];
            if (t.IsAny("clustered", "nonclustered", "rowguidcol", "sparse", "filestream", "persisted")) continue;
            // A _CS_ or _BIN collation is dropped, so the column still compares case-insensitively
            // as citext.
            if (t.Is("collate")) { k++; continue; }
            if (t.Is("not") && k + 2 < it.Count && it[k + 1].Is("for") && it[k + 2].Is("replication")) { k += 2; continue; }
            if (t.Is("identity"))
            {
                // Unlike SQL Server, explicit values go in without SET IDENTITY_INSERT and don't
                // advance the sequence, so later generated values can repeat them.
                string spec = "generated by default as identity";
                if (k + 1 < it.Count && it[k + 1].Kind == K.LP)
                {
                    int e = k + 1; while (it[e].Kind != K.RP) e++;
                    var nums = it.GetRange(k + 2, e - k - 2).Where(x => x.Kind == K.Num || (x.Kind == K.Op && x.Text == "-")).Select(x => x.Text).ToList();
                    var joined = string.Join("", nums.Select(n => n == "-" ? "-" : n + " ")).Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (joined.Length == 2) spec += $" (start with {joined[0]} increment by {joined[1]})";
                    k = e;
                }
                o.Add(Raw(spec)); continue;
            }
            if (t.Is("with") && k + 1 < it.Count && it[k + 1].Kind == K.LP)
            {
                int d = 0; for (k++; k < it.Count; k++) { if (it[k].Kind == K.LP) d++; else if (it[k].Kind == K.RP && --d == 0) break; }
                continue;
            }
            if (t.Is("on") && k + 1 < it.Count && !it[k + 1].IsAny("delete", "update")) { k++; continue; }  // ON [PRIMARY]
            if ((t.Is("key") && k > 0 && it[k - 1].Is("primary")) || t.Is("unique")) { keyList = 1; o.Add(t); continue; }
            if (keyList == 1) keyList = t.Kind == K.LP ? 2 : 0;
            else if (keyList == 2 && t.IsAny("asc", "desc")) continue;
            else if (keyList == 2 && t.Kind == K.RP) keyList = 0;
            // constraint names of keys are index names: schema-wide in PostgreSQL
            if (t.Is("constraint") && k + 2 < it.Count && it[k + 2].IsAny("primary", "unique") && relationExists(it[k + 1].Low))
            {
                o.Add(t); o.Add(new Tok(K.Ident, table + "_" + it[k + 1].Low)); k++; continue;
            }
            o.Add(t);
        }
        return o;
    }

    void AlterTable(int i)
    {
        int nameAt = i + 1;
        R.DdlRelation = RelName(nameAt);
        int j = nameAt + 1;
        // WITH NOCHECK is dropped, so PostgreSQL checks existing rows and a violating row fails
        // the ALTER, which SQL Server would allow.
        if (j + 1 < T.Count && T[j].Is("with") && T[j + 1].IsAny("check", "nocheck")) T.RemoveRange(j, 2);
        if (j >= T.Count) return;
        // NOCHECK CONSTRAINT does nothing here, so the constraint stays enforced, where SQL Server
        // stops enforcing it.
        if (T[j].IsAny("check", "nocheck") && j + 1 < T.Count && T[j + 1].Is("constraint")) { R.NoOp = true; return; }
        var rest = new List<Tok>();
        if (T[j].Is("add"))
        {
            var items = SplitTop(j + 1, T.Count);
            foreach (var (s, e) in items)
            {
                var it = Slice(s, e);
                if (rest.Count > 0) rest.Add(new Tok(K.Comma, ","));
                int def = it.FindIndex(x => x.Is("default"));
                int forAt = it.FindIndex(x => x.Is("for"));
                if (def >= 0 && forAt > def && (it[0].Is("constraint") || it[0].Is("default")))
                {   // ADD [CONSTRAINT n] DEFAULT expr FOR col
                    // The default is not a named constraint here, so a later DROP CONSTRAINT with
                    // its name fails, unlike SQL Server.
                    rest.Add(Raw("alter column")); rest.Add(it[forAt + 1]); rest.Add(Raw("set default"));
                    rest.AddRange(it.GetRange(def + 1, forAt - def - 1));
                    continue;
                }
                rest.Add(Raw("add"));
                rest.AddRange(TableItem(it, R.DdlRelation!, true));
            }
        }
        else if (T[j].Is("alter") && j + 2 < T.Count && T[j + 1].Is("column"))
        {
            var col = T[j + 2];
            int ts = j + 3, k = ts;
            if (k < T.Count && T[k].IsName) k++;
            if (k < T.Count && T[k].Kind == K.LP) k = Close(k) + 1;
            string type = TypeMap.Map(Slice(ts, k), true);
            rest.Add(Raw("alter column")); rest.Add(col); rest.Add(Raw("type " + type + " using")); rest.Add(col); rest.Add(Raw("::" + type));
            var tail = Slice(k, T.Count);
            // With neither NULL nor NOT NULL given, nullability is kept, while SQL Server applies
            // its default nullability, usually making the column nullable.
            if (tail.Count >= 2 && tail[0].Is("not") && tail[1].Is("null")) { rest.Add(Raw(", alter column")); rest.Add(col); rest.Add(Raw("set not null")); }
            else if (tail.Count >= 1 && tail[0].Is("null")) { rest.Add(Raw(", alter column")); rest.Add(col); rest.Add(Raw("drop not null")); }
        }
        else if (T[j].Is("drop"))
        {
            int s0 = j + 1;
            string kind = "column";
            if (T[s0].IsAny("column", "constraint")) { kind = T[s0].Low; s0++; }
            foreach (var (s, e) in SplitTop(s0, T.Count))
            {
                if (rest.Count > 0) rest.Add(new Tok(K.Comma, ","));
                var it = Slice(s, e);
                if (it.Count > 0 && it[0].IsAny("column", "constraint")) { kind = it[0].Low; it.RemoveAt(0); }
                rest.Add(Raw("drop " + kind)); rest.AddRange(it);
            }
        }
        else return;
        Replace(j, T.Count, rest);
    }

    List<(int s, int e)> SplitTop(int from, int to)
    {
        var res = new List<(int, int)>();
        int d = 0, st = from;
        for (int k = from; k < to; k++)
        {
            if (T[k].Kind == K.LP) d++; else if (T[k].Kind == K.RP) d--;
            else if (d == 0 && T[k].Kind == K.Comma) { res.Add((st, k)); st = k + 1; }
        }
        if (to > st) res.Add((st, to));
        return res;
    }

    void CreateIndex(int i)
    {
        int onAt = T.FindIndex(i, x => x.Is("on"));
        if (onAt < 0) return;
        string table = T[onAt + 1].Low;
        T[i + 1] = new Tok(K.Ident, table + "_" + T[i + 1].Low);
        int lp = T.FindIndex(onAt, x => x.Kind == K.LP);
        if (lp < 0) return;
        int k = Close(lp) + 1;
        while (k < T.Count)
        {
            if (T[k].Is("include") && k + 1 < T.Count && T[k + 1].Kind == K.LP) { k = Close(k + 1) + 1; continue; }
            // Dropping IGNORE_DUP_KEY makes a duplicate insert into the unique index fail here,
            // where SQL Server skips that row with a warning.
            if (T[k].Is("with") && k + 1 < T.Count && T[k + 1].Kind == K.LP) { int e = Close(k + 1); T.RemoveRange(k, e + 1 - k); continue; }
            if (T[k].Is("on")) { T.RemoveRange(k, T.Count - k); break; }
            k++;
        }
    }

    void DropIndex(int i)
    {
        // DROP INDEX ix ON t  |  DROP INDEX t.ix
        int k = i + 1;
        if (k + 1 < T.Count && T[k].Is("if") && T[k + 1].Is("exists")) k += 2;
        if (k + 2 < T.Count && T[k + 1].Is("on")) { var n = new Tok(K.Ident, T[k + 2].Low + "_" + T[k].Low); T.RemoveRange(k, T.Count - k); T.Add(n); }
        else if (k + 2 < T.Count && T[k + 1].Kind == K.Dot) { var n = new Tok(K.Ident, T[k].Low + "_" + T[k + 2].Low); T.RemoveRange(k, T.Count - k); T.Add(n); }
    }

    void View(int i, bool orAlter)
    {
        // PostgreSQL's CREATE OR REPLACE VIEW only allows new columns at the end, so an ALTER VIEW
        // that drops, renames or retypes a column fails here, unlike SQL Server.
        if (R.Verb == "alter") { T[0] = Raw("create or replace"); }
        R.DdlRelation = RelName(i + 1);
        int k = i + 2;
        if (k < T.Count && T[k].Kind == K.LP) k = Close(k) + 1;
        if (k < T.Count && T[k].Is("with"))
        {
            int e = k + 1;
            while (e < T.Count && !T[e].Is("as")) e++;
            T.RemoveRange(k, e - k);
        }
    }

    // ---------- output ----------
    static readonly HashSet<string> PgOnlyReserved = new() { "limit", "window", "returning", "similar", "verbose", "freeze", "lateral", "variadic", "placing", "leading", "trailing", "analyse", "analyze", "asymmetric", "symmetric", "ilike", "notnull", "do", "array", "both", "concurrently", "tablesample" };

    public static string Emit(List<Tok> toks)
    {
        var sb = new StringBuilder();
        Tok? prev = null;
        foreach (var t in toks)
        {
            string s = t.Kind switch
            {
                K.Word => Word(t.Text),
                K.Ident => "\"" + t.Text.ToLowerInvariant().Replace("\"", "\"\"") + "\"",
                K.Str => "'" + t.Text.Replace("'", "''") + "'",
                K.Bin => "'\\x" + t.Text + "'::bytea",
                _ => t.Text,
            };
            bool space = prev != null && !(prev.Kind == K.Dot || t.Kind == K.Dot || t.Kind == K.Comma || t.Kind == K.RP || prev.Kind == K.LP);
            if (space) sb.Append(' ');
            sb.Append(s);
            prev = t;
        }
        return sb.ToString();
    }

    static string Word(string w)
    {
        string low = w.ToLowerInvariant();
        bool plain = low.All(c => c is >= 'a' and <= 'z' or >= '0' and <= '9' or '_' or '$');
        return plain && !PgOnlyReserved.Contains(low) ? low : "\"" + low.Replace("\"", "\"\"") + "\"";
    }
}

/// <summary>SQL Server type names to PostgreSQL ones. Text columns made by DDL become citext (case-insensitive, as SQL Server's collation).</summary>
static class TypeMap
{
    public static string Kind(List<Tok> t)
    {
        string n = t.Count > 0 ? t[0].Low : "";
        return n switch
        {
            "nvarchar" or "varchar" or "nchar" or "char" or "ntext" or "text" or "sysname" or "xml" => "string",
            "datetime" or "datetime2" or "smalldatetime" or "date" or "time" or "datetimeoffset" => "date",
            _ => "other",
        };
    }

    public static string Map(List<Tok> t, bool ddl)
    {
        if (t.Count == 0) return "text";
        string n = t[0].Low;
        var args = t.Skip(1).Where(x => x.Kind is K.Num or K.Word).Select(x => x.Low).ToList();
        string a0 = args.Count > 0 ? args[0] : "", a1 = args.Count > 1 ? args[1] : "";
        switch (n)
        {
            case "nvarchar": case "varchar": case "nchar": case "char": case "ntext": case "text": case "sysname": case "xml": case "sql_variant":
                // citext has no length, so nvarchar(50) accepts longer strings that SQL Server
                // refuses. CAST(x AS varchar(3)) isn't cut to 3 characters, and char(n) isn't
                // padded with spaces.
                return "citext";
            case "int": case "integer": return "integer";
            case "bigint": return "bigint";
            // tinyint columns accept negatives and values above 255 here, where SQL Server limits
            // tinyint to 0 through 255.
            case "smallint": case "tinyint": return "smallint";
            case "bit": return "boolean";
            case "decimal": case "numeric": case "dec":
                return a0 == "" ? "numeric(18,0)" : a1 == "" ? $"numeric({a0},0)" : $"numeric({a0},{a1})";
            case "money": return "numeric(19,4)";
            case "smallmoney": return "numeric(10,4)";
            case "float": return a0 != "" && int.TryParse(a0, out var fp) && fp <= 24 ? "real" : "double precision";
            case "real": return "real";
            // Values keep whole milliseconds here, while SQL Server's datetime rounds to 1/300
            // second and smalldatetime to the minute.
            case "datetime": case "smalldatetime": return "timestamp(3)";
            // datetime2 keeps microseconds at most, not SQL Server's 100 ns.
            case "datetime2": return a0 == "" ? "timestamp" : $"timestamp({Math.Min(6, int.Parse(a0))})";
            case "date": return "date";
            case "time": return "time";
            // timestamptz drops the offset, so values come back in the session time zone, not with
            // the offset SQL Server stores.
            case "datetimeoffset": return "timestamptz";
            case "uniqueidentifier": return "uuid";
            // The column is a plain bytea that nothing fills, where SQL Server sets a new
            // rowversion on each insert and update of the row.
            case "varbinary": case "binary": case "image": case "rowversion": case "timestamp": return "bytea";
            default: return Rewriter.Emit(t);
        }
    }
}
