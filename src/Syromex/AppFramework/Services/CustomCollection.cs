using System;
using System.Collections;
using System.Collections.Generic;

namespace Syromex.AppFramework.Services
{
	/// <summary>
	/// 允许实例访问和增减的自定义集合类。
	/// </summary>
    internal class CustomCollection<T, I> : MarshalByRefLifetimeObject, ICollection, IList<I>  where T : I
	{
		/// <summary>
		/// Backing store shared with subclasses; writing to it directly skips the add and remove
		/// hooks.
		/// </summary>
		protected List<I> list;

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="collection">集合内容。</param>
		public CustomCollection(IEnumerable<I> collection)
		{
			list = new List<I>(collection);
		}
		
		/// <summary>
		/// 构造函数。
		/// </summary>
		public CustomCollection()
		{
			list = new List<I>();
		}

		#region 自定义操作
        public int IndexOf(I item)
        {
            return list.IndexOf(item);
        }

        public void Insert(int index, I item)
        {
            list.Insert(index, item);
        }

        /// <summary>
        /// The setter writes straight into the list, so replacing an element raises no hook.
        /// </summary>
        I IList<I>.this[int index]
        {
            get
            {
                return list[index];
            }
            set
            {
                list[index] = value;
            }
        }

        public bool Contains(I item)
        {
            return list.Contains(item);
        }

		/// <summary>
		/// 清除所有元素。
		/// </summary>
		public void Clear()
		{
			// Walks from the end so each RemoveAt leaves the lower indexes valid; with three items
			// it removes index 2, then 1, then 0, calling OnRemoving and OnRemoved for each one.
			for (int i = list.Count - 1; i >= 0; i--)
			{
				RemoveAt(i);
			}
		}
		#endregion

		#region 内置操作

        public void Sort(IComparer<I> comparer)
        {
            list.Sort(comparer);
        }

        public void Sort(Comparison<I> comparison)
        {
            list.Sort(comparison);
        }

		/// <summary>
		/// 添加一项。
		/// </summary>
		/// <param name="item">要添加的项。</param>
        public void Add(T item)
		{
			OnAdding(item);
			list.Add(item);
			OnAdded(item);
		}
        public void Add(I item)
        {
            Add((T)item);
        }

		/// <summary>
		/// 移去一项。
		/// </summary>
		/// <param name="item">要移除的项。如果项不存在，则不操作。</param>
        public bool Remove(T item)
		{
			// Both hooks run even when the item is absent and list.Remove returns false.
			OnRemoving(item);
			bool result = list.Remove(item);
			OnRemoved(item);
			return result;
		}
        public bool Remove(I item)
        {
            return Remove((T)item);
        }

		/// <summary>
		/// 移除指定位置的项。
		/// </summary>
		/// <param name="index">要移除的项的位置。</param>
		public void RemoveAt(int index)
		{
            // Reads and casts the element before removing it so the hooks receive it; an
            // out-of-range index throws here, before OnRemoving.
            T item = (T)list[index];
			OnRemoving(item);
			list.RemoveAt(index);
			OnRemoved(item);
		}
		#endregion

		#region override
		/// <summary>
		/// 增加项之前调用。
		/// </summary>
		/// <param name="item">要增加的项。</param>
        public virtual void OnAdding(T item)
        {
        }

		/// <summary>
		/// 移除项之前调用。
		/// </summary>
		/// <param name="item">要移除的项。</param>
        public virtual void OnRemoving(T item)
        {
        }

		/// <summary>
		/// 增加项之后调用。
		/// </summary>
		/// <param name="item">已增加的项。</param>
        public virtual void OnAdded(T item)
        {
        }

		/// <summary>
		/// 移除项之后调用。
		/// </summary>
		/// <param name="item">已移除的项。</param>
        public virtual void OnRemoved(T item)
        {
        }
		#endregion

        public void CopyTo(Array array, int index)
		{
			((ICollection) list).CopyTo(array, index);
		}

        public void CopyTo(I[] array, int index)
        {
            list.CopyTo(array, index);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsSynchronized
        {
            get { return ((ICollection)list).IsSynchronized; }
        }

        /// <summary>
        /// List&lt;T&gt; reports false through IList, so this collection reports itself as
        /// writable.
        /// </summary>
        public bool IsReadOnly
        {
            get { return ((IList) list).IsReadOnly; }
        }

        public object SyncRoot
        {
            get { return ((ICollection) list).SyncRoot; }
        }

        /// <summary>
        /// Yields each stored item cast to T; callers that enumerate as IEnumerable&lt;I&gt; or
        /// non-generically get the list's own enumerator, with no cast.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
		{
            foreach (I item in list)
                yield return (T)item;
		}
        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable)list).GetEnumerator();
        }
        IEnumerator<I> IEnumerable<I>.GetEnumerator()
        {
            return ((IEnumerable<I>)list).GetEnumerator();
        }
    }
}
