#!/usr/bin/env bash
# Stand-in for the update server that the program asks at start (http://updates.example/config_v2.json):
# points updates.example at this machine in /etc/hosts and serves a copy of stubs/config_v2.json
# from /tmp/braladex-updates on port 80 with a plain static server, until it is stopped.
set -e
grep -q ' updates.example$' /etc/hosts || echo '127.0.0.1 updates.example' >> /etc/hosts
mkdir -p /tmp/braladex-updates
cp "$(dirname "$0")/config_v2.json" /tmp/braladex-updates/
exec python3 -m http.server 80 --bind 127.0.0.1 --directory /tmp/braladex-updates
