#!/bin/bash
# Stands in for the printers on this machine, then runs the command given, e.g.
#   stubs/with-printers.sh mono bin/ColumbiaFirmwareUpdater.exe
# Starts a private cupsd that lists them (the printer list under Mono), writes their
# ports into Mono's registry as Windows records them, and starts the printer stand-in
# on the Columbia's port. All of it lives in a temporary folder, removed at the end;
# the command gets CUPS_SERVER, MONO_REGISTRY_PATH, HOME (for HKCU) and PRINTER_FILES,
# the stand-in's file system.
set -e
stubs=$(cd "$(dirname "$0")" && pwd)
port=${PRINTER_PORT:-9100}
dir=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$dir"' EXIT

mkdir -p "$dir"/cups/{spool,cache,state,tmp} "$dir/files"
for f in "$stubs"/cups/*.conf; do
    sed "s|@DIR@|$dir|g; s|@PORT@|$port|g" "$f" > "$dir/cups/$(basename "$f")"
done
cupsd -f -c "$dir/cups/cupsd.conf" -s "$dir/cups/cups-files.conf" &

export MONO_REGISTRY_PATH="$dir/registry"
csharp -e '
var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\Print");
key.CreateSubKey(@"Printers\RenreVo Columbia").SetValue("Port", "IP_127.0.0.1");
key.CreateSubKey(@"Printers\RenreVo Delta").SetValue("Port", "USB001");
key.CreateSubKey(@"Printers\Office Laser").SetValue("Port", "LPT1:");
var ip = key.CreateSubKey(@"Monitors\Standard TCP/IP Port\Ports\IP_127.0.0.1");
ip.SetValue("IPAddress", "127.0.0.1");
ip.SetValue("PortNumber", '"$port"', Microsoft.Win32.RegistryValueKind.DWord);'

mono "$stubs/../bin/PrinterStandIn.exe" "$port" "$dir/files" &
for i in $(seq 50); do
    [ -S "$dir/cups.sock" ] && (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break
    sleep 0.2
done

export CUPS_SERVER="$dir/cups.sock" PRINTER_FILES="$dir/files"
export XAUTHORITY="${XAUTHORITY:-$HOME/.Xauthority}" HOME="$dir"
"$@"
