# Path checks of the removal engine; uninstall-core.ps1 dot-sources this file from its own folder.

# A root that may be removed: an absolute path, not the root of a drive, and not a reparse point
# that would redirect the removal elsewhere. A root that does not exist passes.
function Test-RemovableRoot([string] $Path) {
    if ([string]::IsNullOrWhiteSpace($Path)) { return $false }
    if (-not ($Path -match '^[A-Za-z]:\\' -or $Path -match '^\\\\[^\\]+\\[^\\]+')) { return $false }
    $full = [IO.Path]::GetFullPath($Path)
    if ($full.TrimEnd('\') -eq [IO.Path]::GetPathRoot($full).TrimEnd('\')) { return $false }
    if (Test-Path -LiteralPath $full) {
        $item = Get-Item -LiteralPath $full -Force
        if ($item.Attributes -band [IO.FileAttributes]::ReparsePoint) { return $false }
    }
    return $true
}

# Whether the program of a service command line lies under the root. A quoted program runs to the
# next quote; an unquoted one is cut at the first space, as Setup reads the root service.
function Test-ProgramUnderRoot([string] $CommandLine, [string] $Root) {
    if ([string]::IsNullOrWhiteSpace($CommandLine)) { return $false }
    $line = [Environment]::ExpandEnvironmentVariables($CommandLine).Trim()
    if ($line.StartsWith('"')) {
        $end = $line.IndexOf('"', 1)
        if ($end -lt 0) { return $false }
        $program = $line.Substring(1, $end - 1)
    } else {
        $program = $line.Split(' ')[0]
    }
    try {
        $full = [IO.Path]::GetFullPath($program)
    } catch {
        return $false
    }
    $prefix = [IO.Path]::GetFullPath($Root).TrimEnd('\') + '\'
    return $full.StartsWith($prefix, [StringComparison]::OrdinalIgnoreCase)
}
