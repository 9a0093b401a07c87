/*
 * Builds the single self-referencing table for a parent-child dimension from its first level,
 * which is read as an entity level. The key and parent-key columns take the source key's type and
 * the value column takes the source value's type. System columns, SYS_KEY, a system parent key and
 * a SYS_KEY primary key follow, then the table is registered in the shared dwDataTableContainer.
 * No indexes are produced.
 */
using System.Collections.Generic;
using VALRELIO.Runtime.Metadata;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Runtime.Metadata.Model.BI;
using VALRELIO.BI.Common;

namespace VALRELIO.BI.DW
{
    /// <summary>
    /// 父子表创建类
    /// </summary>
    public class BuildDimByPaternity : AbstractBuildDim
    {
        public BuildDimByPaternity(string dsName)
            : base(dsName)
        {

        }

        public override List<IDataTableInfo> GetDataTable(IDimInfo dim)
        {
            List<IDataTableInfo> dataTables = new List<IDataTableInfo>();

            IEntityLevelInfo paternityLevel = dim.LevelInfos[0] as IEntityLevelInfo;

            IDataTableInfo dataTable = dim.Namespace.CreateTable(paternityLevel.DwTable);
            DbType dbType = GetSourceDbType(dim.DimType, paternityLevel, paternityLevel.SourceKey);

            dataTable.AddColumn(paternityLevel.DwKey, dbType);
            // The parent key reuses the key column's type so that it can hold any key value from
            // the same table.
            dataTable.AddColumn(paternityLevel.DwParentKey, dbType);
            dbType = GetSourceDbType(dim.DimType, paternityLevel, paternityLevel.SourceValue);
            dataTable.AddColumn(paternityLevel.DwValue, dbType);

            dataTable.AddSystemColumn();
            dataTable.AddSysKey(paternityLevel.DwKey);
            dataTable.AddSysPerentKey(paternityLevel.DwKey);
            //主键为SYS_KEY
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
