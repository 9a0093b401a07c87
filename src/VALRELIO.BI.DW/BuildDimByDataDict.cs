/*
 * Builds the table definition for a data-dictionary dimension: one table in the dimension's
 * namespace, named by the first level's DwTable, holding a code key, a parent id, a display column
 * and system columns. The table is registered in the shared container and returned for
 * AbstractBuildDim to create; no indexes are produced.
 */
using VALRELIO.BI.Common;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Runtime.DataService;
using System.Collections.Generic;

namespace VALRELIO.BI.DW
{
    class BuildDimByDataDict : AbstractBuildDim
    {

        public BuildDimByDataDict(string dsName) : base(dsName)
        { 
        }

        public override List<IDataTableInfo> GetDataTable(IDimInfo dim)
        {
            List<IDataTableInfo> dataTables = new List<IDataTableInfo>();
            // Only the first level is read; any further levels add nothing.
            ILevelInfo level = dim.LevelInfos[0];
            IDataTableInfo levelTable = GSqlHelper.CreateTable(dim.Namespace, level.DwTable);
            /// 代码
            GSqlHelper.AddColumn(levelTable, level.DwKey, DbType.String);
            /// 父项PID
            GSqlHelper.AddColumn(levelTable, "P_ID", DbType.String, true);
            GSqlHelper.AddColumn(levelTable, "SYS_DISPLAY", DbType.String);
            ///添加必要字段
            GSqlHelper.AddSystemColumn(levelTable);
            ///添加主外键关系
            GSqlHelper.AddSysKey(levelTable, level.DwKey);
            // Both system keys are derived from the level's DwKey, and the primary key is then set
            // on SYS_KEY rather than on the code column.
            GSqlHelper.AddSysPerentKey(levelTable, level.DwKey);
            GSqlHelper.AddPrimaryKey(levelTable, "SYS_KEY");
            dataTables.Add(levelTable);
            // Registered under FullName in the shared container as well as being returned.
            dwDataTableContainer.AddDataTable(levelTable.FullName, levelTable);
            return dataTables;
        }

        public override List<string> GetIndex(IDimInfo dim)
        {
            List<string> createList = new List<string>();
            return createList;
        }
    }
}
