# Stand-in for the instrument software's deploy script, which on the instrument PC uninstalls,
# installs and starts the CosMx software. Here each action prints its ##[group] lines and is
# recorded in $SMI_STUB_STATE/deploy/actions; a file $SMI_STUB_STATE/deploy/fail-<action> makes
# that action fail with exit code 1.
param([Parameter(Mandatory = $true)][ValidateSet('uninstall', 'install', 'start')][string]$action)

$state = Join-Path $(if ($env:SMI_STUB_STATE) { $env:SMI_STUB_STATE } else { '/tmp/smi-stub-state' }) 'deploy'
New-Item -ItemType Directory -Force -Path $state | Out-Null
$version = (Get-Content -Raw (Join-Path $PSScriptRoot '..' 'VersionSettings.json') | ConvertFrom-Json).Version

Write-Output "##[group]CosMx $version $action"
if (Test-Path (Join-Path $state "fail-$action")) {
    [Console]::Error.WriteLine("CosMx $action failed")
    exit 1
}
Write-Output "CosMx $action done"
Add-Content -Path (Join-Path $state 'actions') -Value "$action $version"
exit 0
