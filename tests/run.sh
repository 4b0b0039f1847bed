#!/usr/bin/env bash
# Installs what is missing (install.sh: mono-complete, xvfb, xauth, python3-pyftpdlib), builds the
# program, the stand-ins and the tests, and runs the tests under Mono and Xvfb.
set -euo pipefail
cd "$(dirname "$0")/.."
bash install.sh
dotnet build tests/Tests.csproj -nologo -v q
export MONO_IOMAP=all
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
log=$(mktemp)
# The tests' folders and the stand-ins they start live in TMPDIR, which goes when they end.
export TMPDIR=$(mktemp -d)
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Tests.dll -parallel none -noshadow "$@" | tee "$log"
status=${PIPESTATUS[0]}
# The plain closing line: "N passed, N failed".
sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' "$log" \
  | awk '{ printf "%d passed, %d failed, %d skipped\n", $1 - $2 - $3 - $4, $2 + $3, $4 }'
pkill -f "$TMPDIR" || true
rm -rf "$TMPDIR" "$log"
exit "$status"
