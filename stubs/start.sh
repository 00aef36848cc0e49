#!/usr/bin/env bash
# Starts the stand-in for the vendor's telemetry back end (stubs/TelemetryBackend) and points the vendor's
# host names at this machine. Run as root: bash stubs/start.sh [clientId] [clientSecret]
# (example-client / example-secret by default). Its output goes to stubs/backend.log; stop it with
# kill "$(cat stubs/backend.pid)".
set -euo pipefail
cd "$(dirname "$0")"
client_id=${1:-example-client}
client_secret=${2:-example-secret}
hosts="config.vendorcloud.example devconfig.vendorcloud.example qaconfig.vendorcloud.example
  auth.vendor.example dev-auth.vendor.example qa-auth.vendor.example authentication.vendorcloud-cn.example
  telemetry.vendor.example devtelemetry.vendorcloud.example qatelemetry.vendorcloud.example
  telemetry-cn.vendorcloud.example"

# A self-signed certificate for all those names, trusted by Mono for this user. cert-sync files a
# certificate by its subject and drops those it is not given, so each new one gets a subject of its own.
if [ ! -f backend.key ] || [ ! -f backend.crt ]; then
  san=$(printf 'DNS:%s,' $hosts localhost)
  openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj "/CN=Telemetry back end stand-in $(date +%s%N)" \
    -keyout backend.key -out backend.crt -addext "subjectAltName=${san%,}" \
    -addext "basicConstraints=critical,CA:TRUE" 2>/dev/null
fi
cert-sync --quiet --user backend.crt

grep -q "# telemetry back end stand-in" /etc/hosts || echo "127.0.0.1 $(echo $hosts) # telemetry back end stand-in" >> /etc/hosts

dotnet build TelemetryBackend -nologo -v q -o TelemetryBackend/bin/out
nohup dotnet TelemetryBackend/bin/out/TelemetryBackend.dll --ClientId "$client_id" --ClientSecret "$client_secret" \
  --urls "https://127.0.0.1:443;https://127.0.0.1:44301" \
  --Kestrel:Certificates:Default:Path "$PWD/backend.crt" --Kestrel:Certificates:Default:KeyPath "$PWD/backend.key" \
  > backend.log 2>&1 &
echo $! > backend.pid

for _ in $(seq 60); do
  curl -sf --cacert backend.crt https://dev-auth.vendor.example/.well-known/openid-configuration > /dev/null && exit 0
  kill -0 "$(cat backend.pid)" 2>/dev/null || { cat backend.log; exit 1; }
  sleep 1
done
echo "The stand-in did not answer in 60 s" >&2
exit 1
