// Photon stand-in: ExitGames.Client.Photon.Hashtable, a Dictionary whose indexer reads null for a missing key.
using System.Collections.Generic;
using System.Linq;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public Hashtable() { }
		public Hashtable(int size) : base(size) { }

		public new object this[object key]
		{
			get => TryGetValue(key, out object v) ? v : null;
			set => base[key] = value;
		}

		public override string ToString() => ToStringFull();

		/// "{(String)key=(Int32)value, ...}" as PUN prints it.
		public string ToStringFull() =>
			"{" + string.Join(", ", this.Select(kv => "(" + kv.Key.GetType().Name + ")" + kv.Key + "=(" + (kv.Value?.GetType().Name ?? "null") + ")" + kv.Value)) + "}";
	}
}
