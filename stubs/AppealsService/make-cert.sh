#!/usr/bin/env bash
# Makes (once) the self-signed certificate of the appeals service stand-in in .cert/ (CN and
# subjectAltName IP 127.0.0.1) and has Mono trust it (on every run): Mono's HttpClient ignores the
# validation callback. cert-sync --user makes the user stores hold exactly this list. When they trust
# another certificate of the same subject (another checkout's), the first run leaves the btls store
# (~/.config/.mono/new-certs) with neither, and only the second adds this one.
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p .cert
[ -f .cert/cert.pem ] || openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=127.0.0.1" \
  -addext "subjectAltName=IP:127.0.0.1" -keyout .cert/key.pem -out .cert/cert.pem 2>/dev/null
cert-sync --user .cert/cert.pem >/dev/null
cert-sync --user .cert/cert.pem >/dev/null
