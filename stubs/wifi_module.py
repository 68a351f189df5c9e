"""WiFi IO 模块替身（冠鸿 wifi 模块，6 路输入 + 6 路灯）。

替立库/缓存架上的 WiFi IO 模块，在本机试用和测试本程序（PelvoTo.cs）：
作为 TCP 客户端连到程序的模块端口，程序按连接的源 IP 认模块，所以每个模块
用自己的回环地址（--ip 127.0.0.11 等）。

  读帧 01 01 00 00 00 04 3D C9      -> 回 01 01 01 XX 3D C9（输入 j 为 1 时 XX 的 bit j 为 0）
  写帧 01 05 00 idx FF|00 00 c1 c2  -> 开/关灯 idx，原样回 8 字节
  其余字节打印后忽略；标准输入每行六位 0/1（输入 0 在前）改输入状态。

  python3 stubs/wifi_module.py --ip 127.0.0.11 --inputs 100000
"""
import argparse
import socket
import sys
import threading
import time

READ = bytes.fromhex("0101000000043DC9")


def log(*a):
    print(time.strftime("[%H:%M:%S]"), *a, flush=True)


def crc16(data):  # Modbus CRC，低字节在前
    c = 0xFFFF
    for x in data:
        c ^= x
        for _ in range(8):
            c = (c >> 1) ^ 0xA001 if c & 1 else c >> 1
    return bytes([c & 0xFF, c >> 8])


def parse_bits(s):
    s = s.replace(" ", "").strip()
    if len(s) != 6 or set(s) - {"0", "1"}:
        raise ValueError(f"要六位 0/1: {s!r}")
    return [int(ch) for ch in s]


def could_be_frame(b):
    """b（最多 8 字节）能否是一帧的开头。"""
    b = b[:8]
    if READ.startswith(b):
        return True
    pat = (0x01, 0x05, 0x00)
    return (all(x == y for x, y in zip(b[:3], pat))
            and (len(b) < 4 or b[3] < 6)
            and (len(b) < 5 or b[4] in (0xFF, 0x00))
            and (len(b) < 6 or b[5] == 0x00))


class Module:
    def __init__(self, inputs):
        self.inputs = inputs  # 整体替换，不需要锁
        self.lights = [0] * 6

    def answer(self, frame):
        """处理一个完整的 8 字节帧，返回要回的字节。"""
        if frame == READ:
            xx = sum(1 << j for j, v in enumerate(self.inputs) if not v)  # 输入 ON -> 0
            return bytes([0x01, 0x01, 0x01, xx, 0x3D, 0xC9])
        idx, on = frame[3], frame[4] == 0xFF
        if crc16(frame[:6]) != frame[6:]:
            log("注意: 写帧校验不对", frame.hex(" ").upper())
        if self.lights[idx] != on:
            self.lights[idx] = int(on)
            log("灯:", *self.lights)
        return frame

    def feed(self, buf):
        """从 buf 切出完整帧，返回回复；不完整的尾巴留在 buf 里。"""
        out = b""
        while buf and (len(buf) >= 8 or not could_be_frame(buf)):
            if len(buf) >= 8 and could_be_frame(buf):
                out += self.answer(bytes(buf[:8]))
                del buf[:8]
                continue
            # 不认识的字节：丢到下一个可能的帧头
            k = next(i for i in range(1, len(buf) + 1) if could_be_frame(buf[i:]))
            log("忽略:", bytes(buf[:k]).hex(" ").upper())
            del buf[:k]
        return out


def read_stdin(mod):
    for line in sys.stdin:
        if not line.strip():
            continue
        try:
            mod.inputs = parse_bits(line)
            log("输入:", *mod.inputs)
        except ValueError as e:
            log("忽略输入行:", e)
    log("标准输入已结束，模块继续运行")


def run(args, mod):
    failing = False
    while True:
        s = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
        try:
            if args.ip:
                s.bind((args.ip, 0))
            s.connect((args.host, args.port))
        except OSError as e:
            s.close()
            if not failing:
                log(f"连不上 {args.host}:{args.port}（{e}），每秒重试")
                failing = True
            time.sleep(1)
            continue
        failing = False
        log("已连接 %s:%d -> %s:%d" % (s.getsockname() + s.getpeername()))
        buf = bytearray()
        try:
            while data := s.recv(4096):
                buf += data
                if reply := mod.feed(buf):
                    s.sendall(reply)
            log("连接被对方关闭")
        except OSError as e:
            log("连接断开:", e)
        finally:
            s.close()
        time.sleep(1)


def main():
    ap = argparse.ArgumentParser(description="WiFi IO 模块替身")
    ap.add_argument("--ip", default="", help="本模块的源地址，如 127.0.0.11")
    ap.add_argument("--port", type=int, default=8899, help="程序的模块端口")
    ap.add_argument("--host", default="127.0.0.1", help="程序所在地址")
    ap.add_argument("--inputs", type=parse_bits, default="000000",
                    help="六位 0/1，输入 0 在前")
    args = ap.parse_args()
    mod = Module(args.inputs)
    log("模块", args.ip or "(任意源地址)", "输入:", *mod.inputs, "灯:", *mod.lights)
    threading.Thread(target=read_stdin, args=(mod,), daemon=True).start()
    try:
        run(args, mod)
    except KeyboardInterrupt:
        pass


if __name__ == "__main__":
    main()
