#!/usr/bin/env bash
# Stand-in for the vendor's auth and app servers: makes a test CA and server certificate (once),
# trusts the CA system-wide, points the vendor host names at 127.0.0.1, then builds and starts the
# server in the background (log: stubs/server/server.log) unless it already answers. Run as root.
set -euo pipefail
cd "$(dirname "$0")"
HOSTS="translations.vendor.example translations.example www.vendor.example vendor.example testpromise.vendor.example test.server-one.example online.server-two.example tenant.server-one.example"
PROBE="https://translations.vendor.example/iosversion/api/v1/getappversion?appname=promise"
CA_TRUSTED=/usr/local/share/ca-certificates/vendor-stand-in-ca.crt

if [ ! -s .certs/server.crt ]; then
  rm -rf .certs && mkdir -p .certs
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Vendor stand-in test CA" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" \
    -keyout .certs/ca.key -out .certs/ca.crt 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=vendor stand-in" -keyout .certs/server.key -out .certs/server.csr 2>/dev/null
  printf 'subjectAltName=DNS:%s\nbasicConstraints=CA:FALSE\nkeyUsage=digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' \
    "${HOSTS// /,DNS:}" > .certs/server.ext
  openssl x509 -req -in .certs/server.csr -CA .certs/ca.crt -CAkey .certs/ca.key -CAcreateserial -days 825 \
    -extfile .certs/server.ext -out .certs/server.crt 2>/dev/null
fi
if ! cmp -s .certs/ca.crt "$CA_TRUSTED"; then
  cp .certs/ca.crt "$CA_TRUSTED"
  update-ca-certificates >/dev/null 2>&1
fi
for h in $HOSTS; do
  awk -v h="$h" '$1 == "127.0.0.1" { for (i = 2; i <= NF; i++) if ($i == h) found = 1 } END { exit !found }' /etc/hosts \
    || echo "127.0.0.1 $h" >> /etc/hosts
done

if curl -sf --max-time 5 "$PROBE" >/dev/null; then
  echo "vendor stand-in already running"
  exit 0
fi
if ! build=$(dotnet build Server.csproj -nologo -v q -c Release -o bin/out 2>&1); then echo "$build" >&2; exit 1; fi
setsid nohup dotnet bin/out/VendorStandIn.dll >> server.log 2>&1 < /dev/null &
echo $! > server.pid
for _ in $(seq 60); do
  if curl -sf --max-time 2 "$PROBE" >/dev/null; then
    echo "vendor stand-in running (pid $(cat server.pid), log $PWD/server.log)"
    exit 0
  fi
  kill -0 "$(cat server.pid)" 2>/dev/null || break
  sleep 1
done
echo "vendor stand-in did not answer; log tail:" >&2
tail -n 30 server.log >&2
exit 1
