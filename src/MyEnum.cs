/*
 * Holds one shared DbHelperMySQL; its ConnectionString must be set before use.
 */
using DBUtility;

namespace TorlaTo
{
    public class MyEnum
    {
        /// <summary>
        /// 话路监控数据库
        /// </summary>
        public static DbHelperMySQL DBDB = new DbHelperMySQL();
    }
}
