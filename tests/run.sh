#!/usr/bin/env bash
# Builds the whole solution and runs every test project (the README's build-and-test command).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build HybridStore.sln
dotnet test HybridStore.sln --no-build
