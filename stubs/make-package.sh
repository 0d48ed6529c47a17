#!/usr/bin/env bash
# Makes an update package from the sample package in stubs/package: make-package.sh VERSION OUTFILE
set -euo pipefail
[ $# -eq 2 ] || { echo "usage: $0 VERSION OUTFILE" >&2; exit 2; }
here=$(cd "$(dirname "$0")" && pwd)
work=$(mktemp -d)
cp -r "$here/package/." "$work/"
rm -f "$work/README.md"
printf '{"Version":"%s"}\n' "$1" > "$work/VersionSettings.json"
out=$(realpath -m "$2")
rm -f "$out"
(cd "$work" && zip -qr "$out" .)
rm -rf "$work"
