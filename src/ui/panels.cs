/*
 * Switches between four UI states so that exactly one of login, loading, menu or character is
 * showing, while close_all hides them all. Login, loading and menu are toggled with SetActive,
 * while the character panel stays active and is hidden through its CanvasGroup alpha and
 * interactable flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ui
{
    public class panels : MonoBehaviour
    {
        public GameObject panel_login;
        public GameObject panel_loading;
        public GameObject panel_menu;
        public GameObject panel_character;

        /// <summary>
        /// Looked up with GetComponent on every access, so panel_character must carry a CanvasGroup
        /// or each open call throws.
        /// </summary>
        CanvasGroup character_canv_grp => get_grp(panel_character);

        public void open_login()
        {
            panel_login.SetActive(true);
            panel_loading.SetActive(false);
            panel_menu.SetActive(false);
            // Setting interactable false alongside alpha 0 keeps the invisible character panel's
            // controls from responding.
            character_canv_grp.alpha = 0;
            character_canv_grp.interactable = false;
        }
        public void open_loading()
        {
            panel_login.SetActive(false);
            panel_loading.SetActive(true);
            panel_menu.SetActive(false);
            character_canv_grp.alpha = 0;
            character_canv_grp.interactable = false;
        }
        public void open_menu()
        {
            panel_login.SetActive(false);
            panel_loading.SetActive(false);
            panel_menu.SetActive(true);
            character_canv_grp.alpha = 0;
            character_canv_grp.interactable = false;
        }
        public void open_character()
        {
            panel_login.SetActive(false);
            panel_loading.SetActive(false);
            panel_menu.SetActive(false);
            character_canv_grp.alpha = 1;
            character_canv_grp.interactable = true;
        }
        public void close_all()
        {
            panel_login.SetActive(false);
            panel_loading.SetActive(false);
            panel_menu.SetActive(false);
            character_canv_grp.alpha = 0;
            character_canv_grp.interactable = false;
        }
        public CanvasGroup get_grp(GameObject go)
        {
            return go.GetComponent<CanvasGroup>();
        }
    }
}
