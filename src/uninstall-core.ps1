# Removal engine of GalviTra Core: stops and deletes the services whose program lies under the
# install root, removes the Windows Apps entry and the program folder and, with -RemoveData, the
# data and backup folders. Exit codes: 0 removed, 1 removed with warnings, anything else not
# completed (2 unsafe folders, 4 cancelled, 5 an unexpected error).
param(
    [Parameter(Mandatory = $true)] [string] $InstallRoot,
    [Parameter(Mandatory = $true)] [string] $StateRoot,
    [Parameter(Mandatory = $true)] [string] $BackupRoot,
    [switch] $RemoveData,
    [switch] $Yes
)

$ErrorActionPreference = 'Stop'
# Setup reads this output as UTF-8.
[Console]::OutputEncoding = [Text.Encoding]::UTF8
# Without this an unexpected error would end with exit 1, which reads as "removed with warnings".
trap { Write-Output "Removal stopped: $($_.Exception.Message)"; exit 5 }
. (Join-Path $PSScriptRoot 'uninstall-paths.ps1')

foreach ($root in @($InstallRoot, $StateRoot, $BackupRoot)) {
    if (-not (Test-RemovableRoot $root)) {
        Write-Output "Refusing to remove an unsafe folder: $root"
        exit 2
    }
}

if (-not $Yes) {
    $what = 'GalviTra Core from ' + $InstallRoot
    if ($RemoveData) { $what += ', with its data in ' + $StateRoot + ' and backups in ' + $BackupRoot }
    $answer = Read-Host "Remove $what? Type YES to continue"
    if ($answer -ne 'YES') {
        Write-Output 'Removal cancelled.'
        exit 4
    }
}

# Whatever could not be removed is printed and turns the exit code into 1.
$script:warnings = 0
function Add-Problem([string] $Text) {
    Write-Output $Text
    $script:warnings++
}

# The root service goes first, because it supervises the others. The Agent lies outside the install
# root and stays.
Write-Output 'Stopping and deleting the Core services...'
$services = @(Get-CimInstance -ClassName Win32_Service |
    Where-Object { Test-ProgramUnderRoot $_.PathName $InstallRoot } |
    Sort-Object -Property @{ Expression = { $_.Name -ne 'GalviTraCore' } }, Name)
foreach ($service in $services) {
    Write-Output "Service $($service.Name)"
    try {
        if ($service.State -ne 'Stopped') { Stop-Service -Name $service.Name -Force }
        & (Join-Path $env:SystemRoot 'System32\sc.exe') delete $service.Name | Out-Null
        if ($LASTEXITCODE -ne 0) { throw "sc.exe delete ended with exit code $LASTEXITCODE." }
    } catch {
        Add-Problem "Could not delete service $($service.Name): $($_.Exception.Message)"
    }
}

Write-Output 'Removing the Windows Apps entry...'
$entry = 'HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\GalviTraCore'
try {
    if (Test-Path -LiteralPath $entry) { Remove-Item -LiteralPath $entry -Recurse -Force }
} catch {
    Add-Problem "Could not remove the Windows Apps entry: $($_.Exception.Message)"
}

# Directory.Delete removes a junction or link inside the folder without following it.
function Remove-Root([string] $Path) {
    if (-not (Test-Path -LiteralPath $Path)) {
        Write-Output "Already absent: $Path"
        return
    }
    Write-Output "Removing $Path..."
    try {
        [IO.Directory]::Delete($Path, $true)
    } catch {
        Add-Problem "Could not remove ${Path}: $($_.Exception.Message)"
    }
}

Remove-Root $InstallRoot
if ($RemoveData) {
    Remove-Root $StateRoot
    Remove-Root $BackupRoot
} else {
    Write-Output "Data kept in $StateRoot and backups kept in $BackupRoot."
}

if ($script:warnings -gt 0) {
    Write-Output "Removal completed with $($script:warnings) warning(s)."
    exit 1
}
Write-Output 'GalviTra Core was removed.'
exit 0
