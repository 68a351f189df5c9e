// TouchSocket 替身：调用方只 using 此命名空间，放一个内部类型让它存在（跨程序集也可编译）。
namespace TouchSocket.Http.WebSockets { internal static class Placeholder { } }
