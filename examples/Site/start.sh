#!/usr/bin/env bash
# Starts the example site: builds the solution, lays the site out as SharePoint's would be, starts
# aiosmtpd (each mail a file in $SITE_DIR/mails/new), fastcgi-mono-server4 and nginx on 127.0.0.1.
# "start.sh stop" stops what it started. Settings: SITE_DIR, PORT, FASTCGI_PORT.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
src="$here/../../src/de.solrevik.rz.campus.labs.Mailer2010"
site=${SITE_DIR:-/tmp/mailer2010-site}
port=${PORT:-8080}
fastcgi=${FASTCGI_PORT:-9010}
smtp=$(grep -o 'port="[0-9]*"' "$here/web.config" | grep -o '[0-9]*')

stop() {
    for pid in "$site"/run/*.pid; do
        [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true
    done
    rm -f "$site"/run/*.pid
}
if [ "${1:-}" = stop ]; then stop; exit 0; fi
stop

dotnet build "$src" -nologo -v q -o "$site/build"
rm -rf "$site/bin" "$site/14" "$site/_controltemplates" "$site/_layouts" "$site/App_GlobalResources"
mkdir -p "$site/bin" "$site/_controltemplates" "$site/App_GlobalResources" "$site/run/tmp" "$site"/mails/{cur,new,tmp}
cp "$site"/build/*.dll "$site/bin/"
cp -r "$site/build/14" "$site/14"
cp "$src"/CONTROLTEMPLATES/*.ascx "$site/_controltemplates/"
cp -r "$src/Layouts" "$site/_layouts"
find "$site/_layouts" -name '*.cs' -delete
cp "$src/Resources/Mailer.resx" "$site/App_GlobalResources/"
cp "$here/web.config" "$here/Global.asax" "$here/Default.aspx" "$site/"

/usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$smtp" -c aiosmtpd.handlers.Mailbox "$site/mails" > "$site/run/smtp.log" 2>&1 &
echo $! > "$site/run/smtp.pid"
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:"$fastcgi" > "$site/run/fastcgi.log" 2>&1 &
echo $! > "$site/run/fastcgi.pid"
cat > "$site/run/nginx.conf" <<CONF
daemon off;
pid $site/run/nginx.pid.conf;
error_log $site/run/nginx.log;
events {}
http {
    access_log off;
    client_body_temp_path $site/run/tmp;
    fastcgi_temp_path $site/run/tmp;
    server {
        listen 127.0.0.1:$port;
        root $site;
        index Default.aspx;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fastcgi;
        }
    }
}
CONF
nginx -c "$site/run/nginx.conf" &
echo $! > "$site/run/nginx.pid"
echo "Mailer example site: http://127.0.0.1:$port/ (mails in $site/mails/new)"
