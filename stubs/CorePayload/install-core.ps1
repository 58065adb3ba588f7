# Stand-in for the Core's installation engine. The real payload (Core service, PostgreSQL 16,
# TimescaleDB) is the Core's own build and is not part of this repository. This script only lays
# out the folders and the service settings that Setup reads back; it registers no service.
param(
    [Parameter(Mandatory = $true)] [string] $Configuration
)

$ErrorActionPreference = 'Stop'
# Setup reads this output as UTF-8.
[Console]::OutputEncoding = [Text.Encoding]::UTF8

Write-Output "Reading $Configuration"
$settings = Get-Content -LiteralPath $Configuration -Raw -Encoding UTF8 | ConvertFrom-Json
$data = Join-Path $settings.StateRoot 'data'

foreach ($folder in @($data, (Join-Path $settings.StateRoot 'logs'), $settings.BackupRoot)) {
    Write-Output "Creating $folder"
    New-Item -ItemType Directory -Force -Path $folder | Out-Null
}

# Setup finds an installation through these arguments in the service supervisor's settings.
$service = Join-Path $settings.InstallRoot 'service'
Write-Output "Writing $service\core.xml"
New-Item -ItemType Directory -Force -Path $service | Out-Null
$arguments = '--install-root "{0}" --data "{1}" --backup-dir "{2}"' -f $settings.InstallRoot, $data, $settings.BackupRoot
$xml = "<service>`r`n  <id>GalviTraCore</id>`r`n  <arguments>" + [Security.SecurityElement]::Escape($arguments) + "</arguments>`r`n</service>`r`n"
Set-Content -LiteralPath (Join-Path $service 'core.xml') -Value $xml -Encoding UTF8

Write-Output 'The stand-in engine registered no service.'
exit 0
