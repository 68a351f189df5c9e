"""WMS 与 AGV 调度系统替身（两个 HTTP 服务，同一进程）。

替本程序对外调用的两个服务，在本机试用和测试本程序（PelvoTo.cs）：
  WMS      POST http://127.0.0.1:8080/sitesSignalSync
           [{wareHouseCode, locationCode, siteState, siteStatus}, ...] -> {"code":"1"}，读不了 -> {"code":"0"}
           按 (wareHouseCode, locationCode) 记住最新状态，有变化时打印。
  AGV 调度 POST http://127.0.0.1:8098/api/WIFI/Rolloffcall
           {"data": 地址} -> 第一次呼叫 data=1，再次则取消 data=2，如此轮换；
           data 不是字符串 -> status=false, data=null。

  python3 stubs/wms_agv.py [--wms-port 8080] [--agv-port 8098]
"""
import argparse
import json
import threading
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

lock = threading.Lock()
sites = {}     # (wareHouseCode, locationCode) -> 最新的站点 dict
calls = set()  # 正在呼叫的地址


def log(*a):
    print(time.strftime("[%H:%M:%S]"), *a, flush=True)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"  # 支持 Expect: 100-continue 和长连接（.NET 的 HttpWebRequest 默认都用）
    routes = {}                    # 路径 -> 方法名，子类填

    def log_message(self, fmt, *args):  # 不打印每个请求
        pass

    def reply(self, status, obj):
        body = json.dumps(obj, ensure_ascii=False).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))  # 先读完，长连接才不乱
        name = self.routes.get(self.path.split("?")[0])
        if not name:
            return self.reply(404, {"message": f"没有这个接口: POST {self.path}"})
        try:
            body = json.loads(raw.decode("utf-8-sig"))
        except ValueError as e:  # 含 UnicodeDecodeError
            body = e
        self.reply(200, getattr(self, name)(body))

    def do_GET(self):
        self.reply(404, {"message": f"没有这个接口: GET {self.path}"})


class WmsHandler(Handler):
    routes = {"/sitesSignalSync": "sites_signal_sync"}

    def sites_signal_sync(self, body):
        if not isinstance(body, list) or not all(
                isinstance(s, dict) and "wareHouseCode" in s and "locationCode" in s for s in body):
            why = body if isinstance(body, Exception) else "要站点对象的数组（含 wareHouseCode、locationCode）"
            log("WMS 拒收:", why)
            return {"code": "0"}
        with lock:
            for s in body:
                key = (str(s["wareHouseCode"]), str(s["locationCode"]))
                if sites.get(key) != s:
                    old = sites.get(key)
                    sites[key] = s
                    was = "新" if old is None else "siteState=%s siteStatus=%s ->" % (
                        old.get("siteState"), old.get("siteStatus"))
                    log(f"WMS 站点 {key[0]} {key[1]}: {was} siteState={s.get('siteState')} "
                        f"siteStatus={s.get('siteStatus')}")
        return {"code": "1"}


class AgvHandler(Handler):
    routes = {"/api/WIFI/Rolloffcall": "rolloff_call"}

    def rolloff_call(self, body):
        addr = body.get("data") if isinstance(body, dict) else None
        if not isinstance(addr, str) or not addr.strip():
            why = body if isinstance(body, Exception) else '要 {"data": "地址"}，地址为非空字符串'
            log("AGV 拒收:", why)
            return {"status": False, "message": f"请求格式不对: {why}", "data": None}
        with lock:
            if addr in calls:
                calls.remove(addr)
                msg, data = "取消呼叫", 2
            else:
                calls.add(addr)
                msg, data = "呼叫成功", 1
            log(f"AGV {addr}: {msg}（正在呼叫: {', '.join(sorted(calls)) or '无'}）")
        return {"status": True, "message": msg, "data": data}


def main():
    ap = argparse.ArgumentParser(description="WMS 与 AGV 调度替身")
    ap.add_argument("--wms-port", type=int, default=8080)
    ap.add_argument("--agv-port", type=int, default=8098)
    args = ap.parse_args()
    try:
        servers = [ThreadingHTTPServer(("127.0.0.1", args.wms_port), WmsHandler),
                   ThreadingHTTPServer(("127.0.0.1", args.agv_port), AgvHandler)]
    except OSError as e:
        raise SystemExit(f"端口打不开: {e}")
    for srv in servers:
        threading.Thread(target=srv.serve_forever, daemon=True).start()
    log(f"WMS: http://127.0.0.1:{args.wms_port}/sitesSignalSync")
    log(f"AGV: http://127.0.0.1:{args.agv_port}/api/WIFI/Rolloffcall")
    try:
        threading.Event().wait()
    except KeyboardInterrupt:
        for srv in servers:
            srv.shutdown()


if __name__ == "__main__":
    main()
