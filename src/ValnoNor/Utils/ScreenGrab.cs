using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ValnoNor.Utils
{
	public class ScreenGrab
	{
		/// <summary>
		/// Raised once by CopyPixelsIntoMesh after each capture asked with callback true, with the new texture.
		/// </summary>
		public static event Action<UnityEngine.Texture2D> OnPixelsCopied; 


		/// <summary>
		/// Must run as a coroutine, because ReadPixels only sees the finished frame after
		/// WaitForEndOfFrame. portion is in screen pixels and its size is truncated to int. The
		/// caller receives a new texture on every call.
		/// </summary>
		public static IEnumerator CopyPixelsFromScreen(Action<UnityEngine.Texture2D> callbackHandler, Rect portion, int destinationX = 0, int destinationY = 0, TextureFormat textureFormat = TextureFormat.ARGB32)
		{
			// Wait until the visual frame has been drawn
			yield return new WaitForEndOfFrame();
			// Create a texture exactly the size of the portion of the screen
			Texture2D tex = new Texture2D((int)portion.width, (int)portion.height, textureFormat, false);
			// Read the pixels in the Rect starting at 0,0 and write them to the texture
			tex.ReadPixels(portion, destinationX, destinationY, false);
			// Actually upload the changed pixels to the graphics card
			tex.Apply();

			callbackHandler(tex);
		}


		// Used with a callback (event version)
		public static IEnumerator CopyPixelsIntoMesh(Rect portion, GameObject destinationMesh = null, int destinationX = 0, int destinationY = 0, TextureFormat textureFormat = TextureFormat.ARGB32, bool callback = false)
		{
			// Wait until the visual frame has been drawn
			yield return new WaitForEndOfFrame();
			// Create a texture exactly the size of the portion of the screen
			Texture2D tex = new Texture2D((int)portion.width, (int)portion.height, textureFormat, false);
			// Read the pixels in the Rect starting at 0,0 and write them to the texture
			tex.ReadPixels(portion, destinationX, destinationY, false);
			// Actually upload the changed pixels to the graphics card
			tex.Apply();

			if (destinationMesh != null) {
				if (destinationMesh.renderer == null)
					throw new NullReferenceException("ScreenGrab.CopyPixelsIntoMesh() :: Error - No renderer found on destinationMesh");
				// Assigning through sharedMaterial changes every renderer that uses this material.
				destinationMesh.renderer.sharedMaterial.mainTexture = tex;				
			}

			if (callback && OnPixelsCopied != null) 
				OnPixelsCopied(tex);
		}

		/// <summary>
		/// Gets the rect in screen space from a renderer component GameObject
		/// </summary>
		/// <returns>The world game object rect.</returns>
		public static Rect GetWorldGameObjectRect(GameObject g, tk2dCamera cam = null)
		{
			// Throws when the object has no renderer, since its bounds are needed.
			if (g.renderer == null) {
				throw new NullReferenceException("ScreenGrab.GetWorldGameObjectRect() :: Error - No renderer found on GameObject");
			}
		
			//Get the extents of the GameObject (in world space)
            Bounds bounds = g.renderer.bounds;
            Vector3 objExtents = bounds.extents;

			if (cam == null) {
				cam = tk2dCamera.Instance;
			}

            //Convert to screen space (equivalent to mouse coordinates)
            Vector3 objScreenPos = cam.camera.WorldToScreenPoint(g.transform.position);
            // Converts from the camera's native resolution to real screen pixels. A 1024-wide
            // native camera on a 2048-wide screen gives 2.
            float screenAspectRatioXX = (float)Screen.width / (float)cam.nativeResolutionWidth;
            float screenAspectRatioYY = (float)Screen.height / (float)cam.nativeResolutionHeight;
            // extents are half-sizes, hence the doubling.
            float objWidth = objExtents.x * 2 * cam.ZoomFactor * screenAspectRatioXX;
            float objHeight = objExtents.y * 2 * cam.ZoomFactor * screenAspectRatioYY;
				
			//Return the rectangle in screen space
			return new Rect((float)(objScreenPos.x - (objWidth * 0.5)), 
                            (float)(objScreenPos.y - (objHeight * 0.5)), 
                            objWidth, 
                            objHeight);
		}
	}
}
