// T-SQL tokenizer and statement parser for the SQL Server stand-in (see Program.cs).
// A batch becomes a tree of statements: plain statements (token lists), IF/ELSE and BEGIN...END blocks.
// Statements need no ';' between them: a statement ends where a token at paren depth 0 starts another one.
using System.Text;

namespace SqlServerStandIn;

enum K { Word, Ident, Str, Num, Bin, Var, SysVar, Op, LP, RP, Comma, Semi, Dot, Raw }

sealed class Tok
{
    public K Kind;
    public string Text = "";   // Word: as written; Ident: name without brackets; Str: content; Var: with '@'; Raw: emitted verbatim
    public bool LineStart;     // first token on its line (for GO)
    public Tok(K k, string t, bool ls = false) { Kind = k; Text = t; LineStart = ls; }
    public bool Is(string w) => Kind == K.Word && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase);
    public bool IsAny(params string[] ws) => Kind == K.Word && ws.Any(w => string.Equals(Text, w, StringComparison.OrdinalIgnoreCase));
    public bool IsName => Kind == K.Word || Kind == K.Ident;
    public string Low => Text.ToLowerInvariant();
    public static Tok R(string s) => new(K.Raw, s);
    public override string ToString() => Kind + ":" + Text;
}

static class Lexer
{
    public static List<Tok> Lex(string s)
    {
        var list = new List<Tok>();
        int i = 0, n = s.Length;
        bool lineStart = true;
        while (i < n)
        {
            char c = s[i];
            if (c == '\n') { lineStart = true; i++; continue; }
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*')
            {
                int depth = 0;
                do
                {
                    if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
                    else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { depth--; i += 2; }
                    else { if (s[i] == '\n') lineStart = true; i++; }
                } while (i < n && depth > 0);
                continue;
            }
            bool ls = lineStart; lineStart = false;
            int st = i;
            // The N prefix is dropped, so N'abc' and 'abc' give the same Str token. SQL Server
            // types the first as nvarchar and the second as varchar.
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
            if (c == '\'') { list.Add(new Tok(K.Str, ReadQuoted(s, ref i, '\'', '\''), ls)); continue; }
            if (c == '[') { list.Add(new Tok(K.Ident, ReadQuoted(s, ref i, '[', ']'), ls)); continue; }
            if (c == '"') { list.Add(new Tok(K.Ident, ReadQuoted(s, ref i, '"', '"'), ls)); continue; }
            if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
            {
                i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++;
                list.Add(new Tok(K.Bin, s.Substring(st + 2, i - st - 2), ls)); continue;
            }
            if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || ((s[i + 1] == '+' || s[i + 1] == '-') && i + 2 < n && char.IsDigit(s[i + 2]))))
                { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
                list.Add(new Tok(K.Num, s.Substring(st, i - st), ls)); continue;
            }
            if (c == '@')
            {
                bool sys = i + 1 < n && s[i + 1] == '@';
                i += sys ? 2 : 1;
                while (i < n && IsIdentChar(s[i])) i++;
                list.Add(new Tok(sys ? K.SysVar : K.Var, s.Substring(st, i - st), ls)); continue;
            }
            if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < n && IsIdentChar(s[i])) i++;
                list.Add(new Tok(K.Word, s.Substring(st, i - st), ls)); continue;
            }
            i++;
            switch (c)
            {
                case '(': list.Add(new Tok(K.LP, "(", ls)); continue;
                case ')': list.Add(new Tok(K.RP, ")", ls)); continue;
                case ',': list.Add(new Tok(K.Comma, ",", ls)); continue;
                case ';': list.Add(new Tok(K.Semi, ";", ls)); continue;
                case '.': list.Add(new Tok(K.Dot, ".", ls)); continue;
            }
            string two = i < n ? s.Substring(st, 2) : "";
            if (two is "<>" or "!=" or "<=" or ">=" or "!<" or "!>" or "+=" or "-=" or "::") { i++; list.Add(new Tok(K.Op, two, ls)); continue; }
            list.Add(new Tok(K.Op, c.ToString(), ls));
        }
        return list;
    }

    static bool IsIdentChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#' || c == '$' || c == '@';

    static string ReadQuoted(string s, ref int i, char open, char close)
    {
        var sb = new StringBuilder();
        i++; // opening
        while (i < s.Length)
        {
            if (s[i] == close)
            {
                if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; }
                i++; return sb.ToString();
            }
            sb.Append(s[i++]);
        }
        throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
    }
}

// ---- statements ----
abstract class Stmt { }
sealed class SqlStmt : Stmt { public List<Tok> Toks = new(); }
sealed class IfStmt : Stmt { public List<Tok> Cond = new(); public Stmt? Then, Else; }
sealed class BlockStmt : Stmt { public List<Stmt> Body = new(); }
sealed class WhileStmt : Stmt { public List<Tok> Cond = new(); public Stmt? Body; }

sealed class Parser
{
    readonly List<Tok> t; int p;
    Parser(List<Tok> toks) { t = toks; }

    static readonly HashSet<string> StartWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "select", "insert", "update", "delete", "create", "alter", "drop", "truncate", "if", "begin", "end", "else",
        "declare", "set", "exec", "execute", "print", "use", "commit", "rollback", "save", "go", "with", "return",
        "while", "merge", "grant", "deny", "revoke", "raiserror", "throw",
    };

    public static List<Stmt> Parse(string sql)
    {
        var ps = new Parser(Lexer.Lex(sql));
        var list = new List<Stmt>();
        while (true)
        {
            var s = ps.Next();
            if (s == null) break;
            list.Add(s);
        }
        return list;
    }

    Tok? Peek(int k = 0) => p + k < t.Count ? t[p + k] : null;

    Stmt? Next()
    {
        while (p < t.Count && (t[p].Kind == K.Semi || IsGo(p))) p++;
        if (p >= t.Count) return null;
        var tok = t[p];
        if (tok.Is("end") || tok.Is("else")) throw new SqlError(156, "Incorrect syntax near the keyword '" + tok.Text.ToUpperInvariant() + "'.");
        if (tok.Is("if") || tok.Is("while"))
        {
            bool isIf = tok.Is("if");
            p++;
            var cond = new List<Tok>();
            int depth = 0;
            while (p < t.Count)
            {
                var x = t[p];
                if (x.Kind == K.LP) depth++;
                else if (x.Kind == K.RP) depth--;
                else if (depth == 0 && x.Kind == K.Word && StartWords.Contains(x.Text) && !x.Is("with")) break;
                cond.Add(x); p++;
            }
            var body = Next() ?? throw new SqlError(102, "Incorrect syntax near the end of the batch.");
            if (!isIf) return new WhileStmt { Cond = cond, Body = body };
            var ifs = new IfStmt { Cond = cond, Then = body };
            while (p < t.Count && t[p].Kind == K.Semi) p++;
            if (p < t.Count && t[p].Is("else")) { p++; ifs.Else = Next(); }
            return ifs;
        }
        if (tok.Is("begin") && !(Peek(1) is { } nx && nx.IsAny("tran", "transaction", "distributed")))
        {
            p++;
            bool tryBlock = Peek() is { } tb && tb.IsAny("try", "catch");
            if (tryBlock) p++;
            var blk = new BlockStmt();
            while (true)
            {
                while (p < t.Count && t[p].Kind == K.Semi) p++;
                if (p >= t.Count) throw new SqlError(102, "Incorrect syntax near the end of the batch (BEGIN without END).");
                // TRY and CATCH are only skipped after BEGIN and END. A TRY block comes back as a
                // plain block with no tie to the CATCH block after it. SQL Server rejects a BEGIN
                // TRY with no BEGIN CATCH right after it, or an END that does not match its
                // BEGIN's kind, but both parse here.
                if (t[p].Is("end")) { p++; if (tryBlock && Peek() is { } te && te.IsAny("try", "catch")) p++; break; }
                blk.Body.Add(Next()!);
            }
            return blk;
        }
        return Simple();
    }

    /// <summary>
    /// The SQL Server engine does not accept GO; client tools split batches there, and sqlcmd and
    /// SSMS run the batch n times for "GO n". Here GO, and a count on the same line, are only
    /// skipped between statements. The text after it is parsed in the same list, and nothing is
    /// repeated.
    /// </summary>
    bool IsGo(int i) => t[i].Is("go") && t[i].LineStart && (i + 1 >= t.Count || t[i + 1].LineStart || t[i + 1].Kind == K.Num && (i + 2 >= t.Count || t[i + 2].LineStart));

    SqlStmt Simple()
    {
        var s = new SqlStmt();
        string k0 = t[p].Low;
        string main = k0 == "with" ? "" : k0;       // the DML verb after a CTE list
        bool sawSelect = false, sawValues = false, sawSet = false, sawAs = false;
        int depth = 0, caseDepth = 0;
        s.Toks.Add(t[p++]);
        while (p < t.Count)
        {
            var x = t[p];
            if (x.Kind == K.LP) depth++;
            else if (x.Kind == K.RP) { if (depth == 0) break; depth--; }
            else if (x.Kind == K.Semi && depth == 0) break;
            else if (x.Is("case")) caseDepth++;
            else if (x.Is("end") && caseDepth > 0) caseDepth--;
            else if (depth == 0 && caseDepth == 0 && x.Kind == K.Word && StartWords.Contains(x.Text))
            {
                if (IsGo(p)) break;
                var prev = s.Toks[^1];
                string w = x.Low;
                bool cont = false;
                switch (w)
                {
                    case "select":
                        cont = prev.IsAny("union", "all", "except", "intersect")
                               || (main == "insert" && !sawValues && !sawSelect)
                               || (k0 == "create" && sawAs && !sawSelect)
                               || (k0 == "with" && main == "");
                        if (k0 == "with" && main == "") main = "select";
                        break;
                    case "insert": case "update": case "delete": case "merge":
                        bool fkAction = prev.Is("on") && w is "update" or "delete" && k0 is "create" or "alter";   // ON DELETE CASCADE
                        cont = fkAction || (k0 == "with" && main == "");
                        if (k0 == "with" && main == "" && !fkAction) main = w;
                        break;
                    case "set":
                        cont = (main == "update" && !sawSet) || (prev.IsAny("delete", "update") && k0 is "create" or "alter");
                        if (main == "update") sawSet = true;
                        break;
                    case "alter":
                        cont = k0 == "alter" && Peek(1) is { } nc && nc.Is("column");
                        break;
                    case "exec": case "execute":
                        cont = main == "insert" && !sawValues && !sawSelect;
                        break;
                    case "with":
                        cont = !IsCteStart(p) || prev.Is("as");
                        break;
                    case "drop":
                        cont = k0 == "alter" && Peek(1) is { } nd && nd.IsAny("column", "constraint");   // ALTER TABLE t DROP COLUMN
                        break;
                    case "create":
                        cont = false; break;
                }
                if (!cont) break;
                if (w == "select") sawSelect = true;
            }
            if (depth == 0 && x.Is("values")) sawValues = true;
            if (depth == 0 && x.Is("as")) sawAs = true;
            s.Toks.Add(x); p++;
        }
        return s;
    }

    // WITH name AS ( | WITH name (cols) AS (
    bool IsCteStart(int i)
    {
        int j = i + 1;
        if (j >= t.Count || !t[j].IsName) return false;
        j++;
        if (j < t.Count && t[j].Kind == K.LP)
        {
            int d = 0;
            for (; j < t.Count; j++) { if (t[j].Kind == K.LP) d++; else if (t[j].Kind == K.RP && --d == 0) break; }
            j++;
        }
        return j + 1 < t.Count && t[j].Is("as") && t[j + 1].Kind == K.LP;
    }
}

sealed class SqlError : Exception
{
    public int Number; public byte Class;
    public SqlError(int number, string msg, byte cls = 16) : base(msg) { Number = number; Class = cls; }
}
