/*
 * Describes a BI subject area: a namespace holding groups, each a fact table with the dimensions
 * it references and the measures it stores. Collections are created with their owners and have no
 * setters, so callers fill them in place and never meet null lists.
 */
using System.Collections.Generic;

namespace VALRELIO.Runtime.Metadata.Model.BI
{
    /// <summary>
    /// BI主题域
    /// </summary>
    public interface IThemeInfo
    {
        string Namespace { get; }
        IList<IGroupInfo> Groups { get; }
    }

    /// <summary>
    /// BI主题域
    /// </summary>
    public class ThemeInfo : IThemeInfo
    {
        public string Namespace { get; set; }
        public IList<IGroupInfo> Groups { get; } = new List<IGroupInfo>();
    }

    /// <summary>
    /// 分组（事实表）
    /// </summary>
    public interface IGroupInfo
    {
        string DwTable { get; }
        /// <summary>
        /// Each entry only wraps an IDimInfo, so one dimension can be referenced by several groups.
        /// </summary>
        IList<IDimRefInfo> Dims { get; }
        IList<IMeasureInfo> Measures { get; }
    }

    /// <summary>
    /// 分组（事实表）
    /// </summary>
    public class GroupInfo : IGroupInfo
    {
        public string DwTable { get; set; }
        public IList<IDimRefInfo> Dims { get; } = new List<IDimRefInfo>();
        public IList<IMeasureInfo> Measures { get; } = new List<IMeasureInfo>();
    }

    /// <summary>
    /// 分组引用的维度
    /// </summary>
    public interface IDimRefInfo
    {
        IDimInfo DimInfo { get; }
    }

    /// <summary>
    /// 分组引用的维度
    /// </summary>
    public class DimRefInfo : IDimRefInfo
    {
        public IDimInfo DimInfo { get; set; }
    }

    /// <summary>
    /// 指标
    /// </summary>
    public interface IMeasureInfo
    {
        string DwField { get; }
        /// <summary>
        /// 显示格式，小数位数决定字段精度，如"#,##0.00"
        /// </summary>
        string Format { get; }
        DataPropertyInfo Property { get; }
    }

    /// <summary>
    /// 指标
    /// </summary>
    public class MeasureInfo : IMeasureInfo
    {
        public string DwField { get; set; }
        public string Format { get; set; }
        /// <summary>
        /// Starts with an empty DataPropertyInfo, whose basic type defaults to String, the first
        /// BasicDataType member, until set.
        /// </summary>
        public DataPropertyInfo Property { get; set; } = new DataPropertyInfo();
    }
}
