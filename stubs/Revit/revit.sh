#!/bin/bash
# Stands in for Revit, the host program: starts Revit.exe under Mono so that its process goes by
# the name Revit, as the link handler (002) looks for it. Mono names another process after the
# file that /proc/PID/exe points to (exec -a or prctl don't change that), so the Mono runtime is
# run from a copy named Revit kept beside Revit.exe.
#   revit.sh [DOCUMENT] [--addin PATH] [--run BUTTON] [--close-forms-after N]
# Revit.exe is looked for beside this script (the build output), else in REVIT_OUT, else in
# stubs/Revit/bin/Debug/net48.
set -e
AQUI="$(cd "$(dirname "$0")" && pwd)"
OUT="$AQUI"
[ -f "$OUT/Revit.exe" ] || OUT="${REVIT_OUT:-$AQUI/bin/Debug/net48}"
MONO="$(readlink -f "$(command -v mono)")"
cmp -s "$MONO" "$OUT/Revit" || cp "$MONO" "$OUT/Revit"
exec "$OUT/Revit" "$OUT/Revit.exe" "$@"
