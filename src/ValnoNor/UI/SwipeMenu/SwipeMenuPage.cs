/*
 * Keeps one page's items in insertion order, along with the grid size, spacing and page-set ID
 * that SwipeMenu assigns. It answers hit tests using each item's BoxCollider2D. Destroying the
 * page destroys every item still in its list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ValnoNor.UI.SwipeMenu
{
    public class SwipeMenuPage : MonoBehaviour
    {
        public Vector2 gridMax;
        public Vector2 gridGaps;
        public int pageSetID;
        private ArrayList _menuItems = new ArrayList();
        void Start()
        {
        }
        public void AddMenuItem(SwipeMenuItem item)
        {
            _menuItems.Add(item);
        }
        public void RemoveMenuItem(SwipeMenuItem item)
        {
            _menuItems.Remove(item);
        }
        public int NumItems()
        {
            return _menuItems.Count;
        }
        public SwipeMenuItem GetMenuItemAt(int num)
        {
            return (SwipeMenuItem)_menuItems[num];
        }
        /// <summary>
        /// Returns the first item in list order whose collider contains the point's x and y. Z is
        /// ignored, and null means nothing was hit.
        /// </summary>
        public SwipeMenuItem GetMenuItemAtLocation(Vector3 pos)
        {
            for (int i = 0; i < _menuItems.Count; i += 1)
            {
                SwipeMenuItem item = (SwipeMenuItem)_menuItems[i];
                BoxCollider2D col = item.GetComponent<BoxCollider2D>();

                if(col.OverlapPoint(new Vector2(pos.x,pos.y)))
                {
                    return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Switches every listed item's collider on or off. Each item needs a BoxCollider2D,
        /// because col is used without a null check.
        /// </summary>
        public void Enable(bool val)
        {
            for (int i = 0; i < _menuItems.Count; i += 1)
            {
                SwipeMenuItem item = (SwipeMenuItem)_menuItems[i];
                BoxCollider2D col = item.GetComponent<BoxCollider2D>();
                col.enabled = val;
            }
        }
        /// <summary>
        /// Items taken out of the list before this runs, as SwipeMenu.DeleteItem does, are not
        /// destroyed with the page.
        /// </summary>
        protected void OnDestroy()
        {
            while (_menuItems.Count > 0)
            {
                SwipeMenuItem item = (SwipeMenuItem)_menuItems[0];
                GameObject.Destroy(item.gameObject);
                
                _menuItems.RemoveAt(0);
                item = null;
            }
            _menuItems = null;
        }

    }
}
