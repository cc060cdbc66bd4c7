#!/usr/bin/env bash
# Builds the AmsHartDriverInterface.dll stand-in (HART modem with one simulated field device) as
# libAmsHartDriverInterface.so in the given folder (default: next to this script). Mono loads it for
# the DllImport name "AmsHartDriverInterface.dll" from the folder of the program, so the folder is
# the one that holds DPI.Hart.dll.
set -euo pipefail
out="${1:-$(dirname "$0")}"
gcc -shared -fPIC -O2 -Wall -o "$out/libAmsHartDriverInterface.so" "$(dirname "$0")/AmsHartDriverInterface.c"
