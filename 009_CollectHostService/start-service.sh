#!/usr/bin/env bash
# Starts the built service (009) here under mono-service, as Windows starts it as a service.
# Its config is service.cfg in the data folder (CommonApplicationData, /usr/share under Mono):
# while no database exists it writes the first admin account (admin / dravonix) there, as
# ServerAP's AdminAccount view does on Windows; every start points ServerURL at this machine.
# Stop it with: kill $(cat /tmp/valderenCollectService.lock)
set -euo pipefail
bin="$(cd "$(dirname "$0")" && pwd)/bin/Debug"
data=/usr/share/valderen/Dravonix
cfg="$data/service.cfg"
port="${SERVER_PORT:-5647}"
mqtt="${MQTT_PORT:-5648}"
lock="${SERVICE_LOCK:-/tmp/valderenCollectService.lock}"
mkdir -p "$data"
set_value() { sed -i -E "s#<$1 ?/>|<$1>[^<]*</$1>#<$1>$2</$1>#" "$cfg"; }
if [ ! -f "$cfg" ]; then
  printf '<?xml version="1.0"?>\n<ConfigData>\n  <ServerURL />\n  <ServerPort />\n  <UseMQTT />\n  <MQTTPort />\n  <DefaultAccountName />\n  <DefaultAccountPass />\n</ConfigData>\n' > "$cfg"
fi
if [ ! -f "$data/Dravonix.db" ]; then
  enc() { csharp -r:"$bin/valderenDravonix.dll" -e "print(valderen.Dravonix.CollectUtil.$1(\"$2\"))"; }
  set_value DefaultAccountName "$(enc Encrypt admin)"
  set_value DefaultAccountPass "$(enc HashEncrypt dravonix)"
fi
set_value ServerURL 127.0.0.1
set_value ServerPort "$port"
set_value UseMQTT true
set_value MQTTPort "$mqtt"
export MONO_IOMAP=all
exec mono-service -l:"$lock" -d:"$bin" -m:valderenCollectService "$bin/CollectHostService.exe"
