// 替身：SQL Server 数据库访问的替身，在 SQLite（Mono.Data.Sqlite）上运行。
// SQL 仍按 T-SQL 书写，执行前只改写代码用到的几种写法：dbo. 前缀、TOP n、ISNULL(a, b)、
// UPDATE a SET ... FROM table AS a WHERE ...、OFFSET x ROWS FETCH NEXT y ROWS ONLY，并注册 func_id()。
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Cloud.Public.Entity;
using Mono.Data.Sqlite;

namespace Cloud.Public.Class
{
    /// <summary>
    /// 数据库访问，未提交的事务在 Dispose 时回滚；匿名对象的属性即 @参数
    /// </summary>
    public class DbBase : IDisposable
    {
        private readonly SqliteConnection connection;
        private SqliteTransaction transaction;

        static DbBase()
        {
            SqliteFunction.RegisterFunction(typeof(FuncId));
        }

        public DbBase(String connectionString)
        {
            connection = new SqliteConnection(connectionString);
            connection.Open();
        }

        public DbArray Query(String sql, Object param = null)
        {
            DbArray result = new DbArray();
            using (SqliteCommand command = CreateCommand(sql, param, ""))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    DbObject row = new DbObject();
                    for (Int32 i = 0; i < reader.FieldCount; i++)
                    {
                        row.Set(reader.GetName(i), reader.IsDBNull(i) ? null : reader.GetValue(i));
                    }
                    result.Add(row);
                }
            }
            return result;
        }

        /// <summary>
        /// 第一行，没有数据时为空对象
        /// </summary>
        public DbObject QueryItem(String sql, Object param = null)
        {
            return Query(sql, param).FirstOrDefault() ?? new DbObject();
        }

        public Boolean ExistsSql(String sql, Object param = null)
        {
            return Query(sql, param).Count > 0;
        }

        public Int32 Execute(String sql, Object param = null)
        {
            using (SqliteCommand command = CreateCommand(sql, param, ""))
            {
                return command.ExecuteNonQuery();
            }
        }

        public Int32 Insert(String table, Object data)
        {
            String[] names = data.GetType().GetProperties().Select(p => p.Name).ToArray();
            return Execute(String.Format("INSERT INTO {0} ({1}) VALUES ({2})", table, String.Join(",", names), String.Join(",", names.Select(n => "@" + n))), data);
        }

        public Int32 Update(String table, Object data, Object where)
        {
            String sets = String.Join(",", data.GetType().GetProperties().Select(p => p.Name + " = @" + p.Name));
            using (SqliteCommand command = CreateCommand(String.Format("UPDATE {0} SET {1} WHERE {2}", table, sets, Where(where)), data, ""))
            {
                AddParams(command, where, "w_");
                return command.ExecuteNonQuery();
            }
        }

        public Int32 Delete(String table, Object where)
        {
            using (SqliteCommand command = CreateCommand(String.Format("DELETE FROM {0} WHERE {1}", table, Where(where)), where, "w_"))
            {
                return command.ExecuteNonQuery();
            }
        }

        public void BeginTransaction()
        {
            transaction = connection.BeginTransaction();
        }

        public void Commit()
        {
            transaction.Commit();
            transaction = null;
        }

        public void Dispose()
        {
            if (transaction != null)
            {
                transaction.Rollback();
            }
            connection.Dispose();
        }

        private static String Where(Object where)
        {
            return String.Join(" AND ", where.GetType().GetProperties().Select(p => p.Name + " = @w_" + p.Name));
        }

        private SqliteCommand CreateCommand(String sql, Object param, String prefix)
        {
            SqliteCommand command = new SqliteCommand(ToSqlite(sql), connection, transaction);
            AddParams(command, param, prefix);
            return command;
        }

        private static void AddParams(SqliteCommand command, Object param, String prefix)
        {
            if (param == null)
            {
                return;
            }
            foreach (var item in param.GetType().GetProperties())
            {
                command.Parameters.AddWithValue("@" + prefix + item.Name, item.GetValue(param, null) ?? DBNull.Value);
            }
        }

        /// <summary>
        /// T-SQL 写法改为 SQLite 写法
        /// </summary>
        private static String ToSqlite(String sql)
        {
            RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
            sql = Regex.Replace(sql, @"\bdbo\.", "", options);
            sql = Regex.Replace(sql, @"\bISNULL\s*\(", "IFNULL(", options);
            sql = Regex.Replace(sql, @"\bUPDATE\s+(\w+)\s+SET\s+(.*?)\s+FROM\s+(\w+)\s+AS\s+\1\s+WHERE\b", "UPDATE $3 AS $1 SET $2 WHERE", options);
            sql = Regex.Replace(sql, @"\bOFFSET\s+(\S+)\s+ROWS\s+FETCH\s+NEXT\s+(\S+)\s+ROWS\s+ONLY\b", "LIMIT $2 OFFSET $1", options);

            //TOP n 改为所在查询末尾（括号内或语句末尾）的 LIMIT n
            Match top;
            while ((top = Regex.Match(sql, @"\bSELECT\s+TOP\s+(\d+)\s", options)).Success)
            {
                Int32 end = top.Index + top.Length;
                for (Int32 depth = 0; end < sql.Length && (depth > 0 || sql[end] != ')'); end++)
                {
                    depth += sql[end] == '(' ? 1 : sql[end] == ')' ? -1 : 0;
                }
                sql = sql.Substring(0, top.Index) + "SELECT " + sql.Substring(top.Index + top.Length, end - top.Index - top.Length) + " LIMIT " + top.Groups[1].Value + sql.Substring(end);
            }
            return sql;
        }

        /// <summary>
        /// func_id()：新的64位编号
        /// </summary>
        [SqliteFunction(Name = "func_id", Arguments = 0, FuncType = FunctionType.Scalar)]
        private class FuncId : SqliteFunction
        {
            public override Object Invoke(Object[] args)
            {
                return ApiContext.CreateId();
            }
        }
    }
}
