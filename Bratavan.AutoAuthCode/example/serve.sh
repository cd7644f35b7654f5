#!/usr/bin/env bash
# Builds the control into the site's bin/ and serves the site (default: site/ beside this script)
# through fastcgi-mono-server4 behind nginx on 127.0.0.1:$PORT until stopped.
set -e
here=$(cd "$(dirname "$0")" && pwd)
site=$(cd "${1:-$here/site}" && pwd)
port=${PORT:-8080}
fcgi_port=${FCGI_PORT:-$((port + 1))}
dotnet build "$here/../src/Bratavan.AutoAuthCode.csproj" -c Release -o "$site/bin"

work=$(mktemp -d)
cat > "$work/nginx.conf" <<CONF
daemon off;
pid $work/nginx.pid;
error_log $work/error.log;
events {}
http {
    access_log off;
    client_body_temp_path $work/body;
    proxy_temp_path $work/proxy;
    fastcgi_temp_path $work/fastcgi;
    uwsgi_temp_path $work/uwsgi;
    scgi_temp_path $work/scgi;
    server {
        listen 127.0.0.1:$port;
        location / {
            root $site;
            index Default.aspx;
            fastcgi_pass 127.0.0.1:$fcgi_port;
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
        }
    }
}
CONF

fastcgi-mono-server4 /applications=/:$site/ /socket=tcp:127.0.0.1:$fcgi_port &
fcgi=$!
nginx -c "$work/nginx.conf" &
web=$!
trap 'kill $fcgi $web 2>/dev/null; wait; rm -rf "$work"' EXIT
trap exit INT TERM
echo "Serving $site at http://127.0.0.1:$port/"
wait
