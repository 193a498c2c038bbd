// Stand-in for ExitGames.Client.Photon.Hashtable: a Dictionary<object, object> whose indexer answers null for a
// missing key and whose foreach gives DictionaryEntry items.
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable()
		{
		}

		public Hashtable(int capacity) : base(capacity)
		{
		}

		public new object this[object key]
		{
			get => TryGetValue(key, out object value) ? value : null;
			set => base[key] = value;
		}

		public new DictionaryEntryEnumerator GetEnumerator() => new DictionaryEntryEnumerator(((IDictionary)this).GetEnumerator());

		public override string ToString()
		{
			var parts = new List<string>();
			foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
				parts.Add(pair.Key + "=" + pair.Value);
			return "{" + string.Join(", ", parts) + "}";
		}
	}

	public class DictionaryEntryEnumerator : IEnumerator<DictionaryEntry>
	{
		readonly IDictionaryEnumerator m_Enumerator;

		public DictionaryEntryEnumerator(IDictionaryEnumerator original)
		{
			m_Enumerator = original;
		}

		public DictionaryEntry Current => (DictionaryEntry)m_Enumerator.Current;
		object IEnumerator.Current => m_Enumerator.Current;
		public bool MoveNext() => m_Enumerator.MoveNext();
		public void Reset() => m_Enumerator.Reset();
		public void Dispose() { }
	}
}
