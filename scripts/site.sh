#!/bin/bash
# Starts the site under fastcgi-mono-server4 behind nginx on 127.0.0.1:8080 (state and logs in $RALVINIX_RUN, by default /tmp/ralvinix).
set -e
SRC="$(cd "$(dirname "$0")/../src" && pwd)"
RUN=${RALVINIX_RUN:-/tmp/ralvinix}
FCGI=127.0.0.1:9180
mkdir -p "$RUN"

[ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
[ -f "$RUN/fcgi.pid" ] && kill "$(cat "$RUN/fcgi.pid")" 2>/dev/null || true
for i in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/8080) 2>/dev/null || (exec 3<>/dev/tcp/${FCGI/://}) 2>/dev/null || break
  sleep 0.2
done
rm -f "$RUN/nginx.pid" "$RUN/fcgi.pid"

cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/nginx-error.log;
events { worker_connections 256; }
http {
  access_log $RUN/nginx-access.log;
  client_body_temp_path $RUN/body;
  fastcgi_temp_path $RUN/fastcgi;
  proxy_temp_path $RUN/proxy;
  scgi_temp_path $RUN/scgi;
  uwsgi_temp_path $RUN/uwsgi;
  server {
    listen 127.0.0.1:8080;
    root $SRC;
    error_page 404 /Error/Error404;
    location = / { rewrite ^ /Index last; }
    location ~* ^/(bin|obj|app_data|models)(/|$) { return 404; }
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass $FCGI;
    }
  }
}
CONF

cd "$SRC"
nohup fastcgi-mono-server4 --applications=/:"$SRC" --socket=tcp:$FCGI \
  --logfile="$RUN/fcgi.log" --loglevels=Standard > "$RUN/fcgi.out" 2>&1 &
echo $! > "$RUN/fcgi.pid"
nginx -p "$RUN" -e "$RUN/nginx-error.log" -c "$RUN/nginx.conf"

for i in $(seq 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/Error/Error404 || true)
  [ "$code" = 404 ] && { echo "site up at http://127.0.0.1:8080/"; exit 0; }
  sleep 1
done
echo "site did not answer; see $RUN/fcgi.out and $RUN/nginx-error.log" >&2
exit 1
