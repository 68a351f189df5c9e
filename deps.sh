#!/usr/bin/env bash
# 安装运行与测试所需的 Debian 包：Mono、WinForms、libgdiplus、Xvfb、中文字体（已有则跳过）
set -e
if [ -z "$FORCE" ] && command -v mono >/dev/null && command -v xvfb-run >/dev/null && [ -e /usr/share/fonts/truetype/wqy ]; then
  exit 0
fi
apt-get update
DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends mono-runtime mono-devel \
  libmono-system-windows-forms4.0-cil libmono-system-data4.0-cil libmono-system-net-http4.0-cil \
  libgdiplus xvfb xauth ca-certificates-mono fonts-wqy-microhei
