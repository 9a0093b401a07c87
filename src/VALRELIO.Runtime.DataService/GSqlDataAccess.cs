/*
 * Runs one SQL statement against a PostgreSQL data source, opening a fresh connection for each
 * call and closing it when done, so calls share no connection or transaction.
 */
using System;
using Npgsql;

namespace VALRELIO.Runtime.DataService
{
    /// <summary>
    /// 数据访问：在名为dsName的数据源（PostgreSQL）上执行SQL，连接串取自环境设置ConnectionStrings__dsName
    /// </summary>
    public static class GSqlDataAccess
    {
        public static int ExecuteNonQuery(string dsName, string sql, params NpgsqlParameter[] parameters)
        {
            // A data source named dw reads the environment variable ConnectionStrings__dw.
            using (NpgsqlConnection connection = new NpgsqlConnection(Environment.GetEnvironmentVariable("ConnectionStrings__" + dsName)))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                if (parameters != null)
                {
                    command.Parameters.AddRange(parameters);
                }
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }
    }
}
