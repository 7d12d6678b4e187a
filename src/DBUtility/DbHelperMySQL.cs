/*
 * Runs MySQL commands, each on its own connection that is opened from ConnectionString and
 * disposed before the call returns. The three Execute methods all build their command through
 * PrepareCommand, which opens the connection and attaches parameters. GetCount builds its SQL text
 * and runs it through ExecuteScalar. ConnectionString must be set before any call.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;

namespace DBUtility
{
    /// <summary>
    /// MySQL数据访问类，每次调用使用新的连接
    /// </summary>
    public class DbHelperMySQL
    {
        /// <summary>
        /// Read by each call as it opens its connection, so a change takes effect on the next
        /// command.
        /// </summary>
        public string ConnectionString { get; set; }

        /// <summary>
        /// 表中符合条件的记录数，条件为空时统计全部
        /// </summary>
        public int GetCount(string table, string where)
        {
            // An empty where counts every row; otherwise both strings are joined into the SQL as
            // given, so table "t" and where "id>5" give "select count(*) from t where id>5".
            string sql = "select count(*) from " + table + (where == "" ? "" : " where " + where);
            // ExecuteScalar maps DBNull to null, and Convert.ToInt32 turns null into 0.
            return Convert.ToInt32(ExecuteScalar(CommandType.Text, sql));
        }

        public DataSet ExecuteQuery(CommandType cmdType, string cmdText, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = PrepareCommand(connection, cmdType, cmdText, cmdParms))
            using (MySqlDataAdapter da = new MySqlDataAdapter(cmd))
            {
                DataSet ds = new DataSet();
                // The result goes into a DataTable named "ds". The connection is already open, so
                // Fill leaves it open and the using block closes it.
                da.Fill(ds, "ds");
                return ds;
            }
        }

        public int ExecuteNonQuery(CommandType cmdType, string cmdText, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = PrepareCommand(connection, cmdType, cmdText, cmdParms))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 查询结果的第一行第一列，无结果时返回null
        /// </summary>
        public object ExecuteScalar(CommandType cmdType, string cmdText, params MySqlParameter[] cmdParms)
        {
            using (MySqlConnection connection = new MySqlConnection(ConnectionString))
            using (MySqlCommand cmd = PrepareCommand(connection, cmdType, cmdText, cmdParms))
            {
                object obj = cmd.ExecuteScalar();
                // A missing row and a SQL NULL both come back as null, so callers need to test
                // only one value.
                return (obj == null || obj == DBNull.Value) ? null : obj;
            }
        }

        private static MySqlCommand PrepareCommand(MySqlConnection connection, CommandType cmdType, string cmdText, MySqlParameter[] cmdParms)
        {
            // Opened here, before the command exists; the caller's using block owns the connection
            // and closes it.
            connection.Open();
            MySqlCommand cmd = new MySqlCommand(cmdText, connection);
            cmd.CommandType = cmdType;
            // An explicit null is skipped; an omitted params list arrives as an empty array.
            if (cmdParms != null)
            {
                cmd.Parameters.AddRange(cmdParms);
            }
            return cmd;
        }
    }
}
