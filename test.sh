#!/usr/bin/env bash
# Builds everything (the stand-ins in stubs/, the app, the tests) and runs the tests under Mono,
# inside Xvfb when there is no display.
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
cd "$root"
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a "$0" "$@"
fi
export MONO_IOMAP=all
export PATH="$root/stubs/bin:$root/.tools:$PATH"
stubs/build.sh
dotnet build TalviTo.SMI.Install.Bootstrapper.sln -nologo -v q
dotnet test tests/TalviTo.SMI.Install.Bootstrapper.Tests --no-build -nologo "$@"
