// SQL Server stand-in.
//
// Stands in for Microsoft SQL Server, which cannot be had on these machines: a small TDS 7.4 server (written from the
// public MS-TDS specification) that Mono's System.Data.SqlClient - and Entity Framework 6's SQL Server provider over it -
// connects to unchanged, and that runs what it receives on PostgreSQL 15, rewriting SQL Server's dialect by rules
// (Lexer.cs, Rewriter.cs, PgSetup.cs). No encryption; any login is accepted; every database name maps to the one
// PostgreSQL database.
//
// Start:  dotnet SqlServer.dll [--port 1433] [--pg "Host=127.0.0.1;Port=5432;Username=postgres;Database=portal"]
//                              [--catalog Portal] [--verbose]
// or the environment: SQLSERVER_STANDIN_PORT, SQLSERVER_STANDIN_PG (an Npgsql connection string),
//                     SQLSERVER_STANDIN_CATALOG, SQLSERVER_STANDIN_VERBOSE=1 (logs every statement and its rewrite).
// It listens on 127.0.0.1 only. At start it creates the PostgreSQL database if it is missing and (re)runs its setup
// (idempotent); the PostgreSQL role should be a superuser (the int<->bit assignment casts change pg_cast).
// The site then connects with: Data Source=127.0.0.1,1433;Initial Catalog=Portal;User ID=sa;Password=...;
using System.Net;
using System.Net.Sockets;
using Npgsql;

namespace SqlServerStandIn;

sealed class Config
{
    public int Port = 1433;
    public string PgConnectionString = "Host=127.0.0.1;Port=5432;Username=postgres;Database=portal";
    public string Catalog = "Portal";
    public bool Verbose;
}

static class Program
{
    static int Main(string[] args)
    {
        AppContext.SetSwitch("Npgsql.EnableSqlRewriting", false);   // $1 parameters, one statement per command
        var cfg = new Config();
        string? Env(string n) => Environment.GetEnvironmentVariable(n) is { Length: > 0 } v ? v : null;
        if (Env("SQLSERVER_STANDIN_PORT") is { } ep) cfg.Port = int.Parse(ep);
        if (Env("SQLSERVER_STANDIN_PG") is { } epg) cfg.PgConnectionString = epg;
        if (Env("SQLSERVER_STANDIN_CATALOG") is { } ec) cfg.Catalog = ec;
        cfg.Verbose = Env("SQLSERVER_STANDIN_VERBOSE") is "1" or "true";
        for (int i = 0; i < args.Length; i++)
        {
            string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException("missing value for " + args[i]);
            switch (args[i])
            {
                case "--port": cfg.Port = int.Parse(Next()); break;
                case "--pg": cfg.PgConnectionString = Next(); break;
                case "--catalog": cfg.Catalog = Next(); break;
                case "--verbose": cfg.Verbose = true; break;
                default: Console.Error.WriteLine("usage: SqlServer [--port N] [--pg NPGSQL-CONNECTION-STRING] [--catalog NAME] [--verbose]"); return 2;
            }
        }
        var csb = new NpgsqlConnectionStringBuilder(cfg.PgConnectionString);
        if (string.IsNullOrEmpty(csb.Database)) csb.Database = "portal";
        csb.CommandTimeout = 0;                    // the client's own timeout sends an attention
        csb.IncludeErrorDetail = true;
        csb.Timezone ??= TimeZoneInfo.Local.Id;    // getdate() = the local time the site's DateTime.Now has
        cfg.PgConnectionString = csb.ConnectionString;

        for (int attempt = 1; ; attempt++)
        {
            try
            {
                PgSetup.EnsureDatabase(cfg.PgConnectionString);
                using var c = new NpgsqlConnection(cfg.PgConnectionString);
                c.Open();
                PgSetup.Run(c, cfg.Catalog);
                c.ReloadTypes();                   // citext may have just been created
                Names.Load(c);
                break;
            }
            catch (Exception e) when (attempt < 30 && e is not PostgresException && e is NpgsqlException or System.Net.Sockets.SocketException)
            {
                Console.Error.WriteLine($"[sqlserver-standin] waiting for PostgreSQL: {e.Message}");
                Thread.Sleep(1000);
            }
        }

        var listener = new TcpListener(IPAddress.Loopback, cfg.Port);
        listener.Start();
        Console.Error.WriteLine($"[sqlserver-standin] listening on 127.0.0.1:{cfg.Port}, PostgreSQL database {csb.Database} on {csb.Host}:{csb.Port}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            new Thread(() =>
            {
                using (client) new Session(client.GetStream(), cfg).Run();
            }) { IsBackground = true }.Start();
        }
    }
}
