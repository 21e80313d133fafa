#!/bin/bash
# Stand-in for a page printer: starts a private CUPS scheduler (Debian's cups-daemon package,
# installed beforehand; this script installs nothing) on localhost:631, the address the CUPS
# library uses when nothing else is set, with its files under <folder> and one PostScript queue,
# <printer> (default "WellaRix"), made the default printer. Each job printed on it is written, as
# the printer receives it, to <folder>/out/job-<id>.ps. Mono's System.Drawing.Printing needs such a
# queue: without one it has no printer to print to.
#   usage: start.sh <folder> [printer]      stop it with: stop.sh <folder>
set -e
FOLDER=${1:?usage: start.sh <folder> [printer]}
PRINTER=${2:-WellaRix}
HERE=$(cd "$(dirname "$0")" && pwd)
[ -x /usr/sbin/cupsd ] || { echo "CUPS is not installed (apt-get install -y cups-daemon)" >&2; exit 1; }

mkdir -p "$FOLDER"
FOLDER=$(cd "$FOLDER" && pwd)
mkdir -p "$FOLDER"/{spool/tmp,cache,state,log,out,ppd,bin/backend}
ln -sfn /usr/lib/cups/daemon "$FOLDER/bin/daemon"
install -m 755 "$HERE/backend" "$FOLDER/bin/backend/wellarix"
cp "$HERE/wellarix.ppd" "$FOLDER/ppd/$PRINTER.ppd"
chmod 755 "$FOLDER"
chmod 777 "$FOLDER/out"

cat > "$FOLDER/cupsd.conf" <<CONF
Listen localhost:631
LogLevel warn
WebInterface No
Browsing No
DefaultAuthType None
<Location />
  Order allow,deny
  Allow all
</Location>
<Policy default>
  <Limit All>
    Order deny,allow
  </Limit>
</Policy>
CONF
cat > "$FOLDER/cups-files.conf" <<CONF
FileDevice No
ServerRoot $FOLDER
ServerBin $FOLDER/bin
RequestRoot $FOLDER/spool
CacheDir $FOLDER/cache
StateDir $FOLDER/state
ErrorLog $FOLDER/log/error_log
AccessLog $FOLDER/log/access_log
PageLog $FOLDER/log/page_log
User lp
Group lp
CONF
cat > "$FOLDER/printers.conf" <<CONF
<DefaultPrinter $PRINTER>
Info WellaRix file printer
DeviceURI wellarix:$FOLDER/out
State Idle
Accepting Yes
Shared No
</DefaultPrinter>
CONF
chown -R lp "$FOLDER/spool" "$FOLDER/out" 2>/dev/null || true

/usr/sbin/cupsd -c "$FOLDER/cupsd.conf" -s "$FOLDER/cups-files.conf"
for i in $(seq 1 100); do
	if pid=$(pgrep -f "cupsd -C $FOLDER/cupsd.conf") && (exec 3<>/dev/tcp/127.0.0.1/631) 2>/dev/null; then
		echo "$pid" > "$FOLDER/cupsd.pid"
		exit 0
	fi
	sleep 0.1
done
echo "cupsd did not start:" >&2
cat "$FOLDER/log/error_log" >&2 2>/dev/null || true
exit 1
