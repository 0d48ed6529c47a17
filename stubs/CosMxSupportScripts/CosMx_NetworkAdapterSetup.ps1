# Stand-in for the instrument's own network adapter support script (CosMx_NetworkAdapterSetup.ps1),
# which on the instrument PC names and addresses the PCBA network adapters and COM ports. Here it
# checks its argument and records the request under $SMI_STUB_STATE/network instead.
param([Parameter(Mandatory = $true)][string]$ComputerName)

$state = if ($env:SMI_STUB_STATE) { $env:SMI_STUB_STATE } else { '/tmp/smi-stub-state' }
$folder = Join-Path $state 'network'
New-Item -ItemType Directory -Force -Path $folder | Out-Null
if ([string]::IsNullOrWhiteSpace($ComputerName)) {
    Write-Error 'ComputerName is empty'
    exit 1
}
Write-Output "Configuring PCBA network adapters for $ComputerName"
Add-Content -Path (Join-Path $folder 'requests') -Value $ComputerName
Write-Output 'PCBA network adapters and COM ports configured'
exit 0
