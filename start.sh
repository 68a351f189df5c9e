#!/usr/bin/env bash
# 启动程序：构建，启动 SQL Server 与 WMS/AGV 调度替身，在输出目录里运行程序
set -e
cd "$(dirname "$0")"
./deps.sh
dotnet build src/Socket测试工具.csproj -nologo -v q
out=src/bin/Debug/net48
python3 stubs/sqlserver.py --db "$out/wcs.db" stubs/seed.sql > "$out/sqlserver.log" 2>&1 &
python3 stubs/wms_agv.py > "$out/wms_agv.log" 2>&1 &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
# Mono 下别的 mono 进程都叫 mono-sgen；用程序名的运行时副本启动，单实例检查才认得出已运行的程序
cp -u "$(readlink -f "$(command -v mono)")" "$out/Socket测试工具"
cd "$out"
./Socket测试工具 Socket测试工具.exe
