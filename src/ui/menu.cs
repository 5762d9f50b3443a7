/*
 * Wires the menu buttons to panels: the character button toggles between the character and menu
 * panels, the menu button always returns to the menu, and logout and exit go through the login
 * component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ui
{
    public class menu : MonoBehaviour
    {
        [SerializeField] Button button_menu;
        [SerializeField] Button button_character;
        [SerializeField] Button button_exit;
        [SerializeField] Button button_logout;

        [Space(10)]
        [SerializeField] login login_manager;

        /// <summary>
        /// Tracks what on_character last opened; on_menu clears it so the next press opens the
        /// character panel again.
        /// </summary>
        bool is_character_open;

        panels panel;
        void Start()
        {
            panel = GetComponent<panels>();

            button_character.onClick.AddListener(on_character);
            button_menu.onClick.AddListener(on_menu);
            button_exit.onClick.AddListener(on_exit);
            button_logout.onClick.AddListener(on_logout);
        }

        public void on_logout()
        {
            login_manager.on_logout();
        }
        public void on_exit()
        {
            // Runs the logout path before quitting.
            on_logout();
            Application.Quit();
        }

        public void on_menu()
        {
            panel.open_menu();
            is_character_open = false;
        }
        public void on_character()
        {
            is_character_open = !is_character_open;
            if(is_character_open)
                panel.open_character();
            else
                panel.open_menu();
        }
    }
}
