#!/usr/bin/env bash
# Builds the whole solution and runs the tests.
set -euo pipefail
cd "$(dirname "$0")/.."

dotnet build HRSystem.sln
dotnet test HRSystem.sln --no-build
