#!/usr/bin/env bash
# Stands in for the appliance's bodhi-apps.sh that BRITELIX.ControlService runs from /bodhi/run/current/scripts.
# It takes the flags the service passes. Stopping and starting services, database operations and the instrument
# reinitialization are only logged and echoed (nothing on this machine is stopped, migrated or reset); the local work is
# done for real: service reports are zipped into /bodhi/reports, software updates are unpacked into /bodhi/installs/current
# and the version files in /bodhi/run/current are written.
set -uo pipefail

BODHI_RUN=/bodhi/run/current
BODHI_INSTALLS=/bodhi/installs
BODHI_REPORTS=/bodhi/reports
script_dir=$(cd "$(dirname "$0")" && pwd)

session_id="" master_session_id="" client_datetime=""
stop_services="" start_services="" database_ops="" reinitialize="" service_report=""
install_applications="" install_pyrunner="" install_filename="" create_services="" framework_language="" set_localization=""

while [ $# -gt 0 ]; do
    [ $# -ge 2 ] || { echo "bodhi-apps.sh: missing value for $1" >&2; exit 1; }
    case "$1" in
        --session-id) session_id=$2 ;;
        --master-session-id) master_session_id=$2 ;;
        --client-datetime) client_datetime=$2 ;;
        --stop-services) stop_services=$2 ;;
        --start-services) start_services=$2 ;;
        --execute-database-ops) database_ops=$2 ;;
        --reinitialize-instrument) reinitialize=$2 ;;
        --generate-service-report) service_report=$2 ;;
        --install-applications) install_applications=$2 ;;
        --install-pyrunner) install_pyrunner=$2 ;;
        --install-applications-filename) install_filename=$2 ;;
        --create-services) create_services=$2 ;;
        --framework-language) framework_language=$2 ;;
        --set-localization) set_localization=$2 ;;
        *) echo "bodhi-apps.sh: unknown option $1" >&2; exit 1 ;;
    esac
    shift 2
done

log() { echo "bodhi-apps: $*"; }

services_for() {
    case "$1" in
        yes-all) echo "britelix-auth britelix-api britelix-ws britelix-ui britelix-control britelix-pyrunner" ;;
        yes-all-except-control-pyrunner) echo "britelix-auth britelix-api britelix-ws britelix-ui" ;;
        *) echo "bodhi-apps.sh: unknown service selection $1" >&2; exit 1 ;;
    esac
}

if [ -n "$stop_services" ]; then
    for service in $(services_for "$stop_services"); do log "stop service $service (stand-in: not stopped)"; done
fi

if [ -n "$install_applications" ]; then
    zip_file="$script_dir/../apps/$install_filename"
    [ -f "$zip_file" ] || { echo "bodhi-apps.sh: install file $zip_file not found" >&2; exit 3; }
    log "install applications from $install_filename"
    rm -rf "$BODHI_INSTALLS/previous"
    [ -d "$BODHI_INSTALLS/current" ] && mv "$BODHI_INSTALLS/current" "$BODHI_INSTALLS/previous"
    mkdir -p "$BODHI_INSTALLS/current"
    unzip -q -o "$zip_file" -d "$BODHI_INSTALLS/current" || { echo "bodhi-apps.sh: unzip of $install_filename failed" >&2; exit 3; }
    [ "$script_dir" != "$BODHI_RUN/scripts" ] && cp -r "$script_dir/." "$BODHI_RUN/scripts/"
    version_file="$BODHI_INSTALLS/current/apps/version"
    if [ -f "$version_file" ]; then cat "$version_file" > "$BODHI_RUN/version"; else echo -n "${install_filename%.zip}" > "$BODHI_RUN/version"; fi
    echo -n "$install_filename" > "$BODHI_RUN/install-file-name"
    date -u +%Y-%m-%dT%H:%M:%SZ | tr -d '\n' > "$BODHI_RUN/installation_datetime"
    log "installed version $(cat "$BODHI_RUN/version") into $BODHI_INSTALLS/current"
    [ -n "$install_pyrunner" ] && log "install pyrunner: $install_pyrunner (stand-in: PyReader virtual env left as unpacked)"
    [ -n "$create_services" ] && log "create services: $create_services, framework language ${framework_language:-dotnet} (stand-in: no service units written)"
    [ -n "$set_localization" ] && log "set localization: $set_localization (stand-in: unchanged)"
fi

if [ -n "$database_ops" ]; then
    case "$database_ops" in
        migrate|seed|migrate+seed) log "database operations $database_ops on britelix and britelix-idp (stand-in: the services would run them at their start)" ;;
        *) echo "bodhi-apps.sh: unknown database operation $database_ops" >&2; exit 2 ;;
    esac
fi

if [ -n "$reinitialize" ]; then
    log "reinitialize instrument${client_datetime:+, client datetime $client_datetime}"
    sleep "${BODHI_REINITIALIZE_SECONDS:-3}"
    log "instrument reinitialized (stand-in: no instrument attached)"
fi

if [ -n "$service_report" ]; then
    report_name="service-report_$(date -u +%Y-%m-%d_%H-%M-%S)_${session_id##*-}"
    report_dir=$(mktemp -d)
    log "generate service report $report_name${client_datetime:+, client datetime $client_datetime}"
    for file in version install-file-name installation_datetime; do
        [ -f "$BODHI_RUN/$file" ] && cp "$BODHI_RUN/$file" "$report_dir/"
    done
    df -B1 / > "$report_dir/disk.txt"
    ls -lR "$BODHI_INSTALLS" > "$report_dir/installs.txt" 2>&1
    echo "${client_datetime:-$(date -u +%Y-%m-%dT%H:%M:%SZ)}" > "$report_dir/client-datetime.txt"
    mkdir -p "$BODHI_REPORTS"
    if (cd "$report_dir" && zip -q -r "$BODHI_REPORTS/$report_name.zip" .); then
        echo "GENERATE_SERVICE_REPORT_EXIT_STATUS true"
        echo "SERVICE_REPORT_NAME $report_name"
    else
        echo "GENERATE_SERVICE_REPORT_EXIT_STATUS false"
    fi
    rm -rf "$report_dir"
fi

if [ -n "$start_services" ]; then
    for service in $(services_for "$start_services"); do log "start service $service (stand-in: not started)"; done
fi
exit 0
