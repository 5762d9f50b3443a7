/*
 * A ScrollRect whose drag handlers are all empty, so dragging with the pointer never scrolls the
 * content; other scrolling from the base class is left in place.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace inventory {
    public class scroll_rect : ScrollRect {
        public override void OnBeginDrag(PointerEventData eventData) {
        }

        public override void OnDrag(PointerEventData eventData) {
        }

        public override void OnEndDrag(PointerEventData eventData) {
        }

        public override void OnInitializePotentialDrag(PointerEventData eventData) {
        }
    }
}
