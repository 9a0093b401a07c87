/*
 * Builds the single warehouse table for an enumeration dimension from its first level. The table
 * gets string key, value and SYS_DISPLAY columns, the system columns, a SYS_KEY built from the
 * level key and a SYS_KEY primary key, and is then registered in the shared dwDataTableContainer.
 * No indexes are produced for this kind of dimension.
 */
using System;
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.BI.Common;

namespace VALRELIO.BI.DW
{
    /// <summary>
    /// 枚举创建类
    /// </summary>
    public class BuildDimByEnum : AbstractBuildDim
    {
        public BuildDimByEnum(string dsName)
            : base(dsName)
        {

        }

        public override List<IDataTableInfo> GetDataTable(IDimInfo dim)
        {
            List<IDataTableInfo> dataTables = new List<IDataTableInfo>();
            // The dimension must have at least one level, and any further levels are not read.
            ILevelInfo levelInfo = dim.LevelInfos[0];
            IDataTableInfo dataTable = dim.Namespace.CreateTable(levelInfo.DwTable);
            dataTable.AddColumn(levelInfo.DwKey, DbType.String);
            dataTable.AddColumn(levelInfo.DwValue, DbType.String);
            dataTable.AddColumn("SYS_DISPLAY", DbType.String);
            dataTable.AddSystemColumn();
            dataTable.AddSysKey(levelInfo.DwKey);
            dataTable.AddPrimaryKey("SYS_KEY");
            dataTables.Add(dataTable);

            dwDataTableContainer.AddDataTable(dataTable.FullName, dataTable);
            return dataTables;
        }

        public override List<string> GetIndex(IDimInfo dim)
        {
            List<string> indexs = new List<string>();
            return indexs;
        }
    }
}
