namespace VALRELIO.Runtime.Metadata.Model.BI
{
    /// <summary>
    /// 维度级别
    /// </summary>
    public interface ILevelInfo : IMetadataObject
    {
        /// <summary>
        /// 数据仓库表名
        /// </summary>
        string DwTable { get; }
        string DwKey { get; }
        string DwValue { get; }
    }

    /// <summary>
    /// 维度级别
    /// </summary>
    public class LevelInfo : MetadataObject, ILevelInfo
    {
        public string DwTable { get; set; }
        public string DwKey { get; set; }
        public string DwValue { get; set; }
    }

    /// <summary>
    /// 实体（父子）维度级别
    /// </summary>
    public interface IEntityLevelInfo : ILevelInfo
    {
        /// <summary>
        /// 数据源中的键字段
        /// </summary>
        string SourceKey { get; }
        /// <summary>
        /// 数据源中的值字段
        /// </summary>
        string SourceValue { get; }
        string DwParentKey { get; }
    }

    /// <summary>
    /// 实体（父子）维度级别
    /// </summary>
    public class EntityLevelInfo : LevelInfo, IEntityLevelInfo
    {
        public string SourceKey { get; set; }
        public string SourceValue { get; set; }
        public string DwParentKey { get; set; }
    }

    /// <summary>
    /// 日期维度级别
    /// </summary>
    public interface IDateLevelInfo : ILevelInfo
    {
    }

    /// <summary>
    /// 日期维度级别
    /// </summary>
    public class DateLevelInfo : LevelInfo, IDateLevelInfo
    {
    }
}
