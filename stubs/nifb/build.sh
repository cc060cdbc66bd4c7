#!/usr/bin/env bash
# Builds the nifb.dll stand-in (NI-FBUS API) as libnifb.so into the folder given (default: here).
# NationalInstruments.FieldBus.dll.config (021) maps "nifb.dll" to libnifb.so for Mono, which
# finds it beside NationalInstruments.FieldBus.dll; the FF test projects run this after their build.
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
out="${1:-$here}"
gcc -shared -fPIC -O2 -Wall -o "$out/libnifb.so" "$here/nifb.c" -lpthread
