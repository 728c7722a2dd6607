// Database setup for the SQL Server stand-in (see Program.cs): creates the target database if it is missing, then
// (idempotently, at every start) what lets T-SQL's rules hold in PostgreSQL: citext, '+' on text, '=' and '<>' between
// boolean and integer, int<->boolean assignment casts, T-SQL functions, sys.* and INFORMATION_SCHEMA views, and the
// side table that keeps the spelling of names as the DDL wrote them.
using Npgsql;

namespace SqlServerStandIn;

/// <summary>
/// Some T-SQL functions here differ from SQL Server. datalength counts two bytes per character even
/// for varchar text. isnumeric rejects strings such as '$' or '1,000', which SQL Server counts as
/// numeric. object_id ignores its type argument. stuff returns text where SQL Server returns NULL
/// for a start past the end. scope_identity() is lastval(), the session's last sequence value from
/// any table, not limited to the current scope as in SQL Server.
/// </summary>
static class PgSetup
{
    public static void EnsureDatabase(string connString)
    {
        var b = new NpgsqlConnectionStringBuilder(connString);
        string db = b.Database ?? "portal";
        var admin = new NpgsqlConnectionStringBuilder(connString) { Database = "postgres", Pooling = false };
        using var c = new NpgsqlConnection(admin.ConnectionString);
        c.Open();
        using (var q = new NpgsqlCommand("select 1 from pg_database where datname = $1", c))
        {
            q.Parameters.Add(new NpgsqlParameter { Value = db });
            if (q.ExecuteScalar() != null) return;
        }
        using var cr = new NpgsqlCommand($"create database \"{db.Replace("\"", "\"\"")}\" encoding 'UTF8' template template0", c);
        cr.ExecuteNonQuery();
        Console.Error.WriteLine($"[sqlserver-standin] created database {db}");
    }

    /// <summary>
    /// sys.objects gives now() for create_date and modify_date and schema 1 for every relation,
    /// where SQL Server gives real dates and schemas. INFORMATION_SCHEMA.COLUMNS gives PostgreSQL
    /// type names such as citext or integer as data_type, where SQL Server gives names like
    /// nvarchar. INFORMATION_SCHEMA.VIEWS has a null view_definition, where SQL Server gives the
    /// view text.
    /// </summary>
    public static void Run(NpgsqlConnection c, string catalog)
    {
        foreach (var raw in Script.Split("\n;;\n"))
        {
            var sql = raw.Trim();
            if (sql.Length == 0) continue;
            // This catalog fixes several answers whatever their argument, where SQL Server looks
            // the argument up: db_name() gives the catalog for any id and db_id() always gives 5.
            // user_name() and schema_name() always give dbo, and suser_sname() always gives sa.
            sql = sql.Replace("{CATALOG}", catalog.Replace("'", "''"));
            try { using var cmd = new NpgsqlCommand(sql, c); cmd.ExecuteNonQuery(); }
            catch (PostgresException e) when (e.SqlState is "42723" or "42710" or "42P07" or "23505")
            { /* already there */ }
            catch (PostgresException e) when (e.SqlState == "42501")
            { Console.Error.WriteLine("[sqlserver-standin] setup step needs a superuser, skipped: " + e.MessageText); }
        }
    }

    /// <summary>
    /// Date functions keep us_english defaults only. datepart(weekday) counts Sunday as 1 whatever
    /// SET DATEFIRST says. datepart(week) gives the ISO week, not SQL Server's count from the week
    /// holding January 1. microsecond in dateadd and datediff falls through to days. CONVERT styles
    /// not listed, such as 0 or 100, give yyyy-mm-dd hh:mi:ss, where SQL Server gives 'mon dd yyyy
    /// hh:miAM'.
    /// </summary>
    const string Script = """
create extension if not exists citext
;;
create table if not exists tds_names (rel text not null, col text not null, spelling text not null, primary key (rel, col))
;;
update pg_catalog.pg_cast set castcontext = 'a' where castcontext = 'e' and
  ((castsource = 'integer'::regtype and casttarget = 'boolean'::regtype) or (castsource = 'boolean'::regtype and casttarget = 'integer'::regtype))
;;
create or replace function tsql_concat(text, text) returns text language sql immutable strict as 'select $1 || $2'
;;
create operator + (leftarg = text, rightarg = text, function = tsql_concat)
;;
create or replace function tsql_booleq(boolean, integer) returns boolean language sql immutable as 'select $1 = ($2 <> 0)'
;;
create or replace function tsql_boolne(boolean, integer) returns boolean language sql immutable as 'select $1 <> ($2 <> 0)'
;;
create or replace function tsql_intbooleq(integer, boolean) returns boolean language sql immutable as 'select ($1 <> 0) = $2'
;;
create or replace function tsql_intboolne(integer, boolean) returns boolean language sql immutable as 'select ($1 <> 0) <> $2'
;;
create operator = (leftarg = boolean, rightarg = integer, function = tsql_booleq)
;;
create operator <> (leftarg = boolean, rightarg = integer, function = tsql_boolne)
;;
create operator = (leftarg = integer, rightarg = boolean, function = tsql_intbooleq)
;;
create operator <> (leftarg = integer, rightarg = boolean, function = tsql_intboolne)
;;
create or replace function tsql_tsadd(timestamp, integer) returns timestamp language sql immutable strict as 'select $1 + $2 * interval ''1 day'''
;;
create or replace function tsql_tssub(timestamp, integer) returns timestamp language sql immutable strict as 'select $1 - $2 * interval ''1 day'''
;;
create operator + (leftarg = timestamp, rightarg = integer, function = tsql_tsadd)
;;
create operator - (leftarg = timestamp, rightarg = integer, function = tsql_tssub)
;;
create or replace function tsql_sum_i2(integer, smallint) returns integer language sql immutable as 'select case when $2 is null then $1 when $1 is null then $2::integer else $1 + $2 end'
;;
create aggregate tsql_sum(integer) (sfunc = int4pl, stype = integer)
;;
create aggregate tsql_sum(smallint) (sfunc = tsql_sum_i2, stype = integer)
;;
create aggregate tsql_sum(bigint) (sfunc = int8pl, stype = bigint)
;;
create aggregate tsql_sum(numeric) (sfunc = numeric_add, stype = numeric)
;;
create aggregate tsql_sum(double precision) (sfunc = float8pl, stype = double precision)
;;
create aggregate tsql_sum(real) (sfunc = float4pl, stype = real)
;;
do $$ declare t text; begin
  foreach t in array array['integer', 'smallint', 'bigint', 'numeric', 'double precision', 'real'] loop
    execute format('create or replace function tsql_avg_acc(numeric[], %s) returns numeric[] language sql immutable as %L', t,
      'select case when $2 is null then $1 else array[$1[1] + 1, $1[2] + $2::numeric] end');
  end loop; end $$
;;
create or replace function tsql_avg_int(numeric[]) returns integer language sql immutable as 'select case when $1[1] = 0 then null else trunc($1[2] / $1[1])::integer end'
;;
create or replace function tsql_avg_big(numeric[]) returns bigint language sql immutable as 'select case when $1[1] = 0 then null else trunc($1[2] / $1[1])::bigint end'
;;
create or replace function tsql_avg_num(numeric[]) returns numeric language sql immutable as 'select case when $1[1] = 0 then null else round($1[2] / $1[1], greatest(6, scale($1[2]))) end'
;;
create or replace function tsql_avg_flt(numeric[]) returns double precision language sql immutable as 'select case when $1[1] = 0 then null else ($1[2] / $1[1])::double precision end'
;;
create aggregate tsql_avg(integer) (sfunc = tsql_avg_acc, stype = numeric[], finalfunc = tsql_avg_int, initcond = '{0,0}')
;;
create aggregate tsql_avg(smallint) (sfunc = tsql_avg_acc, stype = numeric[], finalfunc = tsql_avg_int, initcond = '{0,0}')
;;
create aggregate tsql_avg(bigint) (sfunc = tsql_avg_acc, stype = numeric[], finalfunc = tsql_avg_big, initcond = '{0,0}')
;;
create aggregate tsql_avg(numeric) (sfunc = tsql_avg_acc, stype = numeric[], finalfunc = tsql_avg_num, initcond = '{0,0}')
;;
create aggregate tsql_avg(double precision) (sfunc = tsql_avg_acc, stype = numeric[], finalfunc = tsql_avg_flt, initcond = '{0,0}')
;;
create aggregate tsql_avg(real) (sfunc = tsql_avg_acc, stype = numeric[], finalfunc = tsql_avg_flt, initcond = '{0,0}')
;;
create or replace function scope_identity() returns numeric language plpgsql stable as $$
begin return lastval(); exception when others then return null; end $$
;;
create or replace function tsql_version() returns text language sql stable as
$$ select 'Microsoft SQL Server 2016 (SP2) - 13.0.5026.0 (X64) (SQL Server stand-in on ' || version() || ')' $$
;;
create or replace function len(anyelement) returns integer language sql immutable strict as 'select length(rtrim($1::text))'
;;
create or replace function datalength(text) returns integer language sql immutable strict as 'select 2 * length($1)'
;;
create or replace function datalength(bytea) returns integer language sql immutable strict as 'select octet_length($1)'
;;
create or replace function charindex(text, text, integer default 1) returns integer language sql immutable as $$
select case when $1 is null or $2 is null then null
            else coalesce(nullif(strpos(lower(substr($2, greatest(coalesce($3, 1), 1))), lower($1)), 0) + greatest(coalesce($3, 1), 1) - 1, 0) end $$
;;
create or replace function replicate(text, integer) returns text language sql immutable strict as 'select repeat($1, $2)'
;;
create or replace function space(integer) returns text language sql immutable strict as 'select repeat('' '', $1)'
;;
create or replace function stuff(text, integer, integer, text) returns text language sql immutable as 'select overlay($1 placing coalesce($4, '''') from $2 for $3)'
;;
create or replace function square(double precision) returns double precision language sql immutable strict as 'select $1 * $1'
;;
create or replace function round(double precision, integer) returns double precision language sql immutable strict as 'select round($1::numeric, $2)::double precision'
;;
create or replace function isnumeric(text) returns integer language sql immutable as $$ select case when $1 ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' then 1 else 0 end $$
;;
create or replace function year(timestamp) returns integer language sql immutable strict as 'select extract(year from $1)::integer'
;;
create or replace function month(timestamp) returns integer language sql immutable strict as 'select extract(month from $1)::integer'
;;
create or replace function day(timestamp) returns integer language sql immutable strict as 'select extract(day from $1)::integer'
;;
create or replace function tsql_part(text) returns text language sql immutable as $$
select case lower($1)
  when 'yy' then 'year' when 'yyyy' then 'year' when 'qq' then 'quarter' when 'q' then 'quarter'
  when 'mm' then 'month' when 'm' then 'month' when 'dy' then 'dayofyear' when 'y' then 'dayofyear'
  when 'dd' then 'day' when 'd' then 'day' when 'wk' then 'week' when 'ww' then 'week' when 'dw' then 'weekday' when 'w' then 'weekday'
  when 'hh' then 'hour' when 'mi' then 'minute' when 'n' then 'minute' when 'ss' then 'second' when 's' then 'second'
  when 'ms' then 'millisecond' when 'mcs' then 'microsecond' else lower($1) end $$
;;
create or replace function dateadd(text, double precision, timestamp) returns timestamp language sql immutable as $$
select case tsql_part($1)
  when 'year' then $3 + make_interval(years => trunc($2)::int) when 'quarter' then $3 + make_interval(months => 3 * trunc($2)::int)
  when 'month' then $3 + make_interval(months => trunc($2)::int) when 'week' then $3 + make_interval(days => 7 * trunc($2)::int)
  when 'hour' then $3 + trunc($2) * interval '1 hour' when 'minute' then $3 + trunc($2) * interval '1 minute'
  when 'second' then $3 + trunc($2) * interval '1 second' when 'millisecond' then $3 + trunc($2) * interval '1 millisecond'
  else $3 + make_interval(days => trunc($2)::int) end $$
;;
create or replace function datediff(text, timestamp, timestamp) returns integer language sql immutable as $$
select case tsql_part($1)
  when 'year' then extract(year from $3) - extract(year from $2)
  when 'quarter' then (extract(year from $3) * 4 + extract(quarter from $3)) - (extract(year from $2) * 4 + extract(quarter from $2))
  when 'month' then (extract(year from $3) * 12 + extract(month from $3)) - (extract(year from $2) * 12 + extract(month from $2))
  when 'week' then (($3::date - extract(dow from $3)::int) - ($2::date - extract(dow from $2)::int)) / 7
  when 'hour' then floor(extract(epoch from date_trunc('hour', $3)) / 3600) - floor(extract(epoch from date_trunc('hour', $2)) / 3600)
  when 'minute' then floor(extract(epoch from date_trunc('minute', $3)) / 60) - floor(extract(epoch from date_trunc('minute', $2)) / 60)
  when 'second' then floor(extract(epoch from date_trunc('second', $3))) - floor(extract(epoch from date_trunc('second', $2)))
  when 'millisecond' then floor(extract(epoch from $3) * 1000) - floor(extract(epoch from $2) * 1000)
  else $3::date - $2::date end::integer $$
;;
create or replace function datepart(text, timestamp) returns integer language sql immutable as $$
select case tsql_part($1)
  when 'weekday' then extract(dow from $2) + 1 when 'dayofyear' then extract(doy from $2)
  when 'week' then extract(week from $2) when 'millisecond' then extract(milliseconds from $2)::int % 1000
  else floor(date_part(tsql_part($1), $2)) end::integer $$
;;
create or replace function datename(text, timestamp) returns text language sql immutable as $$
select case tsql_part($1) when 'month' then to_char($2, 'FMMonth') when 'weekday' then to_char($2, 'FMDay')
  else datepart($1, $2)::text end $$
;;
create or replace function tsql_fmt(timestamp, integer) returns text language sql immutable as $$
select case
  when $2 = 101 then to_char($1, 'MM/DD/YYYY') when $2 = 102 then to_char($1, 'YYYY.MM.DD') when $2 = 103 then to_char($1, 'DD/MM/YYYY')
  when $2 = 104 then to_char($1, 'DD.MM.YYYY') when $2 = 105 then to_char($1, 'DD-MM-YYYY') when $2 = 108 then to_char($1, 'HH24:MI:SS')
  when $2 = 110 then to_char($1, 'MM-DD-YYYY') when $2 = 111 then to_char($1, 'YYYY/MM/DD') when $2 = 112 then to_char($1, 'YYYYMMDD')
  when $2 in (20, 120) then to_char($1, 'YYYY-MM-DD HH24:MI:SS') when $2 in (21, 121, 25) then to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS')
  when $2 = 23 then to_char($1, 'YYYY-MM-DD') when $2 in (126, 127) then to_char($1, 'YYYY-MM-DD"T"HH24:MI:SS.MS')
  when $2 = 1 then to_char($1, 'MM/DD/YY') when $2 = 3 then to_char($1, 'DD/MM/YY') when $2 = 12 then to_char($1, 'YYMMDD')
  else to_char($1, 'YYYY-MM-DD HH24:MI:SS') end $$
;;
create or replace function tsql_fmt(text, integer) returns text language sql immutable as 'select $1'
;;
create or replace function tsql_fmt(double precision, integer) returns text language sql immutable as 'select $1::text'
;;
create or replace function tsql_todate(text, integer) returns timestamp language sql immutable as $$
select case
  when $1 is null then null
  when $2 in (101, 110) then to_timestamp($1, 'MM/DD/YYYY')::timestamp
  when $2 in (103, 104, 105) then to_timestamp($1, 'DD/MM/YYYY')::timestamp
  when $2 in (102, 111) then to_timestamp($1, 'YYYY/MM/DD')::timestamp
  when $2 = 112 then to_timestamp($1, 'YYYYMMDD')::timestamp
  else $1::timestamp end $$
;;
create or replace function tsql_todate(timestamp, integer) returns timestamp language sql immutable as 'select $1'
;;
create or replace function tsql_objname(text) returns text language sql immutable as $$
select lower(regexp_replace(regexp_replace(replace(replace($1, '[', ''), ']', ''), '^.*\.', ''), '"', '', 'g')) $$
;;
create or replace function object_id(text, text default null) returns integer language sql stable as
  'select to_regclass(quote_ident(tsql_objname($1)))::oid::integer'
;;
create or replace function ident_current(text) returns numeric language plpgsql stable as $$
declare s text; v numeric;
begin
  select pg_get_serial_sequence(quote_ident(tsql_objname($1)), a.attname) into s from pg_attribute a
   where a.attrelid = to_regclass(quote_ident(tsql_objname($1))) and a.attidentity <> '' limit 1;
  if s is null then return null; end if;
  execute 'select last_value from ' || s into v;
  return v;
end $$
;;
create or replace function db_name(integer default null) returns text language sql stable as $$ select '{CATALOG}'::text $$
;;
create or replace function db_id(text default null) returns integer language sql stable as 'select 5'
;;
create or replace function user_name(integer default null) returns text language sql stable as $$ select 'dbo'::text $$
;;
create or replace function suser_sname(bytea default null) returns text language sql stable as $$ select 'sa'::text $$
;;
create or replace function schema_name(integer default null) returns text language sql stable as $$ select 'dbo'::text $$
;;
create or replace function serverproperty(text) returns text language sql stable as $$
select case lower($1) when 'productversion' then '13.0.5026.0' when 'productlevel' then 'SP2' when 'edition' then 'Express Edition (64-bit)'
  when 'engineedition' then '4' when 'machinename' then 'localhost' when 'servername' then 'localhost' when 'collation' then 'SQL_Latin1_General_CP1_CI_AS'
  when 'ismultipleinstances' then '0' else null end $$
;;
create schema if not exists sys
;;
create or replace view sys.databases as
  select d.name::citext as name, d.id as database_id, 'SQL_Latin1_General_CP1_CI_AS'::text as collation_name, 0 as state
  from (values ('master', 1), ('tempdb', 2), ('model', 3), ('msdb', 4), ('{CATALOG}', 5)) d(name, id)
;;
create or replace view sys.schemas as select 'dbo'::citext as name, 1 as schema_id, 1 as principal_id
;;
create or replace view sys.objects as
  select coalesce(s.spelling, c.relname)::citext as name, c.oid::integer as object_id, 1 as schema_id,
         case c.relkind when 'v' then 'V' else 'U' end::text as type,
         case c.relkind when 'v' then 'VIEW' else 'USER_TABLE' end::text as type_desc,
         0 as parent_object_id, now()::timestamp as create_date, now()::timestamp as modify_date, false as is_ms_shipped
  from pg_class c join pg_namespace n on n.oid = c.relnamespace
  left join tds_names s on s.rel = c.relname and s.col = ''
  where n.nspname = 'public' and c.relkind in ('r', 'v', 'p', 'm') and c.relname <> 'tds_names'
;;
create or replace view sys.tables as select * from sys.objects where type = 'U'
;;
create or replace view sys.views as select * from sys.objects where type = 'V'
;;
create or replace view sys.columns as
  select a.attrelid::integer as object_id, coalesce(s.spelling, a.attname)::citext as name, a.attnum::integer as column_id,
         not a.attnotnull as is_nullable, a.attidentity <> '' as is_identity, format_type(a.atttypid, a.atttypmod)::text as type_name
  from pg_attribute a join pg_class c on c.oid = a.attrelid join pg_namespace n on n.oid = c.relnamespace
  left join tds_names s on s.rel = c.relname and s.col = a.attname
  where n.nspname = 'public' and a.attnum > 0 and not a.attisdropped and c.relkind in ('r', 'v', 'p', 'm')
;;
create schema if not exists tds_information_schema
;;
create or replace view tds_information_schema.tables as
  select '{CATALOG}'::citext as table_catalog, 'dbo'::citext as table_schema, o.name as table_name,
         case o.type when 'V' then 'VIEW' else 'BASE TABLE' end::citext as table_type
  from sys.objects o
;;
create or replace view tds_information_schema.views as
  select table_catalog, table_schema, table_name, null::citext as view_definition from tds_information_schema.tables where table_type = 'VIEW'
;;
create or replace view tds_information_schema.columns as
  select '{CATALOG}'::citext as table_catalog, 'dbo'::citext as table_schema, o.name as table_name, c.name as column_name,
         c.column_id as ordinal_position, case when c.is_nullable then 'YES' else 'NO' end::citext as is_nullable,
         c.type_name::citext as data_type
  from sys.columns c join sys.objects o on o.object_id = c.object_id
""";
}
