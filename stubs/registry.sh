#!/usr/bin/env bash
# Stand-in for the Windows registry values that BelteVex reads (Http.getInstallationToken): writes them into Mono's
# own registry store (HKCU: ~/.mono/registry, HKLM: /etc/mono/registry).
#   HKEY_CURRENT_USER\Control Panel\International\Geo            Nation       the user's country as a Windows GeoId (default 77, Finland)
#   HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion ProductName  the name of the operating system
# Usage: stubs/registry.sh [geoId]
set -euo pipefail
nation="${1:-77}"
product="$(. /etc/os-release 2>/dev/null && echo "${PRETTY_NAME:-}")"
product="${product:-$(uname -s)}"
csharp -e "Microsoft.Win32.Registry.SetValue(@\"HKEY_CURRENT_USER\\Control Panel\\International\\Geo\", \"Nation\", \"$nation\");
Microsoft.Win32.Registry.SetValue(@\"HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\", \"ProductName\", \"${product//\"/}\");"
