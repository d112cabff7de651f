/*
 * Colors a button's child Text: white while the pointer hovers an interactable button, the
 * original color otherwise, and disabledClr while the button is not interactable. Update polls the
 * Button's interactable state every frame and recolors when it changes, keeping pointerIsHovering
 * so it can pick white or the original color on re-enable.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent (typeof (Button))]
public class ButtonTextPointer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
	public Color disabledClr;
	public Color hoverClr;

	private Color origClr;
	private Button btn;
	private Text txt;

	private bool isInteractable;
	private bool pointerIsHovering;
	
	void Start () {
		txt = GetComponentInChildren<Text>();
		// Captured before any recoloring, so pointer exit and re-enable restore the text's
		// starting color.
		origClr = txt.color;

		btn = GetComponent<Button>();
		isInteractable = btn.IsInteractable();

		if (!btn.IsInteractable()) {
			txt.color = disabledClr;
			isInteractable = false;
		}
	}

	public void OnPointerEnter(PointerEventData eventData) {
		pointerIsHovering = true;
		if (btn.IsInteractable()) {
			txt.color = Color.white;
		}
	}
	
	public void OnPointerExit(PointerEventData eventData) {
		pointerIsHovering = false;
		if (btn.IsInteractable()) {
			txt.color = origClr;
		}
	}

	void Update() {
		// Some tricky edge cases. We need to check for a changed 
		// interaction state and adjust the text color accordingly.
		if (!isInteractable && btn.IsInteractable()) {
			txt.color = (pointerIsHovering)?(Color.white):(origClr);
			isInteractable = true;
		}
		else if (isInteractable && !btn.IsInteractable()) {
			txt.color = disabledClr;
			isInteractable = false;
		}
	}
}
