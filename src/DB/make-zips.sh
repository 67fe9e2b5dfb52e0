#!/usr/bin/env bash
# Remakes each template zip DB/MySql/<year>/<name>.zip from the UTF-8 scripts in DB/MySql/<year>/<name>/:
# every script as UTF-16 with a byte-order mark and CRLF lines, in a zip with the password the code gives.
set -eu
cd "$(dirname "$0")"
tmp=$(mktemp -d)
for dir in MySql/*/*/; do
  name=$(basename "$dir"); out="$PWD/${dir%/}.zip"
  rm -rf "$tmp/$name" "$out"; mkdir -p "$tmp/$name"
  for f in "$dir"*.sql; do
    { printf '\xff\xfe'; sed 's/$/\r/' "$f" | iconv -f UTF-8 -t UTF-16LE; } > "$tmp/$name/$(basename "$f")"
  done
  (cd "$tmp/$name" && zip -q -X -D -P '<zip-password>' "$out" *.sql)
done
rm -rf "$tmp"
