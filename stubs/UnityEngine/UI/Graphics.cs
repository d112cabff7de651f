// Engine stand-in: uGUI's graphics (Graphic, MaskableGraphic, Text, Image). Nothing is drawn: each
// holds what the scripts and the scenes set.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		string value = "";

		public virtual string text { get => value; set => this.value = value ?? ""; }
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}
}
