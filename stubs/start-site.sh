#!/usr/bin/env bash
# Stand-in host's start: serves one site (001_BriviZo or 003_BriviZoDNNModulesUserManager) on
# 127.0.0.1:PORT through nginx and fastcgi-mono-server4 (on PORT+1000), until stopped. It starts
# PostgreSQL when it is not running, creates the site's database (named in its web.config) from
# stubs/schema.sql when it is missing (RESET_DB=1: anew) and builds the site when needed.
# Usage: bash stubs/start-site.sh SITE_FOLDER [PORT]
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
name=${1%/}
site=$root/$name
port=${2:-${PORT:-8080}}
fport=$((port + 1000))
db=$(grep -o 'Database=[^;]*' "$site/web.config" | cut -d= -f2)

ver=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$ver" main status >/dev/null 2>&1 || pg_ctlcluster "$ver" main start
as_pg() { runuser -u postgres -- "$@"; }
as_pg psql -tAc "SELECT 1 FROM pg_roles WHERE rolname = 'dnn'" | grep -q 1 ||
  as_pg psql -qc "CREATE ROLE dnn LOGIN PASSWORD 'dnn'"
[ "${RESET_DB:-}" = 1 ] && as_pg dropdb --if-exists "$db"
if ! as_pg psql -tAc "SELECT 1 FROM pg_database WHERE datname = '$db'" | grep -q 1; then
  as_pg createdb -O dnn "$db"
  PGPASSWORD=dnn psql -q -h localhost -U dnn -d "$db" -v ON_ERROR_STOP=1 -f "$root/stubs/schema.sql"
fi

dotnet build -nologo -v q "$site"/*.csproj

run=$(mktemp -d /tmp/site.XXXXXX)
chmod 755 "$run"  # nginx workers keep large request bodies there
cat > "$run/nginx.conf" <<EOF
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  server {
    listen 127.0.0.1:$port;
    root $site;
    index Default.aspx;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param PATH_INFO "";
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_index Default.aspx;
      fastcgi_pass 127.0.0.1:$fport;
    }
  }
}
EOF
trap 'kill $(jobs -p) 2>/dev/null; rm -rf "$run"' EXIT
trap 'exit 0' INT TERM
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fport > "$run/mono.log" 2>&1 &
nginx -p "$run" -c "$run/nginx.conf" &
echo "$name: http://127.0.0.1:$port/Default.aspx?mid=1"
wait
