using System.Collections.Generic;

namespace dalbeVia.Net.Replication
{
	/// <summary>
	/// Two-way map: each key has one value and each value one key.
	/// </summary>
	public class HashMap<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> _Forward = new Dictionary<TKey, TValue>();
		private readonly Dictionary<TValue, TKey> _Reverse = new Dictionary<TValue, TKey>();

		public IReadOnlyDictionary<TKey, TValue> Forward { get { return _Forward; } }

		public IReadOnlyDictionary<TValue, TKey> Reverse { get { return _Reverse; } }

		public int Count { get { return _Forward.Count; } }

		public void Add(TKey InKey, TValue InValue)
		{
			_Forward.Add(InKey, InValue);
			_Reverse.Add(InValue, InKey);
		}

		/// <summary>
		/// Removes the pair that holds the given value.
		/// </summary>
		public bool Remove(TValue InValue)
		{
			if (!_Reverse.TryGetValue(InValue, out TKey key))
				return false;

			_Reverse.Remove(InValue);
			_Forward.Remove(key);
			return true;
		}
	}
}
