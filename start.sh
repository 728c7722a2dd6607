#!/usr/bin/env bash
# Builds and starts the site on http://127.0.0.1:$PORT (default 8080): nginx in front of fastcgi-mono-server4
# (port $FASTCGI_PORT, default 9000), with what it needs on 127.0.0.1: PostgreSQL 15 (port $PGPORT, default 55432,
# data in .run/pg), the SQL Server stand-in of stubs/SqlServer on port 1433 (web/Web.config's connection string)
# and the SMTP stand-in of stubs/smtp (port $SMTP_PORT, default 2525, messages kept in .run/mail).
# `./start.sh stop` stops what it started. Logs and run files go to .run/.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
PGPORT=${PGPORT:-55432}
SMTP_PORT=${SMTP_PORT:-2525}
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)

as_postgres() {
    if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}

stop() {
    for name in nginx fastcgi sqlserver smtp; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
    if [ -f "$RUN/pg/data/postmaster.pid" ]; then
        as_postgres "$PGBIN/pg_ctl" -D "$RUN/pg/data" -m fast -w stop >/dev/null
    fi
}

if [ "$1" = stop ]; then
    stop
    exit 0
fi

stop
mkdir -p "$RUN"
dotnet build Portal.sln -nologo -v q

if [ ! -f "$RUN/pg/data/PG_VERSION" ]; then
    mkdir -p "$RUN/pg"
    [ "$(id -u)" = 0 ] && chown postgres "$RUN/pg"
    as_postgres "$PGBIN/initdb" -D "$RUN/pg/data" -U postgres --auth=trust -E UTF8 --locale=C.UTF-8 >"$RUN/pg/initdb.log"
fi
as_postgres "$PGBIN/pg_ctl" -D "$RUN/pg/data" -l "$RUN/pg/postgres.log" -w \
    -o "-p $PGPORT -k $RUN/pg -c listen_addresses=127.0.0.1" start >/dev/null

dotnet build stubs/SqlServer/SqlServer.csproj -nologo -v q -o "$RUN/sqlserver" >"$RUN/sqlserver-build.log"
SQLSERVER_STANDIN_PG="Host=127.0.0.1;Port=$PGPORT;Username=postgres;Database=portal" \
    dotnet "$RUN/sqlserver/SqlServer.dll" --port 1433 >"$RUN/sqlserver.log" 2>&1 &
echo $! >"$RUN/sqlserver.pid"
for i in $(seq 1 60); do
    (echo >/dev/tcp/127.0.0.1/1433) 2>/dev/null && break
    sleep 0.5
done

/usr/bin/python3 stubs/smtp/smtpd.py $SMTP_PORT "$RUN/mail" >"$RUN/smtp.log" 2>&1 &
echo $! >"$RUN/smtp.pid"

fastcgi-mono-server4 /applications=/:"$ROOT/web" /socket=tcp:127.0.0.1:$FASTCGI_PORT /printlog=true >"$RUN/fastcgi.log" 2>&1 &
echo $! >"$RUN/fastcgi.pid"

cat >"$RUN/nginx.conf" <<CONF
daemon off;
master_process off;
pid $RUN/nginx.pid.self;
error_log $RUN/nginx-error.log;
events {}
http {
    access_log $RUN/nginx-access.log;
    client_body_temp_path $RUN/client_body;
    fastcgi_temp_path $RUN/fastcgi_temp;
    proxy_temp_path $RUN/proxy_temp;
    uwsgi_temp_path $RUN/uwsgi_temp;
    scgi_temp_path $RUN/scgi_temp;
    client_max_body_size 50m;
    server {
        listen 127.0.0.1:$PORT;
        root $ROOT/web;
        location ~* ^/app_data/ {
            return 404;
        }
        location / {
            fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF
nginx -c "$RUN/nginx.conf" -p "$RUN" &
echo $! >"$RUN/nginx.pid"

for i in $(seq 1 120); do
    code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$PORT/" || true)
    if [ "$code" != 000 ] && [ "$code" != 502 ]; then
        echo "site: http://127.0.0.1:$PORT/"
        exit 0
    fi
    sleep 1
done
echo "the site did not answer; see $RUN/" >&2
exit 1
