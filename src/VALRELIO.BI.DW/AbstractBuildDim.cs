/*
 * Shared base for dimension builders: it turns a dimension definition into table definitions
 * through the subclass's GetDataTable, then runs the generated DDL against the connection named at
 * construction. Create executes CREATE TABLE statements, then foreign keys, then whatever the
 * subclass's GetIndex returns; Delete drops foreign keys before tables. Subclasses use
 * GetSourceDbType to type their columns and register the tables they build in the shared
 * container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALRELIO.BI.Common;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Runtime.DataService;
using VALRELIO.Runtime.Metadata.Model;

namespace VALRELIO.BI.DW
{
    public abstract class AbstractBuildDim : IBuildDim
    {
        /// <summary>
        /// 数据库连接名称
        /// </summary>
        private string dsName;
        /// <summary>
        /// Single shared container instance; subclasses register each built table under its
        /// FullName, so every builder writes to the same registry.
        /// </summary>
        protected BIDatatableInfoContainer dwDataTableContainer = BIDatatableInfoContainer.Instance;

        /// <summary>
        /// Hidden parameterless constructor, so each subclass must pass a connection name through
        /// base(dsName).
        /// </summary>
        private AbstractBuildDim()
        {
        }
        public AbstractBuildDim(string dsName)
        {
            this.dsName = dsName;
        }
        public bool Create(IDimInfo dim)
        {


            List<IDataTableInfo> tableList = GetDataTable(dim);
            List<string> createList = GSqlHelper.GetCreateTable(tableList);

            foreach (string sql in createList)
            {
                GSqlDataAccess.ExecuteNonQuery(dsName, sql);
            }
            // Foreign keys are created only after every table in tableList exists, so a key can
            // refer to any table of the dimension regardless of list order.
            createList = GSqlHelper.GetCreateFK(tableList);
            foreach (string sql in createList)
            {
                GSqlDataAccess.ExecuteNonQuery(dsName, sql);
            }
            // Indexes come last; the statements are whatever GetIndex returns, possibly none.
            createList = GetIndex(dim);
            foreach (string sql in createList)
            {
                GSqlDataAccess.ExecuteNonQuery(dsName, sql);
            }
            // Returns true once every statement has been sent; nothing returned by ExecuteNonQuery
            // is read.
            return true;
        }
        public bool Update(IDimInfo dim)
        {
            return true;
        }
        public bool Delete(IDimInfo dim)
        {
            List<IDataTableInfo> tableList = GetDataTable(dim);
            // Foreign-key drops are placed first in the list so that no table is dropped while
            // another still references it.
            List<string> dropSqls = GSqlHelper.GetDropFK(tableList);
            dropSqls.AddRange(GSqlHelper.GetDropTable(tableList));
            foreach (string sql in dropSqls)
            {
                GSqlDataAccess.ExecuteNonQuery(dsName, sql);
            }
            return true;
        }
        public abstract List<IDataTableInfo> GetDataTable(IDimInfo dim);

        /// <summary>
        /// Format template: {0} index name suffix, {1} table, {2} column list; e.g. ("Dept",
        /// "D_Dept", "Dept_Id") gives CREATE INDEX Idx_Dept ON D_Dept (Dept_Id).
        /// </summary>
        protected string IdxStr = "CREATE INDEX Idx_{0} ON {1} ({2})";
        public abstract List<string> GetIndex(IDimInfo dim);

        /// <summary>
        /// 获得数据类型
        /// </summary>
        /// <param name="dimType"></param>
        /// <param name="level"></param>
        /// <param name="attribName"></param>
        /// <returns></returns>
        protected DbType GetSourceDbType(DimType dimType, ILevelInfo level, string attribName)
        {
            // Date dimensions: only the level's DwKey is Int32 and every other attribute is
            // String. Other dimensions: a name whose upper-case form contains "ID" is Int32, so
            // "Dept_Id" gives Int32 and "Dept_Name" gives String.
            if (dimType == DimType.DateDim)
            {
                if (level.DwKey == attribName)
                {
                    return DbType.Int32;
                }
            }
            else
            {
                if (attribName.ToUpper().Contains("ID"))
                {
                    return DbType.Int32;
                }
                return DbType.String;
            }
            return DbType.String;
        }
    }
}
