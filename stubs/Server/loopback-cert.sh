#!/usr/bin/env bash
# Makes the loopback certificate the server stand-in's HTTPS address (the sign-in authority) is
# served with, once, and has this machine trust it (as root). Prints nothing when it already exists.
set -euo pipefail
dir=/usr/local/share/fenlelio-loopback
trusted=/usr/local/share/ca-certificates/fenlelio-loopback.crt
if [ ! -f "$dir/cert.pem" ] || [ ! -f "$dir/key.pem" ] || ! cmp -s "$dir/cert.pem" "$trusted"; then
  mkdir -p "$dir"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=localhost" \
    -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -addext "basicConstraints=critical,CA:TRUE" \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
  cp "$dir/cert.pem" "$trusted"
  update-ca-certificates >/dev/null 2>&1
fi
