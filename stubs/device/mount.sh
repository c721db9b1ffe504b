#!/bin/bash
# Stand-in for the handheld reader plugged into the PC, which shows up as a small removable
# drive: makes a 100 MB exFAT image (case-insensitive like the reader's FAT), puts a sample of the
# reader's files on it (sample/) and mounts it read-write with exfat-fuse on a loop device at
# <media root>/<name> (media root: /media, or REMOVABLE_MEDIA_ROOT).
# Usage: mount.sh [new|old|again] [name]   (defaults: new reader); "again" plugs the last image
# of that name back in as it was left. Prints the mount point.
# Needs root, exfatprogs, exfat-fuse and a free loop device. Undo with unmount.sh [name].
set -euo pipefail
export LC_ALL=C  # byte lengths below

model=${1:-new}
name=${2:-reader}
case $model in new|old|again) ;; *) echo "usage: $0 [new|old|again] [name]" >&2; exit 2 ;; esac

sample=$(cd "$(dirname "$0")/sample" && pwd)
root=${REMOVABLE_MEDIA_ROOT:-/media}
mountpoint=${root%/}/$name
image=${TMPDIR:-/tmp}/device-$name.img

if mountpoint -q "$mountpoint"; then
    echo "$mountpoint is already mounted (unmount.sh $name)" >&2
    exit 1
fi

# The index files: one 6-byte entry per CRLF-ended line of $1 (uint32 LE byte offset,
# uint16 LE length with the CRLF), end to end from offset 0.
index() {
    local line off=0 len
    while IFS= read -r line; do
        len=$(( ${#line} + 1 ))  # the line keeps its \r; +1 for the \n
        printf "$(printf '\\%03o' $((off & 255)) $((off >> 8 & 255)) $((off >> 16 & 255)) \
            $((off >> 24 & 255)) $((len & 255)) $((len >> 8 & 255)))"
        off=$((off + len))
    done < "$1"
}

work=$(mktemp -d)
trap 'rm -rf "$work"' EXIT
if [ "$model" != again ]; then
    cp "$sample/MYSETUP.txt" "$sample/$model"/* "$work/"
    if [ "$model" = new ]; then
        index "$work/TARGET.TXT" > "$work/TARGET.BIN"
    else
        index "$work/DELETE.DAT" > "$work/DELETE.IDX"
    fi
    rm -f "$image"
    truncate -s 99999744 "$image"
    mkfs.exfat "$image" > /dev/null
fi

mkdir -p "$mountpoint"
loop=$(losetup -f --show "$image")
# exfat-fuse reports its version on stderr: show it only when the mount fails
if ! mount.exfat-fuse "$loop" "$mountpoint" 2> "$work/mount.log"; then
    cat "$work/mount.log" >&2
    losetup -d "$loop"
    rmdir "$mountpoint" 2> /dev/null || true
    exit 1
fi
# detached by the kernel once the drive is unmounted
losetup -d "$loop"
rm "$work/mount.log"  # not one of the reader's files
if [ "$model" != again ]; then
    cp "$work"/* "$mountpoint/"
fi
echo "$mountpoint"
