/*
 * Implements a set on a non-generic Hashtable whose keys are the items and whose values are always
 * true, so membership rests on T's hashing and equality. Enumeration, ToArray, First and the
 * predicate methods all walk the key collection, whose order the Hashtable does not define. Null
 * items cannot be added, looked up or removed, since Hashtable rejects null keys.
 */
namespace Rentador.Types {
	using System;
	using System.Collections;
	using System.Collections.Generic;

	public class HashSet<T> : IEnumerable<T>, IEnumerable {

		protected Hashtable hashTable;

		public HashSet() {
			this.hashTable = new Hashtable();
		}

		public HashSet(int capacity) {
			this.hashTable = new Hashtable(capacity);
		}

		/// <summary>
		/// Copies the other set's table, so later adds or removes on either set leave the other
		/// unchanged; the items themselves are shared.
		/// </summary>
		public HashSet(HashSet<T> set) {
			this.hashTable = new Hashtable(set.hashTable);
		}

		public HashSet(IEnumerable<T> collection)
			: this() {
			foreach (T val in collection) {
				this.Add(val);
			}
		}

		#region Properties

		public Int32 Count {
			get {
				return this.hashTable.Count;
			}
		}

		/// <summary>
		/// Returns whichever key the table enumerates first, which is arbitrary; an empty set
		/// throws.
		/// </summary>
		public T First {
			get {
				IEnumerator enumerator = this.hashTable.Keys.GetEnumerator();
				if (enumerator.MoveNext()) {
					return (T)enumerator.Current;
				}
				throw new System.IndexOutOfRangeException();
			}
		}

		#endregion

		public void Add(T item) {
			// Assigning through the indexer overwrites an existing entry, so adding a duplicate
			// leaves Count unchanged.
			this.hashTable[item] = true;
		}

		public void Clear() {
			this.hashTable.Clear();
		}

		public void ForEach(Action<T> action) {
			if (action == null) {
				throw new System.ArgumentNullException();
			}
			// Adding or removing items inside action invalidates the key enumerator and throws
			// InvalidOperationException.
			foreach (T item in this.hashTable.Keys) {
				action(item);
			}
		}

		public Boolean Exists(Predicate<T> predicate) {
			if (predicate == null) {
				throw new System.ArgumentNullException();
			}
			foreach (T item in this.hashTable.Keys) {
				if (predicate(item)) {
					return true;
				}
			}
			return false;
		}

		public Boolean Contains(T item) {
			return this.hashTable.ContainsKey(item);
		}

		public T Find(Predicate<T> predicate) {
			if (predicate == null) {
				throw new System.ArgumentNullException();
			}
			foreach (T item in this.hashTable.Keys) {
				if (predicate(item)) {
					return item;
				}
			}
			// No match returns default(T), which for value types can equal a stored item, for
			// example 0 in a set of ints.
			return default(T);
		}

		public void UnionWith(HashSet<T> other) {
			if (other == null) {
				throw new System.ArgumentNullException();
			}
			foreach (T item in other.hashTable.Keys) {
				this.Add(item);
			}
		}

		/// <summary>
		/// Same as UnionWith; duplicates already present are kept once.
		/// </summary>
		public void Merge(HashSet<T> other) {
			this.UnionWith(other);
		}

		public void UnionWith(IEnumerable<T> other) {
			if (other == null) {
				throw new System.ArgumentNullException();
			}
			foreach (T item in other) {
				this.Add(item);
			}
		}

		public void Remove(T item) {
			this.hashTable.Remove(item);
		}

		public void RemoveWhere(Predicate<T> predicate) {
			if (predicate == null) {
				throw new System.ArgumentNullException();
			}
			// Matches are gathered first because removing from the Hashtable while enumerating its
			// keys throws InvalidOperationException.
			List<T> toRemove = new List<T>();
			foreach (T item in this.hashTable.Keys) {
				if (predicate(item)) {
					toRemove.Add(item);
				}
			}
			for (int i = 0; i < toRemove.Count; i++) {
				this.hashTable.Remove(toRemove[i]);
			}
		}

		public void RemoveAll(Predicate<T> predicate) {
			this.RemoveWhere(predicate);
		}

		public T[] ToArray() {
			// The array is sized from Count and filled in the table's own order.
			T[] to = new T[this.hashTable.Count];
			this.hashTable.Keys.CopyTo(to, 0);
			return to;
		}


		#region IEnumerable<T> Members

		/// <summary>
		/// The iterator runs lazily, so the set must not change between calls to MoveNext.
		/// </summary>
		public IEnumerator<T> GetEnumerator() {
			foreach (T item in this.hashTable.Keys) {
				yield return item;
			}
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		#endregion
	}
}
