// Engine stand-in: Unity's TextAsset, a text file asset (text and its UTF-8 bytes).
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly string content;

		public TextAsset() : this("") { }
		public TextAsset(string text) => content = text ?? "";

		public string text => content;
		public byte[] bytes => Encoding.UTF8.GetBytes(content);
		public override string ToString() => content;
	}
}
