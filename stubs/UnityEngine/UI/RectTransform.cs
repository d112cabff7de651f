// Engine stand-in: RectTransform and Canvas. Nothing is drawn; the rect, anchored
// position and offsets follow the anchors, size and pivot as Unity computes them (a root canvas spans
// the screen), the anchored position read from and written to localPosition.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		Vector2 min = new Vector2(0.5f, 0.5f), max = new Vector2(0.5f, 0.5f), size = new Vector2(100, 100), pivotPoint = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get => min; set => min = value; }
		public Vector2 anchorMax { get => max; set => max = value; }
		public Vector2 pivot { get => pivotPoint; set => pivotPoint = value; }

		bool IsRootCanvas => !(parent is RectTransform) && GetComponent<Canvas>() != null;

		Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, 0, 0);

		/// Where the anchors put the pivot in the parent's space.
		Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 a = new Vector2(Mathf.Lerp(min.x, max.x, pivotPoint.x), Mathf.Lerp(min.y, max.y, pivotPoint.y));
				return pr.min + Vector2.Scale(a, pr.size);
			}
		}

		public Rect rect
		{
			get
			{
				Vector2 s = IsRootCanvas ? new Vector2(Screen.width, Screen.height) : size + Vector2.Scale(max - min, ParentRect.size);
				return new Rect(-pivotPoint.x * s.x, -pivotPoint.y * s.y, s.x, s.y);
			}
		}

		public Vector2 anchoredPosition
		{
			get => (Vector2)localPosition - AnchorReference;
			set { Vector2 p = AnchorReference + value; localPosition = new Vector3(p.x, p.y, localPosition.z); }
		}

		public Vector2 offsetMin
		{
			get => anchoredPosition - Vector2.Scale(size, pivotPoint);
			set
			{
				Vector2 d = value - offsetMin;
				size -= d;
				anchoredPosition += Vector2.Scale(d, Vector2.one - pivotPoint);
			}
		}

		public Vector2 offsetMax
		{
			get => anchoredPosition + Vector2.Scale(size, Vector2.one - pivotPoint);
			set
			{
				Vector2 d = value - offsetMax;
				size += d;
				anchoredPosition += Vector2.Scale(d, pivotPoint);
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		/// Nothing is laid out later here, so there is nothing to bring up to date.
		public static void ForceUpdateCanvases() { }
	}
}
