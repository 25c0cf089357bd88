# Stand-in for the .NET install script, which no package registry serves. It does only what the
# media creator asks of it: installs the newest runtime of a channel into a folder.
# Exits 0 when the runtime is in InstallDir, non-zero on any failure.
param(
    [string]$Architecture = "x64",
    [string]$Channel = "8.0",
    [string]$Runtime = "aspnetcore",
    [Parameter(Mandatory = $true)][string]$InstallDir
)

$ErrorActionPreference = "Stop"
$ProgressPreference = "SilentlyContinue"

try {
    # Windows PowerShell 5.1 does not offer TLS 1.2 by default.
    [Net.ServicePointManager]::SecurityProtocol = [Net.SecurityProtocolType]::Tls12

    $feed = "https://builds.dotnet.microsoft.com/dotnet/$Runtime/Runtime"
    $latest = (Invoke-WebRequest -UseBasicParsing -Uri "$feed/$Channel/latest.version").Content
    if ($latest -is [byte[]]) { $latest = [Text.Encoding]::UTF8.GetString($latest) }
    $version = ($latest -split "`r?`n" | Where-Object { $_.Trim() } | Select-Object -Last 1).Trim()
    if (-not $version) { throw "No version found for channel $Channel." }
    Write-Output "Installing $Runtime runtime $version ($Architecture) into $InstallDir"

    $zipName = "$Runtime-runtime-$version-win-$Architecture.zip"
    $zipFile = Join-Path ([IO.Path]::GetTempPath()) $zipName
    Invoke-WebRequest -UseBasicParsing -Uri "$feed/$version/$zipName" -OutFile $zipFile

    try {
        Expand-Archive -Path $zipFile -DestinationPath $InstallDir -Force
    }
    finally {
        Remove-Item -Force $zipFile -ErrorAction SilentlyContinue
    }
    Write-Output "Installed $Runtime runtime $version."
    exit 0
}
catch {
    Write-Error $_ -ErrorAction Continue
    exit 1
}
