#!/usr/bin/env bash
# Lays out the appliance folders that BRITELIX.ControlService expects at fixed paths (/bodhi/...) and puts the
# stand-in bodhi-apps.sh in /bodhi/run/current/scripts; writes the version files of the first install when missing.
# Run as root: bash stubs/bodhi/setup.sh
set -euo pipefail
cd "$(dirname "$0")"
command -v zip >/dev/null && command -v unzip >/dev/null || { apt-get update && apt-get install -y zip unzip; }
mkdir -p /bodhi/run/current/scripts /bodhi/run/current/sessions/locks /bodhi/run/previous \
         /bodhi/installs/current /bodhi/installs/previous /bodhi/reports
install -m 755 bodhi-apps.sh /bodhi/run/current/scripts/bodhi-apps.sh
[ -f /bodhi/run/current/version ] || echo -n "0.0.0" > /bodhi/run/current/version
[ -f /bodhi/run/current/install-file-name ] || echo -n "none" > /bodhi/run/current/install-file-name
[ -f /bodhi/run/current/installation_datetime ] || date -u +%Y-%m-%dT%H:%M:%SZ | tr -d '\n' > /bodhi/run/current/installation_datetime
