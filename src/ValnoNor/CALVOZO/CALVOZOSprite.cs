using System;
using System.Collections;
using UnityEngine;

namespace ValnoNor.CALVOZO
{
	/// <summary>
	/// A sprite whose image is loaded from a file URL ("file:///..."). Once the load ends, the created callback gets
	/// the sprite, with LoadedSuccessfully telling whether the image came. Data is whatever the creator handed in
	/// (a pack asset, for instance).
	/// </summary>
	public class CALVOZOSprite : MonoBehaviour
	{
		protected UnityEngine.Object _data;
		protected Action<CALVOZOSprite> _callback;
		protected Texture2D _texture;
		protected Sprite _sprite;

		private string _assetName = string.Empty;
		private string _assetFileName = string.Empty;
		private bool _loadedSuccessfully = false;

		public virtual void Init(UnityEngine.Object data, Action<CALVOZOSprite> callback = null)
		{
			_data = data;
			_callback = callback;
		}

		public UnityEngine.Object Data
		{
			get { return _data; }
		}

		public Texture2D Texture
		{
			get { return _texture; }
		}

		/// <summary>
		/// The name the owner files the sprite under (a pack asset's assetName).
		/// </summary>
		public string AssetName
		{
			get { return _assetName; }
			set { _assetName = value; }
		}

		/// <summary>
		/// The URL of the image last loaded.
		/// </summary>
		public string AssetFileName
		{
			get { return _assetFileName; }
		}

		public bool LoadedSuccessfully
		{
			get { return _loadedSuccessfully; }
		}

		/// <summary>
		/// The image's size at the sprite's scale (zero before an image is loaded).
		/// </summary>
		public virtual Vector2 Size
		{
			get
			{
				if (_texture == null)
				{
					return Vector2.zero;
				}
				return new Vector2(_texture.width * transform.localScale.x, _texture.height * transform.localScale.y);
			}
		}

		/// <summary>
		/// Loads the image at a full URL (e.g. "file:///" + path).
		/// </summary>
		public void LoadImage(string url)
		{
			_assetFileName = url;
			StartCoroutine(DoLoadImage(url, false));
		}

		/// <summary>
		/// Loads the image at a full URL into a texture whose pixels can be read (GetPixel).
		/// </summary>
		public void LoadReadableImage(string url)
		{
			_assetFileName = url;
			StartCoroutine(DoLoadImage(url, true));
		}

		private IEnumerator DoLoadImage(string url, bool readable)
		{
			WWW www = new WWW(url);
			yield return www;

			_loadedSuccessfully = string.IsNullOrEmpty(www.error) && www.bytes.Length > 0;
			if (_loadedSuccessfully)
			{
				_texture = readable ? www.texture : www.textureNonReadable;
				_texture.wrapMode = TextureWrapMode.Clamp;
				MakeTexture();
			}
			else
			{
				Debug.LogError("ERROR LOADING IMAGE " + url + ": " + www.error);
			}
			www.Dispose();

			if (_callback != null)
			{
				_callback(this);
			}
		}

		/// <summary>
		/// Shows the loaded texture: on the object's SpriteRenderer, when it has one, as a sprite centred on the object,
		/// one pixel a unit.
		/// </summary>
		protected virtual void MakeTexture()
		{
			SpriteRenderer[] renderers = gameObject.GetComponents<SpriteRenderer>();
			if (renderers.Length > 0)
			{
				_sprite = Sprite.Create(_texture, new Rect(0, 0, _texture.width, _texture.height), new Vector2(0.5f, 0.5f), 1);
				renderers[0].sprite = _sprite;
			}
		}

		protected virtual void OnDestroy()
		{
			_callback = null;
			_data = null;
			_texture = null;
			_sprite = null;
		}
	}
}
