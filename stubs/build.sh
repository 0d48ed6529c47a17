#!/usr/bin/env bash
# Builds the stand-ins that need building: the user32/kernel32 libraries Mono loads beside the
# app, and the instrument-service stand-in (stubs/out/InstrumentService.exe).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$here/out"
gcc -shared -fPIC -O2 -o "$here/out/libuser32.so" "$here/user32.c"
gcc -shared -fPIC -O2 -o "$here/out/libkernel32.so" "$here/kernel32.c"
gcc -O2 -o "$here/out/chrome.exe" "$here/chrome.c"
dotnet build "$here/InstrumentService/InstrumentService.csproj" -nologo -v q -o "$here/out"
