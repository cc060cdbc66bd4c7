#!/usr/bin/env bash
# Builds the nifb.dll stand-in (NI-FBUS API) as libnifb.so next to this script.
# NationalInstruments.FieldBus.dll.config (021) maps "nifb.dll" to libnifb.so for Mono.
set -euo pipefail
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o libnifb.so nifb.c -lpthread
