#!/usr/bin/env bash
# Stand-in for the printer: CUPS with Debian's PDF printer (cups-pdf). It installs both when
# missing, starts cupsd when it isn't running and adds the queue "PDF" as the default printer.
# A printed page lands as a PDF file in the printing user's ~/PDF/. Run it as root.
set -euo pipefail

if ! dpkg -s cups printer-driver-cups-pdf >/dev/null 2>&1; then
    apt-get update -q
    DEBIAN_FRONTEND=noninteractive apt-get install -y -q cups printer-driver-cups-pdf
fi

if ! pgrep -x cupsd >/dev/null; then
    cupsd
    for _ in $(seq 1 50); do [ "$(lpstat -r)" = "scheduler is running" ] && break; sleep 0.2; done
fi

lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpadmin -d PDF
lpstat -v
