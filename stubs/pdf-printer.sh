#!/usr/bin/env bash
# Stand-in for the printer: CUPS with Debian's PDF printer (cups-pdf). It installs both when
# missing, starts cupsd when it isn't running, waits until it answers and adds the queue "PDF" as
# the default printer.
# A printed page lands as a PDF file in the printing user's ~/PDF/. Run it as root.
set -euo pipefail

if ! dpkg -s cups printer-driver-cups-pdf >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q cups printer-driver-cups-pdf
fi

# The packages' own scripts may have started or be restarting cupsd: wait until it answers, and start
# it where none runs.
for _ in $(seq 1 100); do
    [ "$(lpstat -r 2>/dev/null)" = "scheduler is running" ] && break
    pgrep -x cupsd >/dev/null || cupsd
    sleep 0.2
done

lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
lpstat -v
