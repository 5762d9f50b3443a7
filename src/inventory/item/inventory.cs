/*
 * UI element for one item on an inventory grid. init stores the item, takes its template size and
 * icon, and sizes the rect to the size in tiles times grid.TILE_SIZE. It must run first, because
 * it fetches the RectTransform that the other methods use. rotate flips a flag, swaps width and
 * height, turns the icon -90 degrees and resizes; pos and size are kept here for grid code to read
 * and set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace inventory.item {
    public class inventory : MonoBehaviour {
        [SerializeField] private Image icon;
        [SerializeField] private Image background;
        public instance item;
        
        private Vector2Int pos;
        private Vector2Int size;

        private RectTransform r_t;
        private bool is_rot = false;
        
        public void init(instance i) {
            this.item = i;
            // size holds the current footprint, so after rotate a 2x3 template takes 3x2.
            this.size = this.item.d.size;

            r_t = GetComponent<RectTransform>();
            
            icon.sprite = this.item.d.icon;
            icon.SetNativeSize();
            itemSize();
        }

        private void itemSize() {
            r_t.sizeDelta = new Vector2(size.x * grid.TILE_SIZE, size.y * grid.TILE_SIZE);
        }

        public bool rotate() {
            is_rot = !is_rot;

            this.size = is_rot ? new Vector2Int(this.item.d.size.y, this.item.d.size.x) : this.item.d.size;

            icon.rectTransform.localRotation = Quaternion.Euler(0,0, is_rot ? -90 : 0);
            itemSize();

            return is_rot;
        }
        
        public Vector2Int get_size() {
            return this.size;
        }

        public Vector2Int get_pos() {
            return this.pos;
        }

        public RectTransform get_rt() {
            return r_t;
        }

        public bool get_rot() {
            return is_rot;
        }

        public void set_size(Vector2Int s) {
            this.size = s;
        }

        public void set_pos(Vector2Int p) {
            this.pos = p;
        }
    }
}
