/*
 * Gives metadata objects a Parent link and a collection that sets that link on each item as it
 * goes in.
 */
using System.Collections.ObjectModel;

namespace VALRELIO.Runtime.Metadata
{
    /// <summary>
    /// 元数据对象，记录其父对象
    /// </summary>
    public interface IMetadataObject
    {
        /// <summary>
        /// 父对象
        /// </summary>
        IMetadataObject Parent { get; set; }
    }

    /// <summary>
    /// 元数据对象
    /// </summary>
    public class MetadataObject : IMetadataObject
    {
        public IMetadataObject Parent { get; set; }
    }

    /// <summary>
    /// 子对象集合，加入的对象以集合的所有者为父对象
    /// </summary>
    public class MetadataCollection<T> : Collection<T> where T : IMetadataObject
    {
        private IMetadataObject owner;

        public MetadataCollection(IMetadataObject owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Collection&lt;T&gt;.Add and Insert both call InsertItem, so either one sets Parent,
        /// replacing any earlier parent of the item.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            item.Parent = owner;
            base.InsertItem(index, item);
        }
    }
}
