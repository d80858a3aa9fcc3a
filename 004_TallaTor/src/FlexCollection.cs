/*
 * Wraps a List<T> and raises CollectionChanged after changes made through Clear, Add, AddRange,
 * Insert, InsertRange, Remove, RemoveAll, RemoveAt, RemoveRange and Reverse. Every other member
 * forwards straight to the inner list or to LINQ over it. Sort and the indexer setter reorder or
 * replace items without any notification. Events are raised synchronously on the calling thread,
 * only when a handler is attached and only after the list has changed, so handlers already see the
 * new contents. Derived classes can reach m_List directly, and changes made there raise nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace TallaTor
{
    /// <summary>
    /// Implements only IEnumerable&lt;T&gt;; the event is declared without the
    /// INotifyCollectionChanged interface. Calls such as Where or First on this type bind to these
    /// instance methods before Enumerable extensions.
    /// </summary>
    public class FlexCollection<T> : IEnumerable<T>
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        protected List<T> m_List = null;

        public FlexCollection()
        {
            m_List = new List<T>();
        }
        public FlexCollection(int capacity)
        {
            m_List = new List<T>(capacity);
        }
        /// <summary>
        /// Copies the items without raising CollectionChanged, since no handler can be attached
        /// yet. A null collection throws ArgumentNullException from List&lt;T&gt;.AddRange.
        /// </summary>
        public FlexCollection(IEnumerable<T> collection)
        {
            m_List = new List<T>();
            m_List.AddRange(collection);
        }

        public bool Any()
        {
            return m_List.Any();
        }
        public bool Any(Func<T, bool> predicate)
        {
            return m_List.Any(predicate);
        }
        public ReadOnlyCollection<T> AsReadOnly()
        {
            return m_List.AsReadOnly();
        }
        public bool Contains(T item)
        {
            return m_List.Contains(item);
        }
        public bool Contains(T value, IEqualityComparer<T> comparer)
        {
            return m_List.Contains(value, comparer);
        }
        /// <summary>
        /// The index is meaningful only if the list is sorted by the same ordering. A miss returns
        /// the bitwise complement of the insertion point, so searching 4 in [1,3,5] gives ~2, which
        /// is -3.
        /// </summary>
        public int BinarySearch(T item)
        {
            return m_List.BinarySearch(item);
        }
        public int BinarySearch(T item, IComparer<T> comparer)
        {
            return m_List.BinarySearch(item, comparer);
        }
        public int BinarySearch(int index, int count, T item, IComparer<T> comparer)
        {
            return m_List.BinarySearch(index, count, item, comparer);
        }
        // Capacity 은 자료의 메모리 공간이 아니라, 자료저장공간을 가리킴.
        public int Capacity
        {
            get
            {
                return m_List.Capacity;
            }
            set
            {
                m_List.Capacity = value;
            }
        }
        /// <summary>
        /// Raises Reset with no item list, so listeners must re-read the whole collection. The
        /// event is raised even when the list was already empty.
        /// </summary>
        public void Clear()
        {
            m_List.Clear();

            if (CollectionChanged != null)
            {
                // 추가됨
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                // 그래서 이벤트출력
                CollectionChanged(this, args);
            }

        }
        public void Add(T item)
        {
            m_List.Add(item);
            if (CollectionChanged != null)
            {
                // 추가됨
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item);
                // 그래서 이벤트출력
                CollectionChanged(this, args);
            }
        }
        /// <summary>
        /// A null collection is ignored with no exception. When a handler exists, the source is
        /// enumerated a second time into tList, so the event carries all added items as one Add
        /// change with no starting index.
        /// </summary>
        public void AddRange(IEnumerable<T> collection)
        {
            if (collection== null) return;
            m_List.AddRange(collection);

            if (CollectionChanged != null)
            {
                List<T> tList = collection.ToList<T>();
                // 추가됨
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                    tList);
                // 그래서 이벤트출력
                CollectionChanged(this, args);
            }
        }
        /// <summary>
        /// Hands out List&lt;T&gt; enumerators, so a foreach over this collection throws
        /// InvalidOperationException if the list is changed during the loop.
        /// </summary>
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return m_List.GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_List.GetEnumerator();
        }
        public void CopyTo(T[] array)
        {
            m_List.CopyTo(array);
        }
        public void CopyTo(T[] array, int arrayIndex)
        {
            m_List.CopyTo(array, arrayIndex);
        }
        public void CopyTo(int index, T[] array, int arrayIndex, int count)
        {
            m_List.CopyTo(index, array, arrayIndex, count);
        }
        public int Count(Func<T, bool> predicate)
        {
            return m_List.Count(predicate);
        }
        /// <summary>
        /// Count is a method here, not a property; it reads the list's stored count instead of
        /// enumerating.
        /// </summary>
        public int Count()
        {
            return m_List.Count;
        }

        /// <summary>
        /// Over an empty list this yields a single default(T) element.
        /// </summary>
        public IEnumerable<T> DefaultIfEmpty()
        {
            return m_List.DefaultIfEmpty();
        }
        public IEnumerable<T> DefaultIfEmpty(T defaultValue)
        {
            return m_List.DefaultIfEmpty(defaultValue);
        }
        public IEnumerable<T> Distinct()
        {
            return m_List.Distinct();
        }
        public IEnumerable<T> Distinct(IEqualityComparer<T> comparer)
        {
            return m_List.Distinct(comparer);
        }
        public IEnumerable<T> Except(IEnumerable<T> second)
        {
            return m_List.Except(second);
        }
        public IEnumerable<T> Except(IEnumerable<T> second, IEqualityComparer<T> comparer)
        {
            return m_List.Except(second, comparer);
        }

        public bool Exists(Predicate<T> match)
        {
            return m_List.Exists(match);
        }
        /// <summary>
        /// Returns default(T) when nothing matches, so for value types a miss and a matching
        /// default value look the same.
        /// </summary>
        public T Find(Predicate<T> match)
        {
            return m_List.Find(match);
        }
        public List<T> FindAll(Predicate<T> match)
        {
            return m_List.FindAll(match);
        }
        public int FindIndex(Predicate<T> match)
        {
            return m_List.FindIndex(match);
        }
        public T FindLast(Predicate<T> match)
        {
            return m_List.FindLast(match);
        }
        public int FindLastIndex(Predicate<T> match)
        {
            return m_List.FindLastIndex(match);
        }
        public int FindLastIndex(int startIndex, Predicate<T> match)
        {
            return m_List.FindLastIndex(startIndex, match);
        }
        public int FindLastIndex(int startIndex, int count, Predicate<T> match)
        {
            return m_List.FindLastIndex(startIndex, count, match);
        }

        /// <summary>
        /// Throws InvalidOperationException on an empty list or when nothing matches, while the
        /// FirstOrDefault overloads return default(T).
        /// </summary>
        public T First()
        {
            return m_List.First();
        }
        public T First(Func<T, bool> predicate)
        {
            return m_List.First(predicate);
        }
        public T FirstOrDefault()
        {
            return m_List.FirstOrDefault();
        }
        public T FirstOrDefault(Func<T, bool> predicate)
        {
            return m_List.FirstOrDefault(predicate);
        }

        public void ForEach(Action<T> action)
        {
            m_List.ForEach(action);
        }

        public List<T> GetRange(int index, int count)
        {
            return m_List.GetRange(index, count);
        }
        public int IndexOf(T item)
        {
            return m_List.IndexOf(item);
        }
        public int IndexOf(T item, int index)
        {
            return m_List.IndexOf(item, index);
        }
        public int IndexOf(T item, int index, int count)
        {
            return m_List.IndexOf(item, index, count);
        }

        /// <summary>
        /// An index outside 0..Count is ignored with no exception and no event; Count itself
        /// appends. For a list of 3, index 3 inserts at the end and reports Add at index 3, while
        /// index 4 does nothing.
        /// </summary>
        public void Insert(int index, T item)
        {
            if (index < 0 || index > m_List.Count) return;

            m_List.Insert(index, item);
            if (CollectionChanged != null)
            {
                // 추가됨
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index);
                // 그래서 이벤트출력
                CollectionChanged(this, args);
            }
        }
        /// <summary>
        /// Unlike Insert, a bad index or a null collection throws from List&lt;T&gt;.InsertRange
        /// before any event. The source is enumerated again into tList, so the event reports the
        /// whole block at its starting index.
        /// </summary>
        public void InsertRange(int index, IEnumerable<T> collection)
        {
            m_List.InsertRange(index, collection);
            if (CollectionChanged != null)
            {
                List<T> tList = collection.ToList<T>();

                // 추가됨
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                    tList, index);
                // 그래서 이벤트출력
                CollectionChanged(this, args);
            }
        }

        public IEnumerable<T> Intersect(IEnumerable<T> second)
        {
            return m_List.Intersect(second);
        }
        public IEnumerable<T> Intersect(IEnumerable<T> second, IEqualityComparer<T> comparer)
        {
            return m_List.Intersect(second, comparer);
        }
        /// <summary>
        /// Replacing an item through the setter raises no event, so listeners do not see the
        /// change. An index outside 0..Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public T this[int index]
        {
            get
            {
                return m_List[index];
            }
            set
            {
                m_List[index] = value;

            }
        }
        public T Last()
        {
            return m_List.Last();
        }
        public T Last(Func<T, bool> predicate)
        {
            return m_List.Last(predicate);
        }

        public int LastIndexOf(T item)
        {
            return m_List.LastIndexOf(item);
        }
        public int LastIndexOf(T item, int index)
        {
            return m_List.LastIndexOf(item, index);
        }
        public int LastIndexOf(T item, int index, int count)
        {
            return m_List.LastIndexOf(item, index, count);
        }

        public T LastOrDefault()
        {
            return m_List.LastOrDefault();
        }
        public T LastOrDefault(Func<T, bool> predicate)
        {
            return m_List.LastOrDefault(predicate);
        }
        public long LongCount()
        {
            return m_List.LongCount();
        }
        public long LongCount(Func<T, bool> predicate)
        {
            return m_List.LongCount(predicate);
        }

        /// <summary>
        /// On an empty list this throws InvalidOperationException when T is a non-nullable value
        /// type and returns null when T is a reference type. The non-nullable selector overloads
        /// also throw on empty, while the nullable ones return null.
        /// </summary>
        public T Max()
        {
            return m_List.Max();
        }
        public int Max(Func<T, int> selector)
        {
            return m_List.Max(selector);
        }
        public int? Max(Func<T, int?> selector)
        {
            return m_List.Max(selector);
        }
        public long Max(Func<T, long> selector)
        {
            return m_List.Max(selector);
        }
        public long? Max(Func<T, long?> selector)
        {
            return m_List.Max(selector);
        }
        public float Max(Func<T, float> selector)
        {
            return m_List.Max(selector);
        }
        public float? Max(Func<T, float?> selector)
        {
            return m_List.Max(selector);
        }
        public double Max(Func<T, double> selector)
        {
            return m_List.Max(selector);
        }
        public double? Max(Func<T, double?> selector)
        {
            return m_List.Max(selector);
        }
        public decimal Max(Func<T, decimal> selector)
        {
            return m_List.Max(selector);
        }
        public decimal? Max(Func<T, decimal?> selector)
        {
            return m_List.Max(selector);
        }

        public T Min()
        {
            return m_List.Min();
        }
        public int Min(Func<T, int> selector)
        {
            return m_List.Min(selector);
        }
        public int? Min(Func<T, int?> selector)
        {
            return m_List.Min(selector);
        }
        public long Min(Func<T, long> selector)
        {
            return m_List.Min(selector);
        }
        public long? Min(Func<T, long?> selector)
        {
            return m_List.Min(selector);
        }
        public float Min(Func<T, float> selector)
        {
            return m_List.Min(selector);
        }
        public float? Min(Func<T, float?> selector)
        {
            return m_List.Min(selector);
        }
        public double Min(Func<T, double> selector)
        {
            return m_List.Min(selector);
        }
        public double? Min(Func<T, double?> selector)
        {
            return m_List.Min(selector);
        }
        public decimal Min(Func<T, decimal> selector)
        {
            return m_List.Min(selector);
        }
        public decimal? Min(Func<T, decimal?> selector)
        {
            return m_List.Min(selector);
        }

        /// <summary>
        /// The non-nullable overloads throw InvalidOperationException on an empty list, while the
        /// nullable ones return null. Integer selectors are averaged in floating point, so 1 and 2
        /// give 1.5.
        /// </summary>
        public double Average(Func<T, int> selector)
        {
            return m_List.Average(selector);
        }
        public double? Average(Func<T, int?> selector)
        {
            return m_List.Average(selector);
        }
        public double Average(Func<T, long> selector)
        {
            return m_List.Average(selector);
        }
        public double? Average(Func<T, long?> selector)
        {
            return m_List.Average(selector);
        }
        public float Average(Func<T, float> selector)
        {
            return m_List.Average(selector);
        }
        public float? Average(Func<T, float?> selector)
        {
            return m_List.Average(selector);
        }
        public double Average(Func<T, double> selector)
        {
            return m_List.Average(selector);
        }
        public double? Average(Func<T, double?> selector)
        {
            return m_List.Average(selector);
        }
        public decimal Average(Func<T, decimal> selector)
        {
            return m_List.Average(selector);
        }
        public decimal? Average(Func<T, decimal?> selector)
        {
            return m_List.Average(selector);
        }
        /// <summary>
        /// Removes only the first equal item. The Remove event is raised only when something was
        /// removed and carries no index, so listeners cannot tell the item's former position.
        /// </summary>
        public bool Remove(T item)
        {
            bool bRet = m_List.Remove(item);
            if (CollectionChanged != null)
            {
                if (bRet)
                {
                    NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item);
                    CollectionChanged(this, args);
                }
            }
            return bRet;
        }

        /// <summary>
        /// An empty list returns 0 without calling the predicate. Otherwise the matches are
        /// collected before removal so the event can list them, which means the predicate runs
        /// twice per item. For [1,2,3,4] with an even test, lstRemove is [2,4], iRet is 2, and one
        /// Remove event carries both items.
        /// </summary>
        public int RemoveAll(Predicate<T> match)
        {
            if (this.Count() == 0) return 0;
            List<T> lstRemove = this.FindAll(match);
            int iRet = m_List.RemoveAll(match);

            if (CollectionChanged != null)
            {
                if (iRet > 0)
                {
                    NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, lstRemove);
                    CollectionChanged(this, args);
                }
            }

            return iRet;
        }

        /// <summary>
        /// Out-of-range indexes are ignored with no exception. The item is read before removal so
        /// the Remove event can carry it with its former index.
        /// </summary>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= this.Count()) return;

            T item = m_List[index];
            m_List.RemoveAt(index);
            if (CollectionChanged != null)
            {
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index);
                CollectionChanged(this, args);
            }
        }
        /// <summary>
        /// GetRange runs first, so an invalid index or count throws before the list changes. The
        /// removed block is reported at its starting index, and a count of 0 raises nothing.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            List<T> lstRemove = this.GetRange(index, count);
            m_List.RemoveRange(index, count);
            if(CollectionChanged != null)
            {
                if (lstRemove.Count > 0)
                {
                    NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, 
                        lstRemove, index);
                    CollectionChanged(this, args);
                }
            }
        }

        /// <summary>
        /// The snapshot is taken after reversing, so the Move event carries the items in their new
        /// order, with old and new index both 0. An empty list raises nothing.
        /// </summary>
        public void Reverse()
        {
            m_List.Reverse();


            List<T> lstRemove = this.GetRange(0, this.Count());
            if (CollectionChanged != null)
            {
                if (lstRemove.Count > 0)
                {
                    NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move, 
                        lstRemove, 0, 0);
                    CollectionChanged(this, args);
                }
            }
        }
        /// <summary>
        /// Works like the whole-list overload for the block index..index+count-1. An invalid range
        /// throws from List&lt;T&gt;.Reverse before any event.
        /// </summary>
        public void Reverse(int index, int count)
        {
            m_List.Reverse(index, count);

            List<T> lstRemove = this.GetRange(index, count);
            if (CollectionChanged != null)
            {
                if (lstRemove.Count > 0)
                {
                    NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move,
                        lstRemove, index, index);
                    CollectionChanged(this, args);
                }
            }
        }

        public bool SequenceEqual(IEnumerable<T> second)
        {
            return m_List.SequenceEqual(second);
        }
        public bool SequenceEqual(IEnumerable<T> second, IEqualityComparer<T> comparer)
        {
            return m_List.SequenceEqual(second, comparer);
        }

        public T Single()
        {
            return m_List.Single();
        }
        public T Single(Func<T, bool> predicate)
        {
            return m_List.Single(predicate);
        }
        public T SingleOrDefault()
        {
            return m_List.SingleOrDefault();
        }
        public T SingleOrDefault(Func<T, bool> predicate)
        {
            return m_List.SingleOrDefault(predicate);
        }

        public IEnumerable<T> SkipWhile(Func<T, bool> predicate)
        {
            return m_List.SkipWhile(predicate);
        }
        public IEnumerable<T> SkipWhile(Func<T, int, bool> predicate)
        {
            return m_List.SkipWhile(predicate);
        }

        /// <summary>
        /// The parameterless overload uses Comparer&lt;T&gt;.Default and throws
        /// InvalidOperationException when T has no comparable implementation. No Sort overload
        /// raises an event.
        /// </summary>
        public void Sort()
        {
            m_List.Sort();
        }
        public void Sort(IComparer<T> comparer)
        {
            m_List.Sort(comparer);
        }
        public void Sort(Comparison<T> comparison)
        {
            m_List.Sort(comparison);
        }
        public void Sort(int index, int count, IComparer<T> comparer)
        {
            m_List.Sort(index, count, comparer);
        }

        /// <summary>
        /// Items are summed as int with overflow checking, and only the result is widened to
        /// double. Two items of int.MaxValue therefore throw OverflowException.
        /// </summary>
        public double Sum(Func<T, int> selector)
        {
            return m_List.Sum(selector);
        }
        /// <summary>
        /// Null selector results are skipped, so 2, null and 3 sum to 5 and return 5.0. An empty
        /// list gives 0.
        /// </summary>
        public double? Sum(Func<T, int?> selector)
        {
            int? iSum;
            iSum = m_List.Sum(selector);
            if (iSum == null) return null;
            return (double)iSum;
        }
        public double Sum(Func<T, long> selector)
        {
            return m_List.Sum(selector);
        }
        public double? Sum(Func<T, long?> selector)
        {
            long? iSum;
            iSum = m_List.Sum(selector);
            if (iSum == null) return null;
            return (double)iSum;
        }
        public float Sum(Func<T, float> selector)
        {
            return m_List.Sum(selector);
        }
        public float? Sum(Func<T, float?> selector)
        {
            return m_List.Sum(selector);
        }
        public double Sum(Func<T, double> selector)
        {
            return m_List.Sum(selector);
        }
        public double? Sum(Func<T, double?> selector)
        {
            return m_List.Sum(selector);
        }
        public decimal Sum(Func<T, decimal> selector)
        {
            return m_List.Sum(selector);
        }
        public decimal? Sum(Func<T, decimal?> selector)
        {
            return m_List.Sum(selector);
        }
        
        public IEnumerable<T> TakeWhile(Func<T, bool> predicate)
        {
            return m_List.TakeWhile(predicate);
        }
        public IEnumerable<T> TakeWhile(Func<T, int, bool> predicate)
        {
            return m_List.TakeWhile(predicate);
        }

        /// <summary>
        /// Returns a new array, so later changes to the collection do not appear in it.
        /// </summary>
        public T[] ToArray()
        {
            return m_List.ToArray();
        }

        public void TrimExcess()
        {
            m_List.TrimExcess();
        }
        
        public bool TrueForAll(Predicate<T> match)
        {
            return m_List.TrueForAll(match);
        }

        public IEnumerable<T> Union(IEnumerable<T> second)
        {
            return m_List.Union(second);
        }
        public IEnumerable<T> Union(IEnumerable<T> second, IEqualityComparer<T> comparer)
        {
            return m_List.Union(second, comparer);
        }
        /// <summary>
        /// Like the other sequence-returning wrappers, this is deferred: the predicate runs only
        /// when the result is enumerated. Changing the collection during that enumeration throws
        /// InvalidOperationException.
        /// </summary>
        public IEnumerable<T> Where(Func<T, bool> predicate)
        {
            return m_List.Where(predicate);
        }
        public IEnumerable<T> Where(Func<T, int, bool> predicate)
        {
            return m_List.Where(predicate);
        }
    }
}
