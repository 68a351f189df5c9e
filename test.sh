#!/usr/bin/env bash
# 构建并运行全部测试：缺 Mono/Xvfb 时先安装，启动 SQL Server 替身，再在 Xvfb 下 dotnet test
set -e
cd "$(dirname "$0")"
./deps.sh
python3 stubs/sqlserver.py stubs/seed.sql > /tmp/sqlserver-test.log 2>&1 &
sql=$!
for i in $(seq 50); do (echo > /dev/tcp/127.0.0.1/1433) 2>/dev/null && break; sleep 0.1; done
trap 'kill $sql 2>/dev/null' EXIT
xvfb-run -a dotnet test Socket测试工具.sln
