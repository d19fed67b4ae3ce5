/*
 * Maps int keys to items in ascending key order and hands out the lowest free key at or above a
 * starting index. Lookups by value scan through AllMatch, which stops at the first false
 * predicate, so IndexOf and RemoveValue act on the smallest matching key.
 */
using System;
using System.Collections.Generic;

using Geometry;

namespace Core
{
	public class KeyedStore<T> where T : class
	{
		public const int NoIndex = -1;
		/// <summary>
		/// The parameterless constructor uses this as FirstIndex, so keys start at 1000 by default.
		/// </summary>
		public const int DefaultCapacity = 1000;

		SortedDictionary<int, T> m_items = new SortedDictionary<int, T>();

		public KeyedStore() : this(DefaultCapacity)
		{
		}

		public KeyedStore(int firstIndex)
		{
			FirstIndex = firstIndex;
		}

		public int FirstIndex
		{
			get;
			private set;
		}

		public int Count
		{
			get
			{
				return m_items.Count;
			}
		}

		public virtual void Clear()
		{
			m_items.Clear();
		}

		public bool Contains(T value)
		{
			return m_items.ContainsValue(value);
		}

		public bool AllMatch(BinaryFunction<int, T, bool> predicate)
		{
			foreach(var pair in m_items)
			{
				if(!predicate(pair.Key, pair.Value))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gives the same result as AllMatch but through recursion. Each call advances its own copy
		/// of the struct enumerator before testing its item, so predicates run from the largest key
		/// down and the depth equals Count.
		/// </summary>
		public bool AllMatchIterative(BinaryFunction<int, T, bool> predicate)
		{
			Projection<SortedDictionary<int, T>.Enumerator, bool> step = null;

			step = (enumerator) =>
			{
				var current = enumerator.Current;
				if(enumerator.MoveNext() && !step(enumerator))
				{
					return false;
				}
				return predicate(current.Key, current.Value);
			};

			var it = m_items.GetEnumerator();
			if(!it.MoveNext())
			{
				return true;
			}
			return step(it);
		}

		public virtual T RemoveAt(int key)
		{
			// A missing key yields null, and the removal then does nothing.
			var value = Get(key);
			m_items.Remove(key);
			return value;
		}

		public virtual int RemoveValue(T value)
		{
			int found = -1;

			AllMatch((idx, item) =>
			{
				if(item.Equals(value))
				{
					found = idx;
					return false;
				}
				return true;
			});

			if(found != -1)
			{
				m_items.Remove(found);
			}
			return found;
		}

		public virtual void SetAt(int key, T value)
		{
			m_items[key] = value;
		}

		public virtual int Add(T value)
		{
			var key = NextFreeKey();
			m_items[key] = value;
			return key;
		}

		public T Get(int key)
		{
			if(!m_items.ContainsKey(key))
			{
				return default(T);
			}
			return m_items[key];
		}

		public int IndexOf(T value)
		{
			int found = -1;

			AllMatch((idx, item) =>
			{
				if(item.Equals(value))
				{
					found = idx;
					return false;
				}
				return true;
			});

			return found;
		}

		/// <summary>
		/// Scans the sorted keys for the first gap after the previous key. With FirstIndex 1000 and
		/// keys 1000, 1001 and 1003, it returns 1002. With no gap it returns one past the largest
		/// key, and with no keys it returns FirstIndex.
		/// </summary>
		public int NextFreeKey()
		{
			var count = m_items.Count;
			if(count == 0)
			{
				return FirstIndex;
			}

			var prev = FirstIndex;
			foreach(var key in m_items.Keys)
			{
				if(key - prev > 1)
				{
					return prev + 1;
				}
				prev = key;
			}
			return prev + 1;
		}
	}
}
