/*
 * Describes a dimension hierarchy as a list of level references, each giving a level's rank and
 * the key column linking it to the level above.
 */
using System.Collections.Generic;

namespace VALRELIO.Runtime.Metadata.Model.BI
{
    /// <summary>
    /// 维度层次
    /// </summary>
    public interface IHieInfo
    {
        /// <summary>
        /// List order is not tied to Index, so code walking levels from lowest to highest must sort
        /// by Index.
        /// </summary>
        IList<ILevelRefInfo> LevelRefs { get; }
    }

    /// <summary>
    /// 维度层次
    /// </summary>
    public class HieInfo : IHieInfo
    {
        public IList<ILevelRefInfo> LevelRefs { get; } = new List<ILevelRefInfo>();
    }

    /// <summary>
    /// 层次中的级别引用
    /// </summary>
    public interface ILevelRefInfo
    {
        /// <summary>
        /// 序号，最小者为最低级别
        /// </summary>
        int Index { get; }
        /// <summary>
        /// 指向上一级别的外键字段，最高级别为空
        /// </summary>
        string ForeignKey { get; }
        ILevelInfo LevelInfo { get; }
    }

    /// <summary>
    /// 层次中的级别引用
    /// </summary>
    public class LevelRefInfo : ILevelRefInfo
    {
        public int Index { get; set; }
        public string ForeignKey { get; set; }
        public ILevelInfo LevelInfo { get; set; }
    }
}
