#!/usr/bin/env bash
# Stand-in for a real printer: starts CUPS when it is not running and adds a CUPS-PDF queue as the
# default printer. Each job printed to it is written as a PDF into the printing user's ~/PDF.
set -e
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 50); do lpstat -r >/dev/null 2>&1 && break; sleep 0.2; done
lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd
lpoptions -d PDF >/dev/null
