#!/bin/bash
# Stand-in for the hotel reception system's (His Unikum) SQL server: starts a private PostgreSQL instance (Debian's
# postgresql package, installed beforehand; this script installs nothing) on 127.0.0.1:<port>,
# with its data under <folder>, creates the database and user and loads schema.sql.
#   usage: start.sh <folder> <port> [database] [user] [password]
#          defaults: reception, reception, receptionpass
# Stop it with: stop.sh <folder>  (or pg_ctl -D <folder>/data stop as the owner).
# When run as root the server runs as the "postgres" system user (PostgreSQL refuses root).
# The client reaches it over ODBC (unixODBC + odbc-postgresql), e.g. Options/Reception/HisUnikum
# sDbDriver="PostgreSQL Unicode" sDbAddress="127.0.0.1:<port>" sDbDatabase=<database>
# sDbUsername=<user> sDbPassword=<password> (the client quotes names as for SQL Server).
set -e
FOLDER=${1:?usage: start.sh <folder> <port> [database] [user] [password]}
PORT=${2:?usage: start.sh <folder> <port> [database] [user] [password]}
DB=${3:-reception}
DBUSER=${4:-reception}
DBPASS=${5:-receptionpass}
HERE=$(cd "$(dirname "$0")" && pwd)
BIN=$(ls -d /usr/lib/postgresql/*/bin 2>/dev/null | sort -V | tail -1)
[ -x "$BIN/postgres" ] || { echo "PostgreSQL is not installed (apt-get install -y postgresql odbc-postgresql)" >&2; exit 1; }

mkdir -p "$FOLDER"
FOLDER=$(cd "$FOLDER" && pwd)
DATA="$FOLDER/data"
SOCK="$FOLDER/sock"
mkdir -p "$SOCK"

if [ "$(id -u)" = "0" ]; then
	chown -R postgres:postgres "$FOLDER"
	chmod 755 "$FOLDER"
	# The server user must be able to reach the folder: give "others" search (x) right on the
	# folders above it that lack it (mktemp -d makes 0700 folders).
	D=$(dirname "$FOLDER")
	while [ "$D" != "/" ]; do
		runuser -u postgres -- test -x "$D" || chmod o+x "$D"
		D=$(dirname "$D")
	done
	AS="runuser -u postgres --"
else
	AS=""
fi

if [ ! -f "$DATA/PG_VERSION" ]; then
	$AS "$BIN/initdb" -D "$DATA" -U postgres -A trust -E UTF8 --locale=C.UTF-8 >"$FOLDER/initdb.log" 2>&1 \
		|| { cat "$FOLDER/initdb.log" >&2; exit 1; }
	# Password logins over TCP for the client; trust on the private socket for this script.
	cat > "$DATA/pg_hba.conf" <<HBA
local all all trust
host all postgres 127.0.0.1/32 trust
host all all 127.0.0.1/32 md5
HBA
fi

$AS "$BIN/pg_ctl" -D "$DATA" -l "$FOLDER/server.log" -w -t 60 \
	-o "-c listen_addresses=127.0.0.1 -c port=$PORT -c unix_socket_directories=$SOCK" start >/dev/null

PSQL="$AS $BIN/psql -h $SOCK -p $PORT -U postgres -v ON_ERROR_STOP=1 -q"
if ! $PSQL -d postgres -tAc "SELECT 1 FROM pg_roles WHERE rolname = '$DBUSER'" | grep -q 1; then
	$PSQL -d postgres -c "CREATE ROLE \"$DBUSER\" LOGIN PASSWORD '$DBPASS'"
fi
if ! $PSQL -d postgres -tAc "SELECT 1 FROM pg_database WHERE datname = '$DB'" | grep -q 1; then
	$PSQL -d postgres -c "CREATE DATABASE \"$DB\" OWNER \"$DBUSER\" ENCODING 'UTF8'"
	$AS env PGPASSWORD="$DBPASS" "$BIN/psql" -h 127.0.0.1 -p "$PORT" -U "$DBUSER" -d "$DB" -v ON_ERROR_STOP=1 -q < "$HERE/schema.sql"
fi
echo "Reception stand-in: PostgreSQL on 127.0.0.1:$PORT database=$DB user=$DBUSER password=$DBPASS (data $DATA)"
