using System.Collections.Generic;
using System.Security;

namespace ValnoNor.Data
{
	/// <summary>
	/// A set of values by string key, used to hand settings from one scene to the next.
	/// </summary>
	public class KeyValueObject
	{
		private Dictionary<string, object> _values = new Dictionary<string, object>();

		public KeyValueObject()
		{
		}

		/// <summary>
		/// Sets the value of a key, replacing any value it had.
		/// </summary>
		public void SetKeyValue(string key, object value)
		{
			_values[key] = value;
		}

		/// <summary>
		/// Returns the value of a key, or null when the key is not set.
		/// </summary>
		public object GetValue(string key)
		{
			object value;
			if (_values.TryGetValue(key, out value)) return value;
			return null;
		}

		public void RemoveKey(string key)
		{
			_values.Remove(key);
		}

		public ICollection<string> Keys
		{
			get { return _values.Keys; }
		}

		public int Count
		{
			get { return _values.Count; }
		}

		/// <summary>
		/// Writes the keys and values as a data element, one item element a key.
		/// </summary>
		public string ToXML()
		{
			string xml = "\n\t\t\t\t<data>";

			foreach (KeyValuePair<string, object> pair in _values)
			{
				string value = pair.Value != null ? pair.Value.ToString() : string.Empty;
				xml += "\n\t\t\t\t\t<item key=\"" + SecurityElement.Escape(pair.Key) + "\">" + SecurityElement.Escape(value) + "</item>";
			}

			xml += "\n\t\t\t\t</data>";

			return xml;
		}
	}
}
