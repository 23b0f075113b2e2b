#!/usr/bin/env bash
# Builds the whole solution and runs every test project (the README's build-and-test command).
set -euo pipefail
cd "$(dirname "$0")/.."
dotnet build HybridStore.sln
# The S3 location tests run against moto_server (Python moto), started here on a free port of
# 127.0.0.1, found by the tests through HS_TEST_S3_URL and stopped on exit.
MOTO_PORT=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
MOTO_LOG=$(mktemp)
python3 -m moto.server -H 127.0.0.1 -p "$MOTO_PORT" >"$MOTO_LOG" 2>&1 &
MOTO_PID=$!
trap 'kill "$MOTO_PID" 2>/dev/null || true; rm -f "$MOTO_LOG"' EXIT
export HS_TEST_S3_URL="http://127.0.0.1:$MOTO_PORT"
for _ in $(seq 100); do
    python3 -c 'import sys, urllib.request; urllib.request.urlopen(sys.argv[1])' "$HS_TEST_S3_URL" 2>/dev/null && break
    sleep 0.2
done
python3 -c 'import sys, urllib.request; urllib.request.urlopen(sys.argv[1])' "$HS_TEST_S3_URL" 2>/dev/null \
    || { echo "moto_server did not start on $HS_TEST_S3_URL:"; cat "$MOTO_LOG"; exit 1; }
dotnet test HybridStore.sln --no-build
# The tester (004) is a .NET Framework WinForms program: its tests run under Mono in Xvfb with the
# xunit console runner (dotnet test leaves that project out); its settings, and Mono's own per-user
# state (HOME/.mono: the file dialog's last folder, which hangs the dialog once that folder is gone),
# go to a temporary folder.
XUNIT_CONSOLE="$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
TESTER_TMP=$(mktemp -d)
HOME="$TESTER_TMP" TMPDIR="$TESTER_TMP" xvfb-run -a mono "$XUNIT_CONSOLE" tests/HybridStoreTester.Tests/bin/Debug/net48/HybridStoreTester.Tests.dll
rm -rf "$TESTER_TMP"
