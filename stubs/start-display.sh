#!/usr/bin/env bash
# Display stand-in: starts an X server with two monitors, the primary 1280x1024 at 0,0 and the
# GemView pen display 1280x800 to its right, using Xorg's dummy video driver (Xvfb would put every
# head at 0,0). Usage: stubs/start-display.sh [display-number]; prints the DISPLAY it started and
# leaves the server's pid (when it starts one; a server already on that display is reused) in /tmp/sigtool-xorg.pid. Stop it with: kill "$(cat /tmp/sigtool-xorg.pid)".
set -euo pipefail
num="${1:-99}"
conf=/tmp/sigtool-xorg-dummy.conf
cat > "$conf" <<'CONF'
Section "Device"
    Identifier "dummy"
    Driver "dummy"
    VideoRam 65536
EndSection
Section "Monitor"
    Identifier "monitor"
    HorizSync 5.0-1000.0
    VertRefresh 5.0-200.0
EndSection
Section "Screen"
    Identifier "screen"
    Device "dummy"
    Monitor "monitor"
    DefaultDepth 24
    SubSection "Display"
        Depth 24
        Virtual 2560 1024
    EndSubSection
EndSection
CONF
if ! DISPLAY=":$num" xrandr >/dev/null 2>&1; then
Xorg ":$num" -noreset -nolisten tcp -config "$conf" -logfile "/tmp/sigtool-xorg-$num.log" >/dev/null 2>&1 &
echo $! > /tmp/sigtool-xorg.pid
for _ in $(seq 1 50); do
    DISPLAY=":$num" xrandr >/dev/null 2>&1 && break
    sleep 0.2
done
fi
export DISPLAY=":$num"
# One 2560x1024 output, so that the pointer (the pen) reaches the whole desktop, split into two
# RandR monitors, which the X server reports as the two Xinerama heads.
if ! xrandr --listmonitors | grep -q ' PRIMARY '; then
    xrandr --delmonitor GEMVIEW >/dev/null 2>&1 || true
    xrandr --newmode 2560x1024_60 218.00 2560 2720 2992 3424 1024 1027 1037 1063 -hsync +vsync
    xrandr --addmode DUMMY0 2560x1024_60
    xrandr --output DUMMY0 --mode 2560x1024_60 --pos 0x0 --primary
    xrandr --setmonitor PRIMARY 1280/339x1024/271+0+0 DUMMY0 >/dev/null
    xrandr --setmonitor GEMVIEW 1280/217x800/136+1280+0 none >/dev/null
fi
echo ":$num"
