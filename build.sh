#!/usr/bin/env bash
# Builds the three programs and the stand-ins into install/, then runs the tests under mono.
# Usage: bash build.sh        (build and test)
#        bash build.sh build  (build only)
set -o pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build PrintScout.slnx -nologo -v q 2>&1 | grep -E "error|Build succeeded|Compilação" ; rc=${PIPESTATUS[0]}
if [ "$rc" -ne 0 ]; then echo "build failed"; echo "0 passed, 1 failed"; exit 1; fi
[ "$1" = "build" ] && exit 0
runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48 2>/dev/null || ls -d /root/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)
out=$(mktemp)
mono "$runner/xunit.console.exe" tests/PrintScout.Tests/bin/PrintScout.Tests.dll -parallel none -noshadow -xml "$out.xml" 2>&1 | tee "$out"
total=$(grep -oE 'total="[0-9]+"' "$out.xml" | head -1 | grep -oE '[0-9]+')
failed=$(grep -oE 'failed="[0-9]+"' "$out.xml" | head -1 | grep -oE '[0-9]+')
errors=$(grep -oE 'errors="[0-9]+"' "$out.xml" | head -1 | grep -oE '[0-9]+')
total=${total:-0}; failed=$(( ${failed:-1} + ${errors:-0} ))
passed=$(( total - failed ))
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && [ "$total" -gt 0 ]
