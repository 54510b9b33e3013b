#!/usr/bin/env bash
# Stand-in for the maker's document server, which is not part of this project and can't be had here.
# Usage: bash stubs/update-server.sh DIR PORT
# Answers a GET of /documents/20142/0/FILE over HTTPS on PORT with the bytes of DIR/documents/20142/0/FILE,
# under a self-signed certificate for localhost that Mono is made to trust. Runs in the foreground until killed.
set -euo pipefail
dir=$1
port=$2
tmp=$(mktemp -d)
# Mono's store files a certificate under its subject's hash: a subject of its own each run keeps the others.
openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=update-server-$$-$RANDOM" \
    -addext subjectAltName=DNS:localhost -keyout "$tmp/key.pem" -out "$tmp/cert.pem" 2>/dev/null
cert-sync --user "$tmp/cert.pem" >/dev/null
cd "$dir"
exec openssl s_server -WWW -quiet -accept "$port" -cert "$tmp/cert.pem" -key "$tmp/key.pem"
