#!/bin/bash
# Starts what the tests and the example need: PostgreSQL with the QRCODE schema loaded anew,
# and the mail-server stand-in (stubs/smtp_server.py) storing what it receives in run/maildir.
set -e
cd "$(dirname "$0")"
pg_ctlcluster 15 main status > /dev/null || pg_ctlcluster 15 main start
runuser -u postgres -- psql -q <<'SQL'
SELECT 'CREATE ROLE qrcode LOGIN PASSWORD ''qrcode''' WHERE NOT EXISTS (SELECT FROM pg_roles WHERE rolname = 'qrcode')\gexec
SELECT 'CREATE DATABASE qrcode OWNER qrcode' WHERE NOT EXISTS (SELECT FROM pg_database WHERE datname = 'qrcode')\gexec
SQL
export PGPASSWORD=qrcode PGOPTIONS="-c client_min_messages=warning"
psql -q -h localhost -U qrcode qrcode -f QRCODE_DAL/schema.sql
rm -rf run/maildir && mkdir -p run
# One certificate for this user, made once, so that every checkout's stand-in shows the one Mono trusts.
CERT=~/.config/qrcode-smtp
[ -f $CERT/cert.pem ] || (mkdir -p $CERT && openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost \
    -addext subjectAltName=DNS:localhost -keyout $CERT/key.pem -out $CERT/cert.pem 2> /dev/null)
cert-sync --quiet --user $CERT/cert.pem
pkill -f stubs/smtp_server.py || true
read -r HOST PORT LOGIN PASSWORD <<< "$(psql -Atq -F ' ' -h localhost -U qrcode qrcode \
    -c 'SELECT host, port, credential_user_name, credential_user_password FROM mail_provider')"
nohup /usr/bin/python3 stubs/smtp_server.py "$HOST" "$PORT" "$LOGIN" "$PASSWORD" run/maildir $CERT/cert.pem $CERT/key.pem \
    > run/smtp.log 2>&1 &
timeout 10 bash -c "until (: < /dev/tcp/$HOST/$PORT) 2> /dev/null; do sleep 0.2; done"
