# Stand-in for the PostgreSQL prerequisite installer script. It registers the database service
# with the sc.exe stand-in (a process that stays up) instead of installing PostgreSQL.
param([string]$DeploymentType, [string]$DeployMode, [string]$FilesPath)

if ($DeploymentType -ne 'install') {
    [Console]::Error.WriteLine("Unsupported deployment type '$DeploymentType'")
    exit 1
}
Write-Output "Installing PostgreSQL from $FilesPath ($DeployMode)"
& sc.exe create postgresql-x64-14 binPath= 'sleep 2147483647' start= auto
exit $LASTEXITCODE
