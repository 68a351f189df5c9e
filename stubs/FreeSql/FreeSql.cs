// 替身：FreeSql 的极小子集，只写本程序调用方（FreeDB、PelvoTo、Model/dt_stationinfo）用到的成员
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using FreeSql;
using FreeSql.DataAnnotations;
using FreeSql.Internal;

public interface IFreeSql : IDisposable
{
    IInsert<T1> Insert<T1>(T1 source) where T1 : class;
    IInsert<T1> Insert<T1>(List<T1> source) where T1 : class;
    IDelete<T1> Delete<T1>() where T1 : class;
    ISelect<T1> Select<T1>() where T1 : class;
    IUpdate<T1> Update<T1>() where T1 : class;
}

namespace FreeSql.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute { public string Name { get; set; } }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute { public string Name { get; set; } }
}

namespace FreeSql
{
    public enum DataType { SqlServer }

    public class FreeSqlBuilder
    {
        string conn;
        /// <summary>
        /// dataType is ignored here and SqlClient is always used, whereas FreeSql picks its
        /// database provider from it.
        /// </summary>
        public FreeSqlBuilder UseConnectionString(DataType dataType, string connectionString) { conn = connectionString; return this; }
        public IFreeSql Build() => new FreeSqlClient(conn);
    }

    public interface ISelect<T1> where T1 : class { }
    public interface IInsert<T1> where T1 : class { int ExecuteAffrows(); }
    public interface IDelete<T1> where T1 : class { IDelete<T1> Where(T1 item); int ExecuteAffrows(); }
    public interface IUpdate<T1> where T1 : class { IUpdate<T1> SetSource(T1 source); int ExecuteAffrows(); }

    // 每次执行各开一个连接（连接池由 SqlClient 管）
    internal class FreeSqlClient : IFreeSql
    {
        readonly string conn;
        internal FreeSqlClient(string conn) { this.conn = conn; }
        public IInsert<T1> Insert<T1>(T1 source) where T1 : class => new Curd<T1>(conn, 'I', new[] { source });
        public IInsert<T1> Insert<T1>(List<T1> source) where T1 : class => new Curd<T1>(conn, 'I', source);
        public IDelete<T1> Delete<T1>() where T1 : class => new Curd<T1>(conn, 'D');
        public ISelect<T1> Select<T1>() where T1 : class => new Curd<T1>(conn, 'S');
        public IUpdate<T1> Update<T1>() where T1 : class => new Curd<T1>(conn, 'U');
        /// <summary>
        /// Dispose does nothing here because each statement opens its own SqlConnection, whereas
        /// disposing a real FreeSql instance releases its connection pool.
        /// </summary>
        public void Dispose() { }
    }

    // 表名取 [Table(Name)]，列名取 [Column(Name)] 否则属性名，主键为 [Key] 属性；每个实体一条语句
    internal class Curd<T1> : ISelect<T1>, IInsert<T1>, IDelete<T1>, IUpdate<T1> where T1 : class
    {
        readonly string conn; readonly char kind; readonly List<T1> items = new List<T1>();
        internal Curd(string conn, char kind, IEnumerable<T1> items = null) { this.conn = conn; this.kind = kind; if (items != null) this.items.AddRange(items); }
        public IDelete<T1> Where(T1 item) { items.Add(item); return this; }
        public IUpdate<T1> SetSource(T1 source) { items.Add(source); return this; }

        public int ExecuteAffrows()
        {
            var t = typeof(T1);
            var table = t.GetCustomAttribute<TableAttribute>()?.Name ?? t.Name;
            var cols = OrmCore.Props(t).Select(p => new { p, c = p.GetCustomAttribute<ColumnAttribute>()?.Name ?? p.Name, key = p.IsDefined(typeof(KeyAttribute)) }).ToList();
            var keys = cols.Where(x => x.key).ToList();
            if (kind != 'I' && keys.Count == 0) throw new InvalidOperationException($"{table}: 没有 [Key] 列");
            var where = OrmCore.Eq(keys.Select(x => x.c), " AND ");
            var used = kind == 'D' ? keys : cols;
            var sql = kind == 'I' ? $"INSERT INTO [{table}] ({string.Join(",", cols.Select(x => $"[{x.c}]"))}) VALUES ({string.Join(",", cols.Select(x => "@" + x.c))})"
                : kind == 'D' ? $"DELETE FROM [{table}] WHERE {where}"
                : $"UPDATE [{table}] SET {OrmCore.Eq(cols.Where(x => !x.key).Select(x => x.c), ",")} WHERE {where}";
            int n = 0;
            using (var cn = new SqlConnection(conn))
            {
                cn.Open();
                // 多行放进一个事务
                var tr = items.Count > 1 ? cn.BeginTransaction() : null;
                foreach (var item in items)
                    using (var cmd = OrmCore.Cmd(cn, tr, sql, used.Select(x => OrmCore.Par("@" + x.c, x.p.GetValue(item)))))
                        n += cmd.ExecuteNonQuery();
                tr?.Commit();
            }
            return n;
        }
    }
}
