/*
 * Turns the game's hover cursor on when the pointer enters this object's Selectable and off on
 * exit or click, using EventSystem callbacks. Events are ignored while the control is not
 * interactable.
 */
using UnityEngine;

using UnityEngine.EventSystems;

using UnityEngine.UI;

namespace Zalritor
{
    // Attach to UI, Button to change cursor
    public class PointerEventsController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        private Selectable btn;

        /// <summary>
        /// Requires a Selectable on the same object, since every handler reads it.
        /// </summary>
        private void Start()
        {
            this.btn = GetComponent<Selectable>();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (this.btn.IsInteractable())
            {
                Game.setCursorHover(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (this.btn.IsInteractable())
            {
                Game.setCursorHover(false);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (this.btn.IsInteractable())
            {
                Game.setCursorHover(false);
            }
        }
    }
}
