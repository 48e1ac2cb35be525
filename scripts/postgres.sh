#!/usr/bin/env bash
# Sourced by the start and test scripts: installs PostgreSQL from Debian if it is missing, starts
# it, and makes the "hrsystem" role (password "hrsystem", may create databases) that
# appsettings.json connects with.
set -euo pipefail

if ! command -v pg_lsclusters >/dev/null 2>&1; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi
if [ -z "$(pg_lsclusters -h)" ]; then
    pg_createcluster "$(ls /usr/lib/postgresql | sort -n | tail -1)" main >/dev/null
fi
read -r pg_version pg_cluster _ < <(pg_lsclusters -h | head -1)
pg_ctlcluster "$pg_version" "$pg_cluster" start 2>/dev/null || true
for _ in $(seq 1 30); do
    pg_isready -q -h 127.0.0.1 && break
    sleep 1
done
if ! su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname = 'hrsystem'\"" | grep -q 1; then
    su postgres -c "psql -qc \"CREATE ROLE hrsystem LOGIN CREATEDB PASSWORD 'hrsystem'\""
fi
