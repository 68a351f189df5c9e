// 替身：SqlSugar 的极小子集，只写本程序调用方（SugarClient、TryCachHelper、PelvoTo、Model）用到的成员
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using FreeSql.Internal;

namespace SqlSugar
{
    public enum DbType { SqlServer }

    /// <summary>
    /// DbType is never read in this stub and every query goes through SqlConnection, whereas
    /// SqlSugar chooses its provider from it.
    /// </summary>
    public class ConnectionConfig { public string ConnectionString { get; set; } public DbType DbType { get; set; } public bool IsAutoCloseConnection { get; set; } }

    public class SugarParameter
    {
        public SugarParameter(string name, object value) { ParameterName = name; Value = value; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumnAttribute : Attribute { public bool IsIdentity { get; set; } public bool IsPrimaryKey { get; set; } }

    // 每条语句执行前回调（SQL, 参数）
    public class AopProvider { public Action<string, SugarParameter[]> OnLogExecuting { get; set; } }

    public class AdoProvider
    {
        readonly SqlSugarClient db; SqlConnection Conn; SqlTransaction Tran;
        internal AdoProvider(SqlSugarClient db) { this.db = db; }

        SqlConnection Open()
        {
            Conn = Conn ?? new SqlConnection(db.CurrentConnectionConfig.ConnectionString);
            if (Conn.State != ConnectionState.Open) Conn.Open();
            return Conn;
        }

        // 无事务且自动关闭时，用完即关
        void AutoClose() { if (Tran == null && db.CurrentConnectionConfig.IsAutoCloseConnection) Conn?.Close(); }

        public void BeginTran() { Tran = Open().BeginTransaction(); }
        public void CommitTran() { if (Tran != null) try { Tran.Commit(); } finally { EndTran(); } }
        // 连接已断时事务已失效（Connection 为 null），只清理
        public void RollbackTran() { if (Tran != null) try { if (Tran.Connection != null) Tran.Rollback(); } finally { EndTran(); } }
        void EndTran() { Tran.Dispose(); Tran = null; AutoClose(); }

        internal T Run<T>(string sql, List<KeyValuePair<string, object>> ps, Func<SqlCommand, T> run)
        {
            db.Aop.OnLogExecuting?.Invoke(sql, ps.Select(p => new SugarParameter(p.Key, p.Value)).ToArray());
            try { using (var cmd = OrmCore.Cmd(Open(), Tran, sql, ps)) return run(cmd); }
            finally { AutoClose(); }
        }

        internal void Close() { Tran?.Dispose(); Tran = null; Conn?.Dispose(); Conn = null; }
    }

    public class SqlSugarClient : IDisposable
    {
        public SqlSugarClient(ConnectionConfig config) { CurrentConnectionConfig = config; Ado = new AdoProvider(this); }
        public ConnectionConfig CurrentConnectionConfig { get; }
        public AopProvider Aop { get; } = new AopProvider();
        public AdoProvider Ado { get; }
        public QueryableProvider<T> Queryable<T>() where T : class, new() => new QueryableProvider<T>(this);
        public UpdateableProvider<T> Updateable<T>(T entity) where T : class, new() => new UpdateableProvider<T>(this, entity);
        public void Dispose() => Ado.Close();
    }

    public class QueryableProvider<T> where T : class, new()
    {
        readonly SqlSugarClient db;
        internal QueryableProvider(SqlSugarClient db) { this.db = db; }

        // SELECT TOP 1 * FROM [T] WHERE ...，无行返回 null
        public T First(Expression<Func<T, bool>> where)
        {
            var ps = new List<KeyValuePair<string, object>>();
            var sql = $"SELECT TOP 1 * FROM [{typeof(T).Name}] WHERE {SugarExpr.Where(where.Body, where.Parameters[0], ps)}";
            return db.Ado.Run(sql, ps, cmd => { using (var r = cmd.ExecuteReader()) return r.Read() ? OrmCore.Read<T>(r, p => p.Name) : null; });
        }
    }

    public class UpdateableProvider<T> where T : class, new()
    {
        readonly SqlSugarClient db; readonly T entity; string[] where, set;
        internal UpdateableProvider(SqlSugarClient db, T entity) { this.db = db; this.entity = entity; }
        public UpdateableProvider<T> WhereColumns(Expression<Func<T, object>> columns) { where = SugarExpr.Names(columns); return this; }
        public UpdateableProvider<T> UpdateColumns(Expression<Func<T, object>> columns) { set = SugarExpr.Names(columns); return this; }

        // UPDATE [T] SET [c]=@c,... WHERE [k]=@k，值取自实体
        public int ExecuteCommand()
        {
            // Both UpdateColumns and WhereColumns must have been called first, or the null arrays
            // throw here. SqlSugar itself updates all columns and matches on the primary key when
            // they are left out.
            var ps = set.Union(where).Select(c => OrmCore.Par("@" + c, typeof(T).GetProperty(c).GetValue(entity))).ToList();
            var sql = $"UPDATE [{typeof(T).Name}] SET {OrmCore.Eq(set, ",")} WHERE {OrmCore.Eq(where, " AND ")}";
            return db.Ado.Run(sql, ps, cmd => cmd.ExecuteNonQuery());
        }
    }

    // Lambda -> T-SQL：参数的成员即列；==、&&；其余（闭包、常量、方法调用）求值成参数
    internal static class SugarExpr
    {
        /// <summary>
        /// Only == and &amp;&amp; become SQL here, and any other node is evaluated into a parameter
        /// value. SqlSugar translates many more operators and methods into SQL.
        /// </summary>
        static readonly Dictionary<ExpressionType, string> Ops = new Dictionary<ExpressionType, string> {
            [ExpressionType.Equal] = "=", [ExpressionType.AndAlso] = "AND" };

        static Expression Strip(Expression e) => e.NodeType == ExpressionType.Convert ? Strip(((UnaryExpression)e).Operand) : e;

        static string Col(Expression e, ParameterExpression p) =>
            Strip(e) is MemberExpression m && m.Expression == p ? m.Member.Name : null;

        // it => new { id = it.id, ... } 或 it => it.id 取列名
        internal static string[] Names(LambdaExpression e) =>
            (Strip(e.Body) is NewExpression n ? n.Arguments : (IEnumerable<Expression>)new[] { e.Body })
            .Select(x => Col(x, e.Parameters[0]) ?? throw new NotSupportedException(x.ToString())).ToArray();

        internal static string Where(Expression e, ParameterExpression p, List<KeyValuePair<string, object>> ps)
        {
            var col = Col(e, p);
            if (col != null) return $"[{col}]";
            if (e is BinaryExpression b && Ops.TryGetValue(e.NodeType, out var op))
            {
                string l = Where(b.Left, p, ps), r = Where(b.Right, p, ps);
                return $"({l} {op} {r})";
            }
            var name = "@p" + ps.Count;
            ps.Add(OrmCore.Par(name, Eval(e)));
            return name;
        }

        static object Eval(Expression e)
        {
            if (e is ConstantExpression k) return k.Value;
            if (e is MemberExpression m && (m.Expression == null || m.Expression is ConstantExpression || m.Expression is MemberExpression))
            {
                var obj = m.Expression == null ? null : Eval(m.Expression);
                return m.Member is FieldInfo f ? f.GetValue(obj) : ((PropertyInfo)m.Member).GetValue(obj);
            }
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }
    }
}
