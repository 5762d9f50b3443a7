/*
 * Places inventory items on a UI grid of 64-unit square tiles and records occupancy in a matrix
 * where each cell an item covers refers to that item. init must run first, because it sizes the
 * RectTransform and allocates the matrix. insert_item finds a spot with find_space_for_item, then
 * place_item parents the item to the grid and fills its cells, and take_item clears them. Pointer
 * enter and exit report the hovered grid to manager.instance.
 */
using UnityEngine;
using System;
using inventory.item;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace inventory {
	
	public class grid : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
        [Serializable]
        public struct data
        {
            public string id;
            public int size_x;
            public int size_y;
        }

        public const float TILE_SIZE = 64f;

        public string id;
		public string slot_id;

		[SerializeField]
		private Vector2Int size;
		private RectTransform r_t;
		private inventory.item.inventory[,] matrix;

		private Dictionary<string, grid> childrens = new Dictionary<string, grid>();

        private void Awake() {
			
		}
		public void init(int x, int y){
			size = new Vector2Int (x, y);
			init();
		}
		public void init(){
			r_t = GetComponent<RectTransform> ();
			Vector2 cell_size = new Vector2 (size.x * TILE_SIZE, size.y * TILE_SIZE);
			r_t.sizeDelta = cell_size;

            matrix = new item.inventory[size.x, size.y];
			childrens = new Dictionary<string, grid> ();
			// The grid registers itself under "main", so get_chld_grid("main") returns this grid;
			// an unknown id makes the Dictionary indexer throw KeyNotFoundException.
			childrens.Add ("main", this);
			childrens ["main"].slot_id = "main";
		}
        public grid get_chld_grid(string id){
			return childrens [id];
		}

		public bool insert_item(item.inventory i){

			Vector2Int tile_pos = new Vector2Int (0, 0);
			if (!find_space_for_item (i.get_size(), out tile_pos)) {
				i.rotate ();
				if (!find_space_for_item (i.get_size(), out tile_pos)) {
					return false;
				}
			}

			if(!place_item (i, tile_pos)){ return false; }
            return true;
		}
        public item.inventory get_item(Vector2Int p){
			return matrix [p.x, p.y];
		}
		public bool place_item(item.inventory i, Vector2Int p){

			if (!is_space_available (p, i.get_size ())) {
				return false;
			}
			var rt = i.get_rt ();
			rt.SetParent (r_t);
            // UI y grows upward, so rows step downward: tile (2,1) sits at local position (128,
            // -64).
            rt.localPosition = new Vector2 {
                x = TILE_SIZE * p.x,
                y = -(TILE_SIZE * p.y)
            };
			i.set_pos (p);

			var s = i.get_size ();
			for (int x = 0; x < s.x; x++) { for (int y = 0; y < s.y; y++) {
				matrix [p.x + x, p.y + y] = i;
			}}

			return true;
		}
        public item.inventory take_item(Vector2Int p){
			if (!is_on_grid (p)) {
				return null;
			}

			var i = matrix [p.x, p.y];
			if (i != null) {
				// Scans the whole matrix rather than the item's footprint, so every cell holding
				// this item is cleared whichever of its cells p names.
				for (int x = 0; x < size.x; x++) {
					for (int y = 0; y < size.y; y++) {
						if (matrix [x, y] == i) {
							matrix [x, y] = null;
						}
					}
				}
			}
			return i;
		}

		public bool is_space_available(Vector2Int p, Vector2Int s){
			if (!is_on_grid (p, s)){ return false; }
			for (int x = 0; x < s.x; x++) { for (int y = 0; y < s.y; y++) {
				if (matrix [p.x + x, p.y + y] != null) {
					return false;
				}
			}}
			return true;
		}
		public bool find_space_for_item(Vector2Int s, out Vector2Int p){
			p = new Vector2Int (-1, -1);
			// Rows are the outer loop, so the first fit is topmost, then leftmost; the bounds keep
			// the item inside, e.g. width 10 with item width 2 tries x from 0 to 8.
			for (int y = 0; y <= size.y - s.y; y++) {
				for (int x = 0; x <= size.x - s.x; x++) {
					Vector2Int t = new Vector2Int (x, y);
					if (is_space_available (t, s)) {
						p = t;
						return true;
					}
				}
			}
			return false;
		}
        public bool is_on_grid(Vector2Int p) {
			
			if (p.x < 0 || p.y < 0) { return false; }
			if (p.x >= size.x || p.y >= size.y) { return false; }
			return true;
		}
		public bool is_on_grid(Vector2Int p, Vector2Int s){
			
			if (p.x < 0 || p.y < 0) { return false; }
			// With size (4,4), p (3,0) and s (2,1) give 3+2 = 5 > 4, so the item would overflow
			// and the check fails.
			if (p.x + s.x > size.x || p.y + s.y > size.y) { return false; }
			return true;
		}

		public Vector2Int get_tile_pos(Vector2 mouse){
			Vector2 local;
			// Treats r_t.position as the grid's top-left corner and flips y so rows count
			// downward: position (100,500) and mouse (230,400) give local (130,100), tile (2,1).
			// The int cast truncates toward zero, so offsets between -64 and 0 also map to tile 0.
			local.x = mouse.x - r_t.position.x;
			local.y = r_t.position.y - mouse.y;

			var x = (int)(local.x / TILE_SIZE);
			var y = (int)(local.y / TILE_SIZE);

			return new Vector2Int (x, y);
		}

		public void OnPointerEnter(PointerEventData eventData) {
			if (manager.instance != null) {
				manager.instance.set_grid (this);
			}
		}
		public void OnPointerExit(PointerEventData eventData) {
			if (manager.instance != null) {
				manager.instance.set_grid (null);
			}
		}
    }
}
