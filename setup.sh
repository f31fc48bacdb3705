#!/bin/bash
# One-time machine setup for building and testing the connectors under Mono (run as root; safe to repeat).
set -e
if ! command -v mono >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel
fi
# Windows x64 always has this key; the connectors open it to write their status.
mkdir -p /etc/mono/registry/LocalMachine/software/wow6432node
# pingCloud pings these names: point them at this machine.
if ! grep -q "www.google.com www.dropbox.com" /etc/hosts; then
    echo "127.0.0.1 www.google.com www.dropbox.com" >> /etc/hosts
fi
