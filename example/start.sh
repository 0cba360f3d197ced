#!/bin/bash
# Starts the example site of Syvivik.Discussions: builds the control, puts it in example/bin, starts MariaDB
# (own data folder), the mail server (aiosmtpd, each mail a file), fastcgi-mono-server4 and nginx, prints the
# URL and runs until it is ended (Ctrl-C or SIGTERM); then it stops everything it started.
#
#   bash example/start.sh
#
# Settings (environment variables, defaults in brackets):
#   SYVIVIK_HTTP_PORT [8080]  SYVIVIK_FCGI_PORT [9000]  SYVIVIK_DB_PORT [3307]  SYVIVIK_SMTP_PORT [2525]
#   SYVIVIK_STATE_DIR [example/.run]  database files, logs, nginx temp files; mails in $SYVIVIK_STATE_DIR/mail
#   SYVIVIK_DB_NAME / SYVIVIK_DB_USER / SYVIVIK_DB_PASSWORD [syvivik]
#   SYVIVIK_NO_BUILD=1  skip `dotnet build` (use the build output that is there)
#   SYVIVIK_START_TIMEOUT [240]  seconds to wait for the first answer of the site
set -euo pipefail

SITE="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
ROOT="$(dirname "$SITE")"
export SYVIVIK_HTTP_PORT="${SYVIVIK_HTTP_PORT:-8080}"
export SYVIVIK_FCGI_PORT="${SYVIVIK_FCGI_PORT:-9000}"
export SYVIVIK_DB_PORT="${SYVIVIK_DB_PORT:-3307}"
export SYVIVIK_SMTP_PORT="${SYVIVIK_SMTP_PORT:-2525}"
export SYVIVIK_DB_NAME="${SYVIVIK_DB_NAME:-syvivik}"
export SYVIVIK_DB_USER="${SYVIVIK_DB_USER:-syvivik}"
export SYVIVIK_DB_PASSWORD="${SYVIVIK_DB_PASSWORD:-syvivik}"
STATE="${SYVIVIK_STATE_DIR:-$SITE/.run}"
mkdir -p "$STATE"
STATE="$(cd "$STATE" && pwd)"
export SYVIVIK_STATE_DIR="$STATE"
TIMEOUT="${SYVIVIK_START_TIMEOUT:-240}"
URL="http://127.0.0.1:$SYVIVIK_HTTP_PORT/"

log() { echo "[start.sh] $*" >&2; }
fail() { log "ERROR: $*"; exit 1; }

# ---- stop all that was started, whatever way the script ends -------------------------------------------------
PIDS=()
cleanup() {
    trap - INT TERM EXIT
    local pid
    for pid in "${PIDS[@]}"; do kill -TERM "$pid" 2>/dev/null || true; done
    for _ in $(seq 100); do
        local alive=0
        for pid in "${PIDS[@]}"; do kill -0 "$pid" 2>/dev/null && alive=1; done
        [ "$alive" = 0 ] && break
        sleep 0.1
    done
    for pid in "${PIDS[@]}"; do kill -KILL "$pid" 2>/dev/null || true; done
    log "stopped"
}
trap cleanup EXIT
trap 'exit 130' INT
trap 'exit 143' TERM

wait_for() { # wait_for SECONDS DESCRIPTION COMMAND...
    local seconds="$1" what="$2"; shift 2
    local end=$((SECONDS + seconds))
    until "$@" >/dev/null 2>&1; do
        [ "$SECONDS" -lt "$end" ] || fail "$what did not come up in ${seconds}s (logs in $STATE)"
        for pid in "${PIDS[@]}"; do kill -0 "$pid" 2>/dev/null || fail "$what: a started process ended (logs in $STATE)"; done
        sleep 0.2
    done
}
port_open() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

for port in "$SYVIVIK_HTTP_PORT" "$SYVIVIK_FCGI_PORT" "$SYVIVIK_DB_PORT" "$SYVIVIK_SMTP_PORT"; do
    ! port_open "$port" || fail "port $port is in use (set SYVIVIK_*_PORT)"
done

# ---- build, and put the build output in example/bin ----------------------------------------------------------
if [ "${SYVIVIK_NO_BUILD:-}" != 1 ]; then
    log "building"
    dotnet build "$ROOT/src/Syvivik.Discussions.csproj" -nologo -v q >&2
fi
OUT="$ROOT/src/bin/Debug/net48"
[ -f "$OUT/Syvivik.Discussions.dll" ] || fail "no build output in $OUT"
mkdir -p "$SITE/bin"
# Copy only what changed: a new file in bin/ restarts every running instance of the site (and ends its sessions).
for f in "$OUT"/*.dll "$OUT"/*.pdb; do
    [ -f "$f" ] || continue
    cmp -s "$f" "$SITE/bin/${f##*/}" || { cp -f "$f" "$SITE/bin/.${f##*/}.tmp" && mv -f "$SITE/bin/.${f##*/}.tmp" "$SITE/bin/${f##*/}"; }
done

# ---- MariaDB, with its own data folder -----------------------------------------------------------------------
DB="$STATE/db"
SOCK="$DB/mysqld.sock"
mkdir -p "$DB"
if [ ! -d "$DB/data/mysql" ]; then
    log "creating the MariaDB data folder"
    mariadb-install-db --no-defaults --user="$(id -un)" --datadir="$DB/data" \
        --auth-root-authentication-method=normal --skip-test-db >"$DB/install.log" 2>&1 \
        || fail "mariadb-install-db failed, see $DB/install.log"
fi
mariadbd --no-defaults --user="$(id -un)" --datadir="$DB/data" --socket="$SOCK" --port="$SYVIVIK_DB_PORT" \
    --bind-address=127.0.0.1 --pid-file="$DB/mysqld.pid" --log-error="$DB/mysqld.err" --skip-log-bin \
    </dev/null >/dev/null 2>&1 &
PIDS+=($!)
wait_for 60 MariaDB mariadb-admin --no-defaults -uroot --socket="$SOCK" ping
mariadb --no-defaults -uroot --socket="$SOCK" <<SQL || fail "could not create the database"
CREATE DATABASE IF NOT EXISTS \`$SYVIVIK_DB_NAME\` CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$SYVIVIK_DB_USER'@'127.0.0.1' IDENTIFIED BY '$SYVIVIK_DB_PASSWORD';
CREATE USER IF NOT EXISTS '$SYVIVIK_DB_USER'@'localhost' IDENTIFIED BY '$SYVIVIK_DB_PASSWORD';
GRANT ALL PRIVILEGES ON \`$SYVIVIK_DB_NAME\`.* TO '$SYVIVIK_DB_USER'@'127.0.0.1';
GRANT ALL PRIVILEGES ON \`$SYVIVIK_DB_NAME\`.* TO '$SYVIVIK_DB_USER'@'localhost';
SQL

# ---- mail server: Debian's aiosmtpd, every mail a file in $STATE/mail -----------------------------------------
mkdir -p "$STATE/mail"
PYTHONPATH="$SITE" /usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$SYVIVIK_SMTP_PORT" -c mailsink.MailSink "$STATE/mail" \
    </dev/null >"$STATE/smtp.log" 2>&1 &
PIDS+=($!)
wait_for 30 "the mail server" port_open "$SYVIVIK_SMTP_PORT"

# ---- fastcgi-mono-server4 (the page reads the SYVIVIK_* settings from its environment) -------------------------
mkdir -p "$STATE/tmp"
TMPDIR="$STATE/tmp" fastcgi-mono-server4 --applications="/:$SITE" --socket="tcp:127.0.0.1:$SYVIVIK_FCGI_PORT" \
    --logfile="$STATE/fastcgi.log" --loglevels=Standard </dev/null >"$STATE/fastcgi.out" 2>&1 &
PIDS+=($!)  # no probe of its port here: a bare connect makes it log an error; nginx answers 502 until it is up

# ---- nginx, with the project's own config --------------------------------------------------------------------
NGX="$STATE/nginx"
mkdir -p "$NGX/temp"
sed -e "s|@STATE@|$NGX|g" -e "s|@SITE@|$SITE|g" \
    -e "s|@HTTP_PORT@|$SYVIVIK_HTTP_PORT|g" -e "s|@FCGI_PORT@|$SYVIVIK_FCGI_PORT|g" \
    "$SITE/nginx.conf" >"$NGX/nginx.conf"
nginx -p "$NGX" -c "$NGX/nginx.conf" -e "$NGX/error.log" </dev/null >"$NGX/nginx.out" 2>&1 &
PIDS+=($!)
wait_for 30 nginx port_open "$SYVIVIK_HTTP_PORT"

# ---- wait for the first page (ASP.NET compiles it, the control installs its tables) --------------------------
log "waiting for $URL (the first request compiles the page)"
site_answers() {
    /usr/bin/python3 - "$URL" "$STATE" <<'PY'
import sys, urllib.request, urllib.error
try:
    urllib.request.urlopen(sys.argv[1], timeout=60).read()
except urllib.error.HTTPError as e:  # 502/504: nginx is up, the application not yet
    if e.code in (502, 503, 504):
        sys.exit(2)
    print("[start.sh] WARNING: the site answers HTTP %d; see the page and %s" % (e.code, sys.argv[2]), file=sys.stderr)
PY
}
wait_for "$TIMEOUT" "the site" site_answers

echo "Syvivik.Discussions runs at $URL (comments page: ${URL}Comments.aspx, mails: $STATE/mail, logs: $STATE)"
# Run until ended; if one of the services dies, end too.
while true; do
    for pid in "${PIDS[@]}"; do kill -0 "$pid" 2>/dev/null || fail "a service ended (pid $pid), see $STATE"; done
    sleep 1 &
    wait $! || true
done
