/*
 * Sets up the stash grid from stash_data when init is called, gives it the profile's stash id,
 * sizes the scroll content to fit, and points inventory.manager at this panel's selection parent.
 */
using UnityEngine;

namespace ui
{
    public class character : MonoBehaviour
    {
        [SerializeField] Transform sel_item_parent;
        [SerializeField] inventory.grid stash;
        [SerializeField] inventory.grid.data stash_data;
        [SerializeField] inventory.scroll_rect stash_scroll;
        [SerializeField] RectTransform stash_content;

        #region unity events
        void Start()
        {
		}
        #endregion

        public void init()
        {
            stash.init(stash_data.size_x, stash_data.size_y);
            stash.id = profile.main.Instance.get_data().inv.stash;

            // Content height becomes rows times TILE_SIZE plus 8, and its width delta stays 0.
            Vector2 stash_size = new Vector2(stash_data.size_x*inventory.grid.TILE_SIZE+16, stash_data.size_y*inventory.grid.TILE_SIZE);
            //offset for some reason
            stash_content.sizeDelta = new Vector2(0, stash_size.y+8);

            inventory.manager.instance.set_sel_parent(sel_item_parent);
        }

        public void uninit()
        {
		}
    }
}
