#!/bin/sh
# Builds the native stand-ins (see the first lines of each .c file) into the folder given as $1,
# named so that Mono finds them for the DLL names the program imports:
#   ludp.dll -> libludp.so, NativeModel.dll -> libNativeModel.so, hclient.dll -> libhclient.so
# Usage: stubs/native/build.sh <output folder>   (e.g. bin, next to the assemblies)
set -e
out="${1:?usage: $0 <output folder>}"
src="$(cd "$(dirname "$0")" && pwd)"
mkdir -p "$out"
for name in ludp:ludp NativeModel:nativemodel hclient:hclient; do
    gcc -O2 -Wall -shared -fPIC -o "$out/lib${name%%:*}.so" "$src/${name#*:}.c" -lpthread
done
