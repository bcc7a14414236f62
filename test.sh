#!/usr/bin/env bash
# Builds every part in the solution's build, then runs all tests one project at a time (the programs they start
# look for each other by process name); ends with "N passed, N failed".
set -uo pipefail
cd "$(dirname "$0")"
log=$(mktemp)
trap 'rm -f "$log"' EXIT
dotnet build Privelix.sln -nologo -v q -clp:ErrorsOnly || exit 1
dotnet build tests/Net48.Tests/Net48.Tests.csproj -nologo -v q -clp:ErrorsOnly || exit 1
dotnet test Privelix.sln --no-build -nologo -m:1 2>&1 | tee "$log"
status=${PIPESTATUS[0]}
# The net48 tests run under Mono with xunit's console runner; Microsoft.Data.Sqlite there needs libdl.so beside them.
net48=tests/Net48.Tests/bin/Debug/net48
ln -sf "$(PATH="$PATH:/usr/sbin:/sbin" ldconfig -p | awk '$1 == "libdl.so.2" { print $NF; exit }')" "$net48/libdl.so"
mono "$(dotnet msbuild tests/Net48.Tests/Net48.Tests.csproj -getProperty:XunitConsole48Path)" "$net48/Net48.Tests.dll" -noappdomain 2>&1 | tee -a "$log"
[ "${PIPESTATUS[0]}" -eq 0 ] || status=1
# The configurator's tests drive its real forms under Mono in a virtual X display.
dotnet build tests/Configurator.Tests/Configurator.Tests.csproj -nologo -v q -clp:ErrorsOnly || exit 1
xvfb-run -a mono "$(dotnet msbuild tests/Configurator.Tests/Configurator.Tests.csproj -getProperty:XunitConsole48Path)" tests/Configurator.Tests/bin/Debug/net48/Configurator.Tests.dll -noappdomain 2>&1 | tee -a "$log"
[ "${PIPESTATUS[0]}" -eq 0 ] || status=1
awk '/^(Passed|Failed)!/ { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Failed:") f += $(i+1); if ($i == "Passed:") p += $(i+1) } }
     / Total: [0-9]+, Errors: / { gsub(",", ""); for (i = 1; i <= NF; i++) { if ($i == "Total:") p += $(i+1); if ($i == "Failed:" || $i == "Skipped:") p -= $(i+1); if ($i == "Failed:" || $i == "Errors:") f += $(i+1) } }
     END { printf "%d passed, %d failed\n", p, f }' "$log"
exit $status
