#!/usr/bin/env bash
# Starts the printer stand-ins on loopback (idempotent; run as root, port 161 is privileged):
#  - Debian's snmpd with snmpd.conf: the SNMP agents of printers at 127.0.0.1, 127.0.0.2, 127.0.0.3;
#  - PrinterWeb.exe (built here with mcs): the printers' status page on 127.0.0.1-3 port 8080 and
#    the PrintScout USB agent on 127.0.0.4 port 8082.
# State (pid files, logs, the built program) goes to $PRINTER_STATE (default /tmp/ps-printer).
# Stop: kill $(cat /tmp/ps-printer/snmpd.pid) $(cat /tmp/ps-printer/web.pid)
set -u
here="$(cd "$(dirname "$0")" && pwd)"
state="${PRINTER_STATE:-/tmp/ps-printer}"
mkdir -p "$state"

alive() { [ -f "$1" ] && kill -0 "$(cat "$1")" 2>/dev/null; }

# SNMP agents.
if alive "$state/snmpd.pid"; then
  echo "snmpd already running (pid $(cat "$state/snmpd.pid"))"
else
  # -C: only this conf; MIBS empty: numeric OIDs only, no MIB files to load.
  MIBS="" setsid snmpd -f -Lo -C -c "$here/snmpd.conf" -p "$state/snmpd.pid" >"$state/snmpd.log" 2>&1 < /dev/null &
  for i in $(seq 1 50); do
    snmpget -v1 -c public -t 1 -r 0 127.0.0.1 .1.3.6.1.2.1.43.10.2.1.4.1.1 >/dev/null 2>&1 && break
    sleep 0.2
  done
  alive "$state/snmpd.pid" || { echo "snmpd did not start:"; tail -5 "$state/snmpd.log"; exit 1; }
  echo "snmpd started (pid $(cat "$state/snmpd.pid"))"
fi

# Printer web pages and USB agent.
if alive "$state/web.pid"; then
  echo "PrinterWeb already running (pid $(cat "$state/web.pid"))"
else
  client="$here/../../001_PrintScoutClient/src"
  src=("$here/PrinterWeb.cs" "$client/PrintScoutUsb/UsbAccessCode.cs" "$client/PrintScoutClient/Utilities.cs")
  mcs -nologo -r:System.Management.dll -r:System.Data.dll -out:"$state/PrinterWeb.exe" "${src[@]}" >"$state/mcs.log" 2>&1 \
    || { echo "PrinterWeb build failed:"; cat "$state/mcs.log"; exit 1; }
  setsid mono "$state/PrinterWeb.exe" printer:127.0.0.1:8080 printer:127.0.0.2:8080 printer:127.0.0.3:8080 \
    usb:127.0.0.4:8082 >"$state/web.log" 2>&1 < /dev/null &
  echo $! > "$state/web.pid"
  for i in $(seq 1 50); do
    (exec 3<>/dev/tcp/127.0.0.4/8082) 2>/dev/null && break
    sleep 0.2
  done
  alive "$state/web.pid" || { echo "PrinterWeb did not start:"; cat "$state/web.log"; exit 1; }
  echo "PrinterWeb started (pid $(cat "$state/web.pid"))"
fi
