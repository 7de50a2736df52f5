/*
 * Holds a swipe-menu entry's grid index, id and tap-enabled flag. It also lets callers reparent
 * content under its "Content" child and tint its "Colour" sprite.
 */
using UnityEngine;

using ValnoNor.Sound;

namespace ValnoNor.UI.SwipeMenu
{
	public class SwipeMenuItem : MonoBehaviour
    {
        public int index;
        public string id = string.Empty;
        /// <summary>
        /// SwipeMenu.StartTap checks this flag. An item with it false never becomes a tap
        /// candidate.
        /// </summary>
        public bool enabled= true;
        
        void Start()
        {
        }
        
        public void SetItemContent(GameObject tobj)
        {
            tobj.transform.parent = gameObject.transform.Find("Content").gameObject.transform;
        }
        public void SetItemColour(Color col)
        {
            tk2dBaseSprite colObj = gameObject.transform.Find("Colour").gameObject.GetComponent<tk2dBaseSprite>();

            colObj.color = col;
        }
        void Update()
        {

        }
        protected virtual void OnDestroy()
        {
        }
    }
}
