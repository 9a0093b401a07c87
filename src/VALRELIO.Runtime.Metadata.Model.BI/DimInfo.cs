/*
 * Describes a BI dimension by its kind, its levels and its hierarchies. MinLevel picks the level
 * that group tables use as their key.
 */
using System.Collections.Generic;
using System.Linq;

namespace VALRELIO.Runtime.Metadata.Model.BI
{
    /// <summary>
    /// 维度类型
    /// </summary>
    public enum DimType
    {
        DateDim,
        EnumDim,
        DataDictDim,
        DataSourceEntityDim,
        DataSourcePaternityDim
    }

    /// <summary>
    /// BI维度
    /// </summary>
    public interface IDimInfo : IMetadataObject
    {
        string Namespace { get; }
        DimType DimType { get; }
        /// <summary>
        /// 级别，加入的级别以本维度为父对象
        /// </summary>
        IList<ILevelInfo> LevelInfos { get; }
        IList<IHieInfo> HieInfos { get; }
        /// <summary>
        /// 最低级别：首个含级别引用的层次中序号最小的级别，无此层次时为首个级别
        /// </summary>
        ILevelInfo MinLevel();
    }

    /// <summary>
    /// BI维度
    /// </summary>
    public class DimInfo : MetadataObject, IDimInfo
    {
        public DimInfo()
        {
            // Levels go into a collection owned by this dimension, while hierarchies stay a plain
            // list.
            LevelInfos = new MetadataCollection<ILevelInfo>(this);
        }

        public string Namespace { get; set; }
        public DimType DimType { get; set; }
        public IList<ILevelInfo> LevelInfos { get; }
        public IList<IHieInfo> HieInfos { get; } = new List<IHieInfo>();

        public ILevelInfo MinLevel()
        {
            // Hierarchies with no level references are skipped, so an empty hierarchy placed first
            // does not hide a later one.
            IHieInfo hieInfo = HieInfos.FirstOrDefault(m => m.LevelRefs.Count > 0);
            if (hieInfo == null)
            {
                return LevelInfos[0];
            }
            // Only Index counts, not the order of the references. Refs added as Index 1 and then
            // Index 0 still yield the Index 0 level.
            return hieInfo.LevelRefs.OrderBy(m => m.Index).First().LevelInfo;
        }
    }
}
