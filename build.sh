#!/usr/bin/env bash
# ./build.sh        restore and build everything (native stand-in, library, programs, tests)
# ./build.sh test   build, then run the tests under Mono; last line: "N passed, N failed"
set -euo pipefail
cd "$(dirname "$0")"
export DOTNET_NOLOGO=1 DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_SKIP_FIRST_TIME_EXPERIENCE=1

NATIVES="stubs/BWPointFile80 stubs/gdi32"
TESTDIR=tests/melvania.Tests/bin/Release

# 1. native stand-ins (BWPointFile80.dll, gdi32.dll)
for NATIVE in $NATIVES; do
    if [ -f "$NATIVE/Makefile" ]; then
        make -s -C "$NATIVE"
    else
        echo "build.sh: $NATIVE not there, skipping the native stand-in"
    fi
done

# 2. managed code
dotnet restore melvania.sln -v q -nologo
dotnet build melvania.sln -c Release --no-restore -v q -nologo -tl:off -clp:ErrorsOnly

# 3. the native libraries beside every program (bin/NAME/) and the tests
for SO in stubs/BWPointFile80/libBWPointFile80.so stubs/gdi32/libgdi32.so; do
    [ -f "$SO" ] || continue
    for d in bin/*/ "$TESTDIR/"; do
        [ -d "$d" ] && cp -f "$SO" "$d"
    done
done
echo "build.sh: build done; programs in bin/NAME/"

[ "${1:-}" = test ] || exit 0

# 4. tests under Mono with the xunit console runner from the NuGet package folder
PKGS=${NUGET_PACKAGES:-$(dotnet nuget locals global-packages --list | sed 's/^global-packages: *//')}
RUNNER=${PKGS%/}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
[ -f "$RUNNER" ] || { echo "build.sh: xunit console runner not found at $RUNNER" >&2; exit 1; }
XML=tests/results.xml
rm -f "$XML"
# -noshadow: a shadow copy would hide the native .so that sits beside the test assembly
export MONO_IOMAP=all LD_LIBRARY_PATH=$PWD/stubs/BWPointFile80:$PWD/stubs/gdi32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
# an X server of the run's own, whatever DISPLAY says; -displayfd lets it take a free display itself
if command -v Xvfb >/dev/null; then
    DFILE=$(mktemp)
    Xvfb -displayfd 3 -screen 0 1280x1024x24 -nolisten tcp 3>"$DFILE" >/dev/null 2>&1 &
    XVFB_PID=$!
    trap 'kill $XVFB_PID 2>/dev/null; rm -f "$DFILE"' EXIT
    for _ in $(seq 100); do [ -s "$DFILE" ] && break; sleep 0.1; done
    [ -s "$DFILE" ] || { echo "build.sh: Xvfb did not start" >&2; exit 1; }
    export DISPLAY=:$(head -n1 "$DFILE")
fi
rc=0
mono "$RUNNER" "$TESTDIR/melvania.Tests.dll" -xml "$XML" -nologo -noshadow || rc=$?

[ -f "$XML" ] || { echo "build.sh: the test run failed and left no $XML (exit $rc)" >&2; exit 1; }
counts=$(python3 - "$XML" <<'PY'
import sys, xml.etree.ElementTree as ET
p = f = 0
for a in ET.parse(sys.argv[1]).getroot().iter("assembly"):
    p += int(a.get("passed", 0))
    f += int(a.get("failed", 0)) + int(a.get("errors", 0))
print(p, f)
PY
) || { echo "build.sh: cannot read $XML (test run exit $rc)" >&2; exit 1; }
read -r passed failed <<<"$counts"
echo "$passed passed, $failed failed"
[ "$rc" -eq 0 ] && [ "$failed" -eq 0 ]
