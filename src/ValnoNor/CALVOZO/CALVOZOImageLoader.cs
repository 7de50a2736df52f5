/*
 * Loads an image into a Texture2D, either from a path or URL through a WWW coroutine or
 * synchronously from bytes, and reports success as a bool to the callback. LoadImage produces a
 * texture that cannot be read from script, while LoadReadableImage produces a readable one. All
 * loads share one _callback field, and each coroutine stores its own callback again before it
 * reports success.
 */
using UnityEngine;
using System.Collections;
using System;

namespace ValnoNor.CALVOZO
{
	public class CALVOZOImageLoader : MonoBehaviour
	{
        private Action<bool> _callback;
        private Texture2D _texture;

        public Texture2D Texture{
            get{ return _texture; }
        }

        public void LoadImage(string filePath, Action<bool> callback, bool loadFromLocalFileSystem = true)
		{
			_callback = callback;

			if(loadFromLocalFileSystem){
				filePath = "file://" + filePath;
			}

			StartCoroutine(DoLoadImage(filePath ,callback));
	    }

		public void LoadReadableImage(string filePath, Action<bool> callback, bool loadFromLocalFileSystem = true)
		{
			_callback = callback;

			if(loadFromLocalFileSystem){
				filePath = "file://" + filePath;
			}
			
			StartCoroutine(DoLoadReadableImage(filePath, callback));
	    }

        /// <summary>
        /// Loads the bytes.
        /// </summary>
        /// <param name="bytes">Bytes.</param>
        /// <param name="callback">Callback.</param>
        public void LoadBytes(byte[] bytes, Action<bool> callback)
		{
			_callback = callback;

            // The 1x1 size is a placeholder; LoadImage resizes the texture to the image. The
            // callback reports what LoadImage returned.
            _texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            _texture.wrapMode = TextureWrapMode.Clamp;
            bool loaded = _texture.LoadImage(bytes);

            DoCallback(loaded);
        }

		private IEnumerator DoLoadImage(string filePath, Action<bool> callback)
		{
			_callback = callback;

			// This runs as a coroutine on this component, so it stops if the component's object is
			// destroyed or deactivated.
			WWW www = new WWW(filePath);
			yield return www;
			 
			if(www.isDone)
			{
				// An empty response counts as failure and is logged with the WWW error text.
				if(www.bytes.Length == 0){
					Debug.LogError("ERROR LOADING FILE " + www.error);
					DoCallback(false);
				}else{
					_callback = callback;
					// This texture is not readable from script, so GetPixel-based hit tests need
					// LoadReadableImage instead.
					_texture = www.textureNonReadable;
					_texture.wrapMode = TextureWrapMode.Clamp;
					DoCallback(true);
				}
			}
            // The WWW object is disposed on both paths, after the texture has been taken from it.
            www.Dispose();
            www = null;
		}

        private IEnumerator DoLoadReadableImage(string filePath, Action<bool> callback)
		{
			_callback = callback;
				
			WWW www = new WWW(filePath);
			yield return www;
			
			if(www.isDone)
			{
				if(www.bytes.Length == 0){
					Debug.LogError("ERROR LOADING FILE " + www.error);
	               	DoCallback(false);
				}else{
					_callback = callback;
					_texture = www.texture;
					_texture.wrapMode = TextureWrapMode.Clamp;
					DoCallback(true);
				}
			}
            www.Dispose();
            www = null;
		}

		private void DoCallback(bool success){
			if(_callback != null){
				_callback(success);
			}
		}

        void OnDestroy()
        {
            _callback = null;
            _texture = null;
        }
	}
}
