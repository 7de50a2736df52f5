/*
 * Builds sprite GameObjects under a parent. Every Create overload funnels into Init with a
 * component class name: the base sprite, the scaled sprite or the canvas sprite. Init makes the
 * child object, gives it an Image or a SpriteRenderer, places it, adds the named component and
 * calls that component's Init with the data and callback. The name defaults to "CALVOZOSprite" and
 * the position to the parent's world position.
 */
using UnityEngine;
using System;
using ValnoNor.CALVOZO;

namespace ValnoNor.CALVOZO
{
    public class CALVOZOSpriteMaker
	{
		/// <summary>
		/// The class names below are resolved by AddComponent(string), so they must exactly match
		/// the component class names.
		/// </summary>
		private const string DEFAULT_SPRITE_NAME 	= "CALVOZOSprite";
        private const string DEFAULT_SPRITE_CLASS 	= "CALVOZOSprite";
        private const string SCALED_SPRITE_CLASS 	= "CALVOZOScaledSprite";
        private const string CANVAS_SPRITE_CLASS 	= "CALVOZOCanvasSprite";

		public static CALVOZOSprite Create(GameObject parent, Action<CALVOZOSprite> callback = null)
		{
		    return Init(parent, DEFAULT_SPRITE_NAME, null, callback, parent.transform.position, DEFAULT_SPRITE_CLASS);
		}

		public static CALVOZOSprite Create(GameObject parent, string name, Action<CALVOZOSprite> callback = null)
		{
			return Init(parent, name, null, callback, parent.transform.position, DEFAULT_SPRITE_CLASS);
		}

		public static CALVOZOSprite Create(GameObject parent, string name, UnityEngine.Object data, Action<CALVOZOSprite> callback = null)
		{
			return Init(parent, name, data, callback, parent.transform.position, DEFAULT_SPRITE_CLASS);
		}

		public static CALVOZOSprite Create(GameObject parent, string name, UnityEngine.Object data, Vector3 position, Action<CALVOZOSprite> callback = null)
		{
            return Init(parent, name, data, callback, position, DEFAULT_SPRITE_CLASS);
		}



		public static CALVOZOScaledSprite CreateScaledSprite(GameObject parent, Action<CALVOZOSprite> callback = null)
		{
		    // These casts hold only because Init adds the class named by SCALED_SPRITE_CLASS.
		    return (CALVOZOScaledSprite)Init(parent, DEFAULT_SPRITE_NAME, null, callback, parent.transform.position, SCALED_SPRITE_CLASS);
		}

		public static CALVOZOScaledSprite CreateScaledSprite(GameObject parent, string name, Action<CALVOZOSprite> callback = null)
		{
            return (CALVOZOScaledSprite)Init(parent, name, null, callback, parent.transform.position, SCALED_SPRITE_CLASS);
		}

		public static CALVOZOScaledSprite CreateScaledSprite(GameObject parent, string name, UnityEngine.Object data, Action<CALVOZOSprite> callback = null)
		{
            return (CALVOZOScaledSprite)Init(parent, name, data, callback, parent.transform.position, SCALED_SPRITE_CLASS);
		}

		public static CALVOZOScaledSprite CreateScaledSprite(GameObject parent, string name, UnityEngine.Object data, Vector3 position, Action<CALVOZOSprite> callback = null)
		{
            return (CALVOZOScaledSprite)Init(parent, name, data, callback, position, SCALED_SPRITE_CLASS);
		}



		public static CALVOZOCanvasSprite CreateCanvasSprite(GameObject parent, Action<CALVOZOSprite> callback = null)
		{
		    // This cast holds only because Init adds the class named by CANVAS_SPRITE_CLASS.
		    return (CALVOZOCanvasSprite)Init(parent, DEFAULT_SPRITE_NAME, null, callback, parent.transform.position, CANVAS_SPRITE_CLASS);
		}

		public static CALVOZOCanvasSprite CreateCanvasSprite(GameObject parent, string name, Action<CALVOZOSprite> callback = null)
        {
            return (CALVOZOCanvasSprite)Init(parent, name, null, callback, parent.transform.position, CANVAS_SPRITE_CLASS);
		}

		public static CALVOZOCanvasSprite CreateCanvasSprite(GameObject parent, string name, UnityEngine.Object data, Action<CALVOZOSprite> callback = null)
		{
            return (CALVOZOCanvasSprite)Init(parent, name, data, callback, parent.transform.position, CANVAS_SPRITE_CLASS);
		}

		public static CALVOZOCanvasSprite CreateCanvasSprite(GameObject parent, string name, UnityEngine.Object data, Vector3 position, Action<CALVOZOSprite> callback = null)
		{
            return (CALVOZOCanvasSprite)Init(parent, name, data, callback, position, CANVAS_SPRITE_CLASS);
		}

		private static CALVOZOSprite Init(GameObject parent, string name, UnityEngine.Object data, Action<CALVOZOSprite> callback, Vector3 position, string spriteClass)
		{
			if(parent.transform == null){
				Debug.LogError("ERRRROOOOOOOOOORRRRRRRRRRRR parent.transform = null!!!!!!!");
			}
            GameObject gameObject = new GameObject();
			// The object is parented first and its world position is assigned afterwards, so the
			// position argument is in world space whatever the parent's transform is.
			gameObject.transform.SetParent(parent.transform);
            gameObject.name      = name;

            // The renderer is added before the sprite component, because CALVOZOCanvasSprite.Init
            // fetches the Image. Adding an Image also gives the object the RectTransform that Init
            // reads.
            if(spriteClass == CANVAS_SPRITE_CLASS)
            {
                gameObject.AddComponent<UnityEngine.UI.Image>();
            }
            else
            {
                gameObject.AddComponent<SpriteRenderer>();
            }

			gameObject.transform.position = position;

            // When the new object is active in the hierarchy, AddComponent runs Awake before
            // sprite.Init, so CALVOZOScaledSprite already has its scale factor.
            CALVOZOSprite sprite = (CALVOZOSprite)gameObject.AddComponent(spriteClass);
			sprite.Init(data, callback);

			return sprite;
	    }
	}
}
