// Engine stand-in: Transform, with its hierarchy and the conversions between local and world space.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public partial class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform parentTF;

		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get => parentTF; set => SetParent(value, true); }

		public Transform root { get { Transform t = this; while (t.parentTF != null) t = t.parentTF; return t; } }

		public int childCount => children.Count;

		public Transform GetChild(int index) => children[index];

		/// <summary>
		/// This loops over a snapshot of the children, so reparenting or destroying children inside
		/// the loop neither skips nor repeats any; Unity's enumerator reads the live children by
		/// index, where such changes shift later entries.
		/// </summary>
		public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

		public Vector3 position
		{
			get => parentTF == null ? localPosition : parentTF.TransformPoint(localPosition);
			set => localPosition = parentTF == null ? value : parentTF.InverseTransformPoint(value);
		}

		public Quaternion rotation
		{
			get => parentTF == null ? localRotation : parentTF.rotation * localRotation;
			set => localRotation = parentTF == null ? value : Quaternion.Inverse(parentTF.rotation) * value;
		}

		public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
		public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

		public Vector3 lossyScale => parentTF == null ? localScale : Vector3.Scale(parentTF.lossyScale, localScale);

		public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
		public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
		public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

		public Matrix4x4 localToWorldMatrix => parentTF == null ? Matrix4x4.TRS(localPosition, localRotation, localScale) : parentTF.localToWorldMatrix * Matrix4x4.TRS(localPosition, localRotation, localScale);

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
			return parentTF == null ? v : parentTF.TransformPoint(v);
		}

		public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 local = parentTF == null ? p : parentTF.InverseTransformPoint(p);
			return Unscale(Quaternion.Inverse(localRotation) * (local - localPosition));
		}

		public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));

		public Vector3 TransformDirection(Vector3 d) => rotation * d;
		public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
		public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
		public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));

		public Vector3 TransformVector(Vector3 v)
		{
			Vector3 w = localRotation * Vector3.Scale(localScale, v);
			return parentTF == null ? w : parentTF.TransformVector(w);
		}

		public Vector3 InverseTransformVector(Vector3 v)
		{
			Vector3 local = parentTF == null ? v : parentTF.InverseTransformVector(v);
			return Unscale(Quaternion.Inverse(localRotation) * local);
		}

		Vector3 Unscale(Vector3 v) => new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
		static float Div(float a, float b) => b == 0 ? 0 : a / b;

		public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
			position += relativeTo == Space.Self ? TransformDirection(translation) : translation;

		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) => Translate(new Vector3(x, y, z), relativeTo);

		public void Translate(Vector3 translation, Transform relativeTo) =>
			position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation;

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = localRotation * q;
			else rotation = q * rotation;
		}

		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) => Rotate(new Vector3(x, y, z), relativeTo);

		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}

		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}

		/// The old API: the axis in local space and the angle in radians.
		public void RotateAroundLocal(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis);

		public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
		public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
		public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);

		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 dir = worldPosition - position;
			if (dir.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(dir, worldUp);
		}

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null) return null;
			}
			return t;
		}

		public void SetParent(Transform p) => SetParent(p, true);

		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			SetParentRaw(p);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				if (p != null) localScale = Vector3.Scale(scale, new Vector3(Div(1, p.lossyScale.x), Div(1, p.lossyScale.y), Div(1, p.lossyScale.z)));
				else localScale = scale;
			}
			bool now = gameObject.activeInHierarchy;
			if (was != now && !gameObject.isAsset) Engine.ActivationChanged(gameObject, now);
		}

		internal void SetParentRaw(Transform p)
		{
			parentTF?.children.Remove(this);
			parentTF = p;
			p?.children.Add(this);
		}

		internal void TakeOver(Transform old)
		{
			localPosition = old.localPosition; localRotation = old.localRotation; localScale = old.localScale;
			foreach (Transform c in old.children.ToArray()) c.SetParentRaw(this);
			if (old.parentTF != null)
			{
				int i = old.parentTF.children.IndexOf(old);
				parentTF = old.parentTF;
				parentTF.children[i] = this;
				old.parentTF = null;
			}
		}

		public void SetSiblingIndex(int index)
		{
			// A root Transform keeps its place here, while in Unity this also reorders the root
			// objects of the scene.
			if (parentTF == null) return;
			parentTF.children.Remove(this);
			parentTF.children.Insert(Mathf.Clamp(index, 0, parentTF.children.Count), this);
		}

		public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
	}
}
