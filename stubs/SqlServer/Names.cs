// Spelling of names for the SQL Server stand-in (see Program.cs). PostgreSQL folds names to lower case; .NET code reads
// columns by the name its SQL wrote (dr["Title"], AS [ItemCount]). Result columns get the spelling the statement used,
// else the one the CREATE/ALTER TABLE or CREATE VIEW used, kept in the side table tds_names (survives restarts).
using Npgsql;

namespace SqlServerStandIn;

static class Names
{
    static readonly object Lock = new();
    static Dictionary<string, Dictionary<string, string>> map = new();   // rel -> col ('' = the relation) -> spelling

    public static void Load(NpgsqlConnection c)
    {
        var m = new Dictionary<string, Dictionary<string, string>>();
        using var cmd = new NpgsqlCommand("select rel, col, spelling from tds_names", c);
        using var r = cmd.ExecuteReader();
        while (r.Read()) Rel(m, r.GetString(0))[r.GetString(1)] = r.GetString(2);
        lock (Lock) map = m;
    }

    static Dictionary<string, string> Rel(Dictionary<string, Dictionary<string, string>> m, string rel)
    {
        if (!m.TryGetValue(rel, out var d)) m[rel] = d = new Dictionary<string, string>();
        return d;
    }

    /// <summary>After DDL on a relation: store how the statement spelled the relation and its columns.</summary>
    public static void Save(NpgsqlConnection c, NpgsqlTransaction? tx, string rel, Rewritten rw)
    {
        var cols = new List<string>();
        using (var q = new NpgsqlCommand("select a.attname from pg_attribute a where a.attrelid = to_regclass(quote_ident($1)) and a.attnum > 0 and not a.attisdropped", c, tx))
        {
            q.Parameters.Add(new NpgsqlParameter { Value = rel });
            using var r = q.ExecuteReader();
            while (r.Read()) cols.Add(r.GetString(0));
        }
        var found = new Dictionary<string, string>();
        if (rw.AllNames.TryGetValue(rel, out var rs)) found[""] = rs;
        foreach (var col in cols)
        {
            string? s = rw.Aliases.GetValueOrDefault(col) ?? rw.SelectNames.GetValueOrDefault(col) ?? rw.AllNames.GetValueOrDefault(col);
            if (s != null) found[col] = s;
        }
        foreach (var (col, sp) in found)
        {
            using var up = new NpgsqlCommand("insert into tds_names (rel, col, spelling) values ($1, $2, $3) on conflict (rel, col) do update set spelling = excluded.spelling", c, tx);
            up.Parameters.Add(new NpgsqlParameter { Value = rel });
            up.Parameters.Add(new NpgsqlParameter { Value = col });
            up.Parameters.Add(new NpgsqlParameter { Value = sp });
            up.ExecuteNonQuery();
        }
        lock (Lock) { var d = Rel(map, rel); foreach (var (col, sp) in found) d[col] = sp; }
    }

    /// <summary>The name a result column gets back: as this statement spelled it, else as its table's DDL did.</summary>
    public static string ColumnName(string pg, Rewritten rw)
    {
        if (pg == "?column?") return "";
        if (rw.Aliases.TryGetValue(pg, out var s) || rw.SelectNames.TryGetValue(pg, out s)) return s;
        lock (Lock)
        {
            foreach (var w in rw.Words)
                if (map.TryGetValue(w, out var d) && d.TryGetValue(pg, out s)) return s;
            if (rw.AllNames.TryGetValue(pg, out s)) return s;
            foreach (var d in map.Values)
                if (d.TryGetValue(pg, out s)) return s;
        }
        return pg;
    }
}
