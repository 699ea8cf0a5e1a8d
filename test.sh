#!/usr/bin/env bash
# Builds everything and runs the tests under Mono with xunit's console runner (inlining off for the SqlContext.Pipe stand-in).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Core.slnx -nologo -v q
runner="${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe"
status=0
mono -O=-inline "$runner" tests/Core.Tests/bin/Debug/net48/Core.Tests.dll -noshadow -xml tests/Core.Tests/bin/results.xml || status=$?
python3 - tests/Core.Tests/bin/results.xml <<'PY'
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find("assembly")
print("%s passed, %s failed, %s skipped" % (a.get("passed"), int(a.get("failed")) + int(a.get("errors")), a.get("skipped")))
PY
exit $status
