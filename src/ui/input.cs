/*
 * Toggles the inventory panel with the inv.open action and publishes the result in the static
 * CURSOR_UNLOCK, which player.manager reads to pause movement. The panel is shown and hidden only
 * through its CanvasGroup alpha, and its visibility is read back from that alpha. While it is
 * visible the cursor is confined; otherwise it is locked.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace ui
{
    public class input : MonoBehaviour
    {
        input_actions _input;

        [SerializeField] GameObject inventory_panel;
        CanvasGroup inventory_panel_canvas_grp;

        public static bool CURSOR_UNLOCK;
        /// <summary>
        /// Resets the static at startup so a stale true does not survive when domain reload is
        /// skipped in the editor.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
        static void init()
        {
            CURSOR_UNLOCK = false;
        }

        #region unity events
        void Start()
        {
            inventory_panel_canvas_grp = inventory_panel.GetComponent<CanvasGroup>();
            set_active(inventory_panel_canvas_grp, false);
            
            cursor_unlock(false);
        }

        void on_inv(InputAction.CallbackContext ctx)
        {
            set_active(inventory_panel_canvas_grp, !get_active(inventory_panel_canvas_grp));
            cursor_unlock(get_active(inventory_panel_canvas_grp));
        }

        void cursor_unlock(bool s)
        {
            CURSOR_UNLOCK = s;
            Cursor.lockState = CURSOR_UNLOCK ? CursorLockMode.Confined : CursorLockMode.Locked;
        }

        void set_active(CanvasGroup grp, bool b)
        {
            grp.alpha = b?1:0;
        }
        bool get_active(CanvasGroup grp)
        {
            // A threshold rather than equality, so any alpha of 0.9 or more counts as open.
            if(grp.alpha>=0.9f) return true;
            return false;
        }

        void OnEnable()
        {
            _input = new input_actions();
            _input.inv.open.performed += on_inv;
            _input.Enable();
        }
        void OnDisable()
        {
            if(_input==null) return;
            _input.inv.open.performed -= on_inv;
            _input.Disable();
            _input.Dispose();
        }

        #endregion
    }
}
