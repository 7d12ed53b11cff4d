#!/usr/bin/env bash
# ./run.sh NAME [args]   start program NAME (built by ./build.sh into bin/NAME/) under Mono
set -euo pipefail
[ $# -ge 1 ] || { echo "usage: $0 NAME [args]" >&2; exit 2; }
ROOT=$(cd "$(dirname "$0")" && pwd)
NAME=$1; shift
EXE=$ROOT/bin/$NAME/$NAME.exe
if [ ! -f "$EXE" ]; then
    # fallback: a program project that keeps the default output folder
    EXE=$(find "$ROOT" -path "*/bin/Release/$NAME.exe" -print -quit)
fi
[ -n "$EXE" ] && [ -f "$EXE" ] || { echo "run.sh: $NAME.exe not found; run ./build.sh first" >&2; exit 1; }
export MONO_IOMAP=all LD_LIBRARY_PATH=$ROOT/stubs/BWPointFile80:$ROOT/stubs/gdi32${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
if [ -z "${DISPLAY:-}" ] && command -v xvfb-run >/dev/null; then
    exec xvfb-run -a mono "$EXE" "$@"
fi
exec mono "$EXE" "$@"
