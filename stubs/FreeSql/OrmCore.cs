// 替身：SqlSugar 与 FreeSql 两个替身共用的内部助手（建参数、读行），按本程序的调用方写成，非真库代码
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace FreeSql.Internal
{
    internal static class OrmCore
    {
        // 实体的列：可读写的公共实例属性
        internal static PropertyInfo[] Props(Type t) =>
            t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
             .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0).ToArray();

        internal static KeyValuePair<string, object> Par(string name, object value) =>
            new KeyValuePair<string, object>(name, value);

        // [c]=@c 列表
        internal static string Eq(IEnumerable<string> cols, string sep) => string.Join(sep, cols.Select(c => $"[{c}]=@{c}"));

        // 建命令：null 写成 DBNull，其余按值本身的类型（同 AddWithValue）
        internal static SqlCommand Cmd(SqlConnection cn, SqlTransaction tr, string sql, IEnumerable<KeyValuePair<string, object>> ps)
        {
            var cmd = new SqlCommand(sql, cn, tr);
            foreach (var p in ps) cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            return cmd;
        }

        // 读当前行到实体：列名（不分大小写）对属性
        internal static T Read<T>(IDataRecord r, Func<PropertyInfo, string> column) where T : new()
        {
            var map = Props(typeof(T)).ToDictionary(column, StringComparer.OrdinalIgnoreCase);
            var e = new T();
            for (int i = 0; i < r.FieldCount; i++)
                if (map.TryGetValue(r.GetName(i), out var p)) p.SetValue(e, To(r.GetValue(i), p.PropertyType));
            return e;
        }

        // 库里的值转成属性类型
        static object To(object v, Type t)
        {
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null || v is DBNull) return u == t && t.IsValueType ? Activator.CreateInstance(t) : null;
            if (u.IsInstanceOfType(v)) return v;
            return Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }
    }
}
