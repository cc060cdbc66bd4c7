#!/usr/bin/env bash
# Builds the user32.dll stand-in (the Win32 thread message queue) as libuser32.so in the given folder
# (default: next to this script). Mono loads it for the DllImport name "user32.dll" from the folder
# of the program.
set -euo pipefail
out="${1:-$(dirname "$0")}"
gcc -shared -fPIC -O2 -Wall -pthread -o "$out/libuser32.so" "$(dirname "$0")/user32.c"
