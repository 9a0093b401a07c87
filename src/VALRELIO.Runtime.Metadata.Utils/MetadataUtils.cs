/*
 * Gives metadata objects an ancestor lookup and a reflection-based deep copy. The copy walks
 * instance fields, including private fields of base classes, and keeps a map of originals to
 * copies so shared and cyclic references, such as a child's Parent, point into the copy.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace VALRELIO.Runtime.Metadata.Utils
{
    /// <summary>
    /// 元数据工具
    /// </summary>
    public static class MetadataUtils
    {
        /// <summary>
        /// MemberwiseClone is protected on object, so it is fetched once and invoked by reflection
        /// to make a shallow copy of any type.
        /// </summary>
        private static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// 沿父对象向上查找第一个T类型的对象
        /// </summary>
        public static T GetParent<T>(this IMetadataObject obj)
        {
            // Starts at obj.Parent, so obj itself never matches; returns null for reference types
            // when no ancestor matches.
            for (IMetadataObject parent = obj.Parent; parent != null; parent = parent.Parent)
            {
                if (parent is T result)
                {
                    return result;
                }
            }
            return default(T);
        }

        /// <summary>
        /// 深拷贝，对象之间的引用（含父对象）指向拷贝后的对象
        /// </summary>
        public static T DeepClone<T>(this object obj)
        {
            // Reference equality keeps objects with an overridden Equals from sharing one copy.
            return (T)Clone(obj, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static object Clone(object obj, Dictionary<object, object> clones)
        {
            if (obj == null || obj is string || obj.GetType().IsPrimitive || obj.GetType().IsEnum)
            {
                return obj;
            }
            if (clones.TryGetValue(obj, out object clone))
            {
                return clone;
            }
            if (obj is Array array)
            {
                Array arrayClone = (Array)array.Clone();
                clones[obj] = arrayClone;
                for (int i = 0; i < array.Length; i++)
                {
                    arrayClone.SetValue(Clone(array.GetValue(i), clones), i);
                }
                return arrayClone;
            }
            clone = memberwiseClone.Invoke(obj, null);
            // Registering the copy before its fields are cloned is what ends cycles, because a
            // child whose Parent is this object finds the copy in the map.
            clones[obj] = clone;
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(clone, Clone(field.GetValue(obj), clones));
                }
            }
            return clone;
        }
    }
}
