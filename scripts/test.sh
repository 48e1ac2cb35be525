#!/usr/bin/env bash
# Installs and starts PostgreSQL if needed, builds the whole solution and runs the tests.
set -euo pipefail
cd "$(dirname "$0")/.."
source scripts/postgres.sh

dotnet build HRSystem.sln
dotnet test HRSystem.sln --no-build
