#!/usr/bin/env bash
# Builds Enterprise.sln and runs the tests under Mono with the xunit console runner.
# Ends with a line "N passed, N failed" and exits non-zero on a failure.
set -uo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
dotnet build Enterprise.sln -nologo -v q -clp:ErrorsOnly || { echo "0 passed, 1 failed"; exit 1; }
out=tests/bin/Debug/net48
mkdir -p tests/results
mono "$out/xunit/xunit.console.exe" "$out/Tests.dll" -noshadow -xml tests/results/results.xml "$@" | tee tests/results/console.log
code=${PIPESTATUS[0]}
python3 - tests/results/results.xml "$code" <<'PY'
import sys, xml.etree.ElementTree as ET
passed = failed = skipped = 0
try:
    for a in ET.parse(sys.argv[1]).getroot().iter("assembly"):
        passed += int(a.get("passed", 0)); failed += int(a.get("failed", 0)) + int(a.get("errors", 0)); skipped += int(a.get("skipped", 0))
except Exception:
    failed = max(failed, 1)
if sys.argv[2] != "0" and failed == 0:
    failed = 1
print(f"{passed} passed, {failed} failed" + (f", {skipped} skipped" if skipped else ""))
sys.exit(1 if failed else 0)
PY
