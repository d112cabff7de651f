/*
 * Forwards Unity's mouse messages for this object's collider to UnityEvents set in the Inspector,
 * skipping any event left null. OnMouseOver and OnMouseDrag fire every frame while hovering or
 * dragging.
 */
using UnityEngine;
using UnityEngine.Events;

public class MouseEvents : MonoBehaviour {
	public UnityEvent onMouseEnter;
	public UnityEvent onMouseExit;
	public UnityEvent onMouseDown;
	public UnityEvent onMouseUp;
	public UnityEvent onMouseOver;
	public UnityEvent onMouseDrag;

	void OnMouseEnter() {
		if (onMouseEnter!=null)
			onMouseEnter.Invoke();
	}
	void OnMouseExit() {
		if (onMouseExit!=null)
			onMouseExit.Invoke();
	}
	void OnMouseDown() {
		if (onMouseDown!=null)
			onMouseDown.Invoke();
	}
	void OnMouseUp() {
		if (onMouseUp!=null)
			onMouseUp.Invoke();
	}
	void OnMouseOver() {
		if (onMouseOver!=null)
			onMouseOver.Invoke();
	}
	void OnMouseDrag() {
		if (onMouseDrag!=null)
			onMouseDrag.Invoke();
	}
}
