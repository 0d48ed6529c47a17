#!/usr/bin/env bash
# Starts the setup tool on this machine with its own switches passed through, e.g.
#   ./start.sh --Method Manufacturing
#   ./start.sh --InstrumentSN 2401A1234 --MachineType Simulator --AtoMxEnvironment Production
# The stand-ins of stubs/bin come first on PATH; Mono runs the app with MONO_IOMAP=all, inside
# Xvfb when there is no display. smi_home, smi_local, SMI_STUB_STATE and SMI_LOGS default to
# folders under ~/CosMx (README: "The instrument on this machine").
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
app="$root/bin/Debug/net48"
[ -f "$app/CosMxSetupBootstrapper.exe" ] || { echo "Build first: ./test.sh (or stubs/build.sh && dotnet build)" >&2; exit 1; }
export MONO_IOMAP=all
export PATH="$root/stubs/bin:$root/.tools:$PATH"
export smi_home="${smi_home:-$HOME/CosMx/smi_home}"
export smi_local="${smi_local:-$HOME/CosMx/smi_local}"
export SMI_STUB_STATE="${SMI_STUB_STATE:-$HOME/CosMx/stub-state}"
export SMI_LOGS="${SMI_LOGS:-$HOME/CosMx/logs}"
mkdir -p "$smi_home" "$smi_local/Config" "$SMI_STUB_STATE" "$SMI_LOGS"
# Program reads config/setupsettings.json and the adapters Config/...: one folder on Windows.
[ -e "$smi_local/config" ] || ln -s Config "$smi_local/config"
# This machine's setupsettings.json, made once from the repo's template (edit it freely after).
settings="$smi_local/config/setupsettings.json"
[ -f "$settings" ] || sed -e "s#@REPO@#$root#g" -e "s#@SMI_HOME@#$smi_home#g" -e "s#@SMI_LOCAL@#$smi_local#g" \
  -e "s#@STATE@#$SMI_STUB_STATE#g" -e "s#@LOGS@#$SMI_LOGS#g" "$root/setupsettings.local.json" > "$settings"
# What Windows itself has on an instrument PC: the time service and the graphics driver's service
# in the service control manager stand-in, and the time service's registry keys in Mono's registry.
[ -d "$SMI_STUB_STATE/scm/w32time" ] || sc.exe create w32time binPath= "sleep 2147483647" start= demand > /dev/null
[ -d "$SMI_STUB_STATE/scm/NVDisplay.ContainerLocalSystem" ] || sc.exe create NVDisplay.ContainerLocalSystem binPath= "sleep 2147483647" start= auto > /dev/null
registry="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine/system/currentcontrolset/services/w32time/timeproviders/ntpclient"
mkdir -p "$registry" 2> /dev/null || echo "Cannot create $registry: the factory setup's date and time step will fail" >&2
cd "$app"
if [ -z "${DISPLAY:-}" ]; then
  exec xvfb-run -a mono CosMxSetupBootstrapper.exe "$@"
fi
exec mono CosMxSetupBootstrapper.exe "$@"
