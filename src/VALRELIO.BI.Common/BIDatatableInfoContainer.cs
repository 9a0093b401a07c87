/*
 * Holds one process-wide map from a table's full name to its built structure, so tables registered
 * once can be found later by any code sharing Instance.
 */
using System.Collections.Concurrent;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.BI.Common
{
    /// <summary>
    /// 进程内已生成的数据仓库表结构，按表全名存取
    /// </summary>
    public class BIDatatableInfoContainer
    {
        public static readonly BIDatatableInfoContainer Instance = new BIDatatableInfoContainer();

        /// <summary>
        /// Concurrent reads and writes need no lock; keys compare ordinally and with case, unlike
        /// column names.
        /// </summary>
        private ConcurrentDictionary<string, IDataTableInfo> dataTables = new ConcurrentDictionary<string, IDataTableInfo>();

        private BIDatatableInfoContainer()
        {
        }

        /// <summary>
        /// 加入或替换表结构
        /// </summary>
        public void AddDataTable(string fullName, IDataTableInfo dataTable)
        {
            // Assignment replaces an earlier entry rather than throwing.
            dataTables[fullName] = dataTable;
        }

        /// <summary>
        /// 取得表结构，不存在时为null
        /// </summary>
        public IDataTableInfo GetDataTable(string fullName)
        {
            dataTables.TryGetValue(fullName, out IDataTableInfo dataTable);
            return dataTable;
        }
    }
}
