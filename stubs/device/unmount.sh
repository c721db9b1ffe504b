#!/bin/bash
# Stand-in for unplugging the handheld reader: unmounts what mount.sh mounted at
# <media root>/<name> (media root: /media, or REMOVABLE_MEDIA_ROOT) and removes the mount folder.
# Usage: unmount.sh [name]   (default: reader). The image stays in the temp folder.
set -euo pipefail

name=${1:-reader}
root=${REMOVABLE_MEDIA_ROOT:-/media}
mountpoint=${root%/}/$name

if mountpoint -q "$mountpoint"; then
    umount "$mountpoint"
fi
if [ -d "$mountpoint" ]; then
    rmdir "$mountpoint"
fi
