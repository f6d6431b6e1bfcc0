# Shared by the stubs/bin "net" and "sc" stand-ins (sourced, not a command).
# Stands in for the Windows Service Control Manager's record of a service: the service key
# HKLM\SYSTEM\CurrentControlSet\Services\<name> (values ImagePath, DisplayName, Start) is kept in Mono's
# emulated registry, which Microsoft.Win32.Registry reads: $MONO_REGISTRY_PATH, else /etc/mono/registry,
# where Mono keeps LocalMachine keys as lower-case folders holding a values.xml.
# A started service runs under mono-service; its lock file (holding its pid) and its output are
# $SERVICE_RUN_DIR/<name>.lock and <name>.log (default /tmp).

shopt -u patsub_replacement 2>/dev/null
STUBS_BIN="$(cd "$(dirname "$(readlink -f "${BASH_SOURCE[0]}")")" && pwd)"
REGISTRY_ROOT="${MONO_REGISTRY_PATH:-/etc/mono/registry}"
SERVICES_KEY="$REGISTRY_ROOT/LocalMachine/system/currentcontrolset/services"
RUN_DIR="${SERVICE_RUN_DIR:-/tmp}"

key_dir() { echo "$SERVICES_KEY/${1,,}"; }
lock_file() { echo "$RUN_DIR/${1,,}.lock"; }
log_file() { echo "$RUN_DIR/${1,,}.log"; }
installed() { [ -f "$(key_dir "$1")/values.xml" ]; }

xml_escape() {
    local s="$1"
    s="${s//&/&amp;}"; s="${s//</&lt;}"; s="${s//>/&gt;}"; s="${s//\"/&quot;}"; s="${s//\'/&apos;}"
    printf '%s' "$s"
}

# get_value NAME VALUENAME: the value's text, as Mono's registry wrote or reads it.
get_value() {
    local xml
    xml="$(tr '\n' ' ' < "$(key_dir "$1")/values.xml")"
    if [[ "$xml" =~ \<value\ name=\"$2\"[^\>]*\>([^\<]*)\</value\> ]]; then
        local s="${BASH_REMATCH[1]}"
        s="${s//&lt;/<}"; s="${s//&gt;/>}"; s="${s//&quot;/\"}"; s="${s//&apos;/\'}"; s="${s//&amp;/&}"
        printf '%s' "$s"
    fi
}

# pid of the running service, empty when stopped (a stale lock file is removed).
service_pid() {
    local lock pid state
    lock="$(lock_file "$1")"
    [ -f "$lock" ] || return 0
    pid="$(head -n 1 "$lock" | tr -dc 0-9)"
    if [ -n "$pid" ] && state="$(awk '{print $3}' "/proc/$pid/stat" 2>/dev/null)" && [ "$state" != Z ]; then
        echo "$pid"
    elif [ -n "$pid" ] || [ "$(find "$lock" -mmin +1 2>/dev/null)" ]; then
        rm -f "$lock"
    fi
}

display_name() {
    local d
    d="$(get_value "$1" DisplayName)"
    echo "${d:-$1}"
}
