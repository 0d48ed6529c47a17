# Stand-in for the health-monitoring forwarder's control script. install registers the forwarder
# service with the sc.exe stand-in; enable and disable switch the forwarder on or off, recorded in
# $SMI_STUB_STATE/splunk/forwarder.
param([Parameter(Mandatory = $true)][string]$action, [string]$username, [string]$password, [string]$SplunkInstallRoot)

$state = Join-Path $(if ($env:SMI_STUB_STATE) { $env:SMI_STUB_STATE } else { '/tmp/smi-stub-state' }) 'splunk'
New-Item -ItemType Directory -Force -Path $state | Out-Null
switch ($action) {
    'install' {
        Write-Output "Installing the forwarder from $SplunkInstallRoot for user $username"
        & sc.exe create SplunkForwarder binPath= 'sleep 2147483647' start= auto
        exit $LASTEXITCODE
    }
    { $_ -in 'enable', 'disable' } {
        if ([string]::IsNullOrEmpty($username)) {
            [Console]::Error.WriteLine('No forwarder user is configured')
            exit 1
        }
        Set-Content -Path (Join-Path $state 'forwarder') -Value "${action}d"
        Write-Output "Forwarder ${action}d"
        exit 0
    }
    default {
        [Console]::Error.WriteLine("Unknown action '$action'")
        exit 1
    }
}
