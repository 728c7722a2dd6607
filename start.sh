#!/usr/bin/env bash
# Builds and starts the site on http://127.0.0.1:$PORT (default 8080): nginx in front of fastcgi-mono-server4
# (port $FASTCGI_PORT, default 9000), both on 127.0.0.1. `./start.sh stop` stops what it started.
# Logs and run files go to .run/.
set -e
cd "$(dirname "$0")"
ROOT=$PWD
RUN=$ROOT/.run
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}

stop() {
    for name in nginx fastcgi; do
        if [ -f "$RUN/$name.pid" ]; then
            kill "$(cat "$RUN/$name.pid")" 2>/dev/null || true
            rm -f "$RUN/$name.pid"
        fi
    done
}

if [ "$1" = stop ]; then
    stop
    exit 0
fi

stop
mkdir -p "$RUN"
dotnet build Portal.sln -nologo -v q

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
