/*
 * Provides a thread-safe cache that keeps at most capacity entries and drops the least recently
 * used one on overflow. The dictionary holds each value with its last access time, and the linked
 * list orders keys from most to least recently used. Every public member locks sync so the two
 * stay in step. Entries also expire once unused for longer than the expiration, but only TryGet
 * checks this.
 */
using System;
using System.Collections.Generic;

namespace GarsaNex.Common
{
	public class LRUCache<TKey, TValue>
	{
		private const int DEFAULT_CAPACITY = 255; //--// LRUCache capacity.
		/// <summary>
		/// 1000 ms × 60 × 20 = 1,200,000 ms.
		/// </summary>
		private const long DEFAULT_EXPIRATION = 1000L * 60L * 20L; //--// 20 Minutues.

		private int capacity;
		private long expiration;  //--// Cache expiration milliseonds.

		private object sync;
		private IDictionary<TKey, CacheValue<TValue>> dictionary;
		private LinkedList<TKey> linkedList;


		public LRUCache() : this(DEFAULT_CAPACITY, DEFAULT_EXPIRATION) { }
		public LRUCache(int capacity, long expirationMillis)
		{
			this.sync = new object(); 
			// Zero or negative arguments fall back to the defaults.
			this.capacity = capacity <= 0 ? DEFAULT_CAPACITY : capacity;
			this.expiration = expirationMillis <= 0 ? DEFAULT_EXPIRATION : expirationMillis;
			this.dictionary = new Dictionary<TKey, CacheValue<TValue>>();
			this.linkedList = new LinkedList<TKey>();
		}

		public int Count
		{
			get
			{
				lock(this.sync)
				{
					return this.dictionary.Count;
				}
			}
		}
		/// <summary>
		/// Adds or replaces the value, which resets its access time, and moves the key to the
		/// front. Example with capacity 2: Set A, B, then C leaves the list as C, B, A, so A at the
		/// tail is evicted from both collections.
		/// </summary>
		public void Set(TKey key, TValue value)
		{
			lock(this.sync)
			{
				this.dictionary[key] = new CacheValue<TValue>(value);
				// LinkedList.Remove(key) searches the list linearly and does nothing for a new
				// key.
				this.linkedList.Remove(key);
				this.linkedList.AddFirst(key);
				if(this.linkedList.Count > this.capacity)
				{
					this.dictionary.Remove(this.linkedList.Last.Value);
					this.linkedList.RemoveLast();
				}
			}
		}

		public bool TryGet(TKey key, out TValue value)
		{
			bool isSuccess = false;

			lock(this.sync)
			{
				CacheValue<TValue> cacheValue;
				isSuccess = this.dictionary.TryGetValue(key, out cacheValue);
				if(isSuccess)
				{
					DateTime lastAccessDate = cacheValue.LastAccess;
					// Example: with the default 1,200,000 ms, an entry last read 21 minutes ago
					// (1,260,000 ms) is removed and reported as missing.
					if ((DateTime.Now - lastAccessDate).TotalMilliseconds > this.expiration)
					{
						// This item has been unreferenced for longer than our accept threshold, we consider it invalidated.
						this.dictionary.Remove(key);
						this.linkedList.Remove(key);
						isSuccess = false;
						value = default(TValue);
					}
					else
					{
						// A hit counts as a use: the key moves to the front and its access time
						// restarts.
						this.linkedList.Remove(key);
						this.linkedList.AddFirst(key);

						//--// Update last access time.
						cacheValue.LastAccess = DateTime.Now;
						this.dictionary[key] = cacheValue;
						value = cacheValue.Value;
					}
				}
				else
				{
					value = default(TValue);
				}
			}

			return isSuccess;
		}

		public bool ContainsKey(TKey key)
		{
			lock(this.sync)
			{
				// Checks presence only, without expiry or any change to recency, so an expired
				// entry not yet read through TryGet still counts here and in Count.
				return this.dictionary.ContainsKey(key);
			}
		}

		public void Remove(TKey key)
		{
			lock(this.sync)
			{
				this.dictionary.Remove(key);
				this.linkedList.Remove(key);
			}
		}

		public void Clear()
		{
			lock(this.sync)
			{
				this.dictionary.Clear();
				this.linkedList.Clear();
			}
		}

		protected class CacheValue<TCacheValue>
		{
			public CacheValue(TCacheValue value)
			{
				this.LastAccess = DateTime.Now;
				this.Value = value;
			}

			public DateTime LastAccess
			{
				get;
				set;
			}

			public TCacheValue Value
			{
				get;
				set;
			}
		}
	}
}
