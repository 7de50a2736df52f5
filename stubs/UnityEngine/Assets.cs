// Stands in for the Unity engine's asset and storage classes: Texture, Texture2D, Sprite, Mesh, Material,
// AudioClip, TextAsset, WWW, PlayerPrefs and SystemInfo. Plain stand-ins: textures hold real pixels
// (decoded and encoded by the NuGet packages StbImageSharp and StbImageWriteSharp), WWW reads local
// files only (there is no network here), PlayerPrefs live in a file under Application.persistentDataPath.
// Nothing is rendered or played.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
	/// <summary>
	/// Pixel formats of a texture. The stand-in holds every texture as 8-bit RGBA whatever the format.
	/// </summary>
	public enum TextureFormat
	{
		RGBA32 = 4,
		ARGB32 = 5
	}

	/// <summary>
	/// What a pixel look-up outside the texture reads: Repeat wraps around (the default), Clamp takes the edge.
	/// </summary>
	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	/// <summary>
	/// Audio file types that WWW.GetAudioClip is told to expect.
	/// </summary>
	public enum AudioType
	{
		MPEG = 13
	}

	/// <summary>
	/// Base class of textures: size and wrap mode.
	/// </summary>
	public class Texture : Object
	{
		protected int _width;
		protected int _height;

		/// <summary>Width in pixels.</summary>
		public int width
		{
			get { return _width; }
		}

		/// <summary>Height in pixels.</summary>
		public int height
		{
			get { return _height; }
		}

		/// <summary>How look-ups outside the texture are answered.</summary>
		public TextureWrapMode wrapMode { get; set; }
	}

	/// <summary>
	/// A texture with real pixels, 8 bits a channel, RGBA. Row 0 is the bottom row, as in the engine;
	/// image files start at the top row, so rows are flipped when an image is loaded or encoded.
	/// </summary>
	public sealed class Texture2D : Texture
	{
		private byte[] _pixels;

		/// <summary>
		/// A blank (transparent black) texture of the given size.
		/// </summary>
		public Texture2D(int width, int height)
		{
			SetSize(width, height);
		}

		/// <summary>
		/// A blank texture of the given size. The format and mipmap flag change nothing here: pixels are
		/// always kept as 8-bit RGBA and no mipmaps are made.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		private void SetSize(int width, int height)
		{
			_width = width;
			_height = height;
			_pixels = new byte[width * height * 4];
		}

		// Byte offset of a pixel; coordinates outside the texture wrap or clamp by wrapMode, as the engine does.
		private int Offset(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp)
			{
				x = Math.Clamp(x, 0, _width - 1);
				y = Math.Clamp(y, 0, _height - 1);
			}
			else
			{
				x = ((x % _width) + _width) % _width;
				y = ((y % _height) + _height) % _height;
			}
			return (y * _width + x) * 4;
		}

		private static byte ToByte(float value)
		{
			return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
		}

		private Color ReadColor(int offset)
		{
			return new Color(_pixels[offset] / 255f, _pixels[offset + 1] / 255f, _pixels[offset + 2] / 255f, _pixels[offset + 3] / 255f);
		}

		private void WriteColor(int offset, Color color)
		{
			_pixels[offset] = ToByte(color.r);
			_pixels[offset + 1] = ToByte(color.g);
			_pixels[offset + 2] = ToByte(color.b);
			_pixels[offset + 3] = ToByte(color.a);
		}

		/// <summary>
		/// The colour of pixel (x, y), (0, 0) being the bottom left.
		/// </summary>
		public Color GetPixel(int x, int y)
		{
			return ReadColor(Offset(x, y));
		}

		/// <summary>
		/// Sets pixel (x, y); each channel is clamped to 0..1 and stored in 8 bits.
		/// </summary>
		public void SetPixel(int x, int y, Color color)
		{
			WriteColor(Offset(x, y), color);
		}

		/// <summary>
		/// All pixels, row by row from the bottom row up.
		/// </summary>
		public Color[] GetPixels()
		{
			Color[] colors = new Color[_width * _height];
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = ReadColor(i * 4);
			}
			return colors;
		}

		/// <summary>
		/// Sets all pixels from an array laid out as GetPixels gives it.
		/// </summary>
		public void SetPixels(Color[] colors)
		{
			for (int i = 0; i < colors.Length && i < _width * _height; i++)
			{
				WriteColor(i * 4, colors[i]);
			}
		}

		/// <summary>
		/// Would upload the pixels to the graphics card. There is none here: the pixels set are already the
		/// ones read.
		/// </summary>
		public void Apply()
		{
		}

		/// <summary>
		/// Decodes a PNG or JPEG image into this texture, which takes the image's size. Returns false, and
		/// leaves the texture as it was, when the data is not an image.
		/// </summary>
		public bool LoadImage(byte[] data)
		{
			ImageResult image;
			try
			{
				image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			}
			catch (Exception)
			{
				return false;
			}
			if (image == null) return false;

			SetSize(image.Width, image.Height);
			int rowBytes = _width * 4;
			for (int row = 0; row < _height; row++)
			{
				Buffer.BlockCopy(image.Data, row * rowBytes, _pixels, (_height - 1 - row) * rowBytes, rowBytes);
			}
			return true;
		}

		// The pixels top row first, as image files hold them.
		private byte[] TopDownPixels()
		{
			byte[] data = new byte[_pixels.Length];
			int rowBytes = _width * 4;
			for (int row = 0; row < _height; row++)
			{
				Buffer.BlockCopy(_pixels, (_height - 1 - row) * rowBytes, data, row * rowBytes, rowBytes);
			}
			return data;
		}

		/// <summary>
		/// The texture as a PNG file (RGBA).
		/// </summary>
		public byte[] EncodeToPNG()
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new ImageWriter().WritePng(TopDownPixels(), _width, _height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// The texture as a JPEG file (alpha is dropped), quality 1..100.
		/// </summary>
		public byte[] EncodeToJPG(int quality = 75)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				new ImageWriter().WriteJpg(TopDownPixels(), _width, _height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Copies the screen area <paramref name="source"/> into this texture at (destX, destY). Nothing is
		/// rendered here, so the screen is blank: the area's pixels become transparent black. The part that
		/// falls outside the texture is left out.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			int right = Math.Min(_width, destX + (int)source.width);
			int top = Math.Min(_height, destY + (int)source.height);
			for (int y = Math.Max(0, destY); y < top; y++)
			{
				for (int x = Math.Max(0, destX); x < right; x++)
				{
					Array.Clear(_pixels, (y * _width + x) * 4, 4);
				}
			}
		}
	}

	/// <summary>
	/// A rectangle of a texture shown as a sprite.
	/// </summary>
	public sealed class Sprite : Object
	{
		private Texture2D _texture;
		private Rect _rect;
		private Vector2 _pivot;
		private float _pixelsPerUnit;

		/// <summary>
		/// A sprite showing <paramref name="rect"/> of <paramref name="texture"/>. <paramref name="pivot"/> is
		/// relative to the rect (0.5, 0.5 is its centre); <paramref name="pixelsPerUnit"/> texture pixels make
		/// one world unit.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			Sprite sprite = new Sprite();
			sprite._texture = texture;
			sprite._rect = rect;
			sprite._pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
			sprite._pixelsPerUnit = pixelsPerUnit;
			return sprite;
		}

		/// <summary>The texture the sprite shows.</summary>
		public Texture2D texture
		{
			get { return _texture; }
		}

		/// <summary>The sprite's extent in its own space, in world units, around the pivot.</summary>
		public Bounds bounds
		{
			get
			{
				Vector3 center = new Vector3((_rect.width * 0.5f - _pivot.x) / _pixelsPerUnit, (_rect.height * 0.5f - _pivot.y) / _pixelsPerUnit, 0f);
				Vector3 size = new Vector3(_rect.width / _pixelsPerUnit, _rect.height / _pixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}
	}

	/// <summary>
	/// Mesh data: vertices, texture coordinates, triangles and the normals worked out from them.
	/// </summary>
	public sealed class Mesh : Object
	{
		private Vector3[] _vertices = new Vector3[0];
		private Vector3[] _normals = new Vector3[0];

		/// <summary>Vertex positions.</summary>
		public Vector3[] vertices
		{
			get { return _vertices; }
			set { _vertices = value; }
		}

		/// <summary>Texture coordinates, one per vertex.</summary>
		public Vector2[] uv { get; set; }

		/// <summary>Vertex indices, three a triangle.</summary>
		public int[] triangles { get; set; }

		/// <summary>
		/// Works out each vertex's normal as the normalised sum of the normals of the triangles that use it
		/// (clockwise triangles face the viewer, as in the engine).
		/// </summary>
		public void RecalculateNormals()
		{
			float[] sum = new float[_vertices.Length * 3];
			int[] tris = triangles ?? new int[0];
			for (int t = 0; t + 2 < tris.Length; t += 3)
			{
				Vector3 a = _vertices[tris[t]];
				Vector3 b = _vertices[tris[t + 1]];
				Vector3 c = _vertices[tris[t + 2]];
				float ux = b.x - a.x, uy = b.y - a.y, uz = b.z - a.z;
				float vx = c.x - a.x, vy = c.y - a.y, vz = c.z - a.z;
				float nx = uy * vz - uz * vy, ny = uz * vx - ux * vz, nz = ux * vy - uy * vx;
				for (int k = 0; k < 3; k++)
				{
					int i = tris[t + k] * 3;
					sum[i] += nx;
					sum[i + 1] += ny;
					sum[i + 2] += nz;
				}
			}
			_normals = new Vector3[_vertices.Length];
			for (int v = 0; v < _normals.Length; v++)
			{
				float x = sum[v * 3], y = sum[v * 3 + 1], z = sum[v * 3 + 2];
				float length = (float)Math.Sqrt(x * x + y * y + z * z);
				_normals[v] = length > 0f ? new Vector3(x / length, y / length, z / length) : new Vector3(0f, 0f, 0f);
			}
		}
	}

	/// <summary>
	/// A material: the texture a renderer draws with.
	/// </summary>
	public class Material : Object
	{
		/// <summary>A material with no texture (the engine stand-in's renderers make these).</summary>
		public Material()
		{
		}

		/// <summary>The main texture.</summary>
		public Texture mainTexture { get; set; }
	}

	/// <summary>
	/// A sound. Nothing plays here, so every clip is blank: it holds a name and no samples.
	/// </summary>
	public sealed class AudioClip : Object
	{
		/// <summary>Length in seconds; a blank clip has none.</summary>
		public float length
		{
			get { return 0f; }
		}
	}

	/// <summary>
	/// A text file asset.
	/// </summary>
	public class TextAsset : Object
	{
		private byte[] _bytes;

		/// <summary>An asset holding <paramref name="text"/>.</summary>
		public TextAsset(string text)
		{
			_bytes = Encoding.UTF8.GetBytes(text);
		}

		/// <summary>The file's text, read as UTF-8 (a byte order mark is left out).</summary>
		public string text
		{
			get { return new StreamReader(new MemoryStream(_bytes), Encoding.UTF8, true).ReadToEnd(); }
		}
	}

	/// <summary>
	/// Fetches a URL. Only file:// URLs can be read here (the file is read at once, so isDone is true
	/// straight away); a missing file, or any other URL, answers with an error and no data, as the engine
	/// does when it cannot reach the file or host.
	/// </summary>
	public sealed class WWW : IDisposable
	{
		private const string FILE_SCHEME = "file://";

		private string _url;
		private byte[] _bytes = new byte[0];
		private string _error;

		/// <summary>
		/// Starts (and here finishes) the request for <paramref name="url"/>.
		/// </summary>
		public WWW(string url)
		{
			_url = url;
			if (url.StartsWith(FILE_SCHEME, StringComparison.OrdinalIgnoreCase))
			{
				// "file:///" + an absolute path gives extra slashes; the path keeps one root.
				string path = url.Substring(FILE_SCHEME.Length).TrimStart('/');
				if (!Path.IsPathRooted(path)) path = "/" + path;

				if (File.Exists(path)) _bytes = File.ReadAllBytes(path);
				else _error = "Couldn't open file " + path;
			}
			else
			{
				_error = "Cannot connect to destination host";
			}
		}

		/// <summary>True once the request has finished; requests finish when made.</summary>
		public bool isDone
		{
			get { return true; }
		}

		/// <summary>Null on success, otherwise what went wrong.</summary>
		public string error
		{
			get { return _error; }
		}

		/// <summary>The data read (empty on error).</summary>
		public byte[] bytes
		{
			get { return _bytes; }
		}

		/// <summary>The data as UTF-8 text; a byte order mark stays in, as in the engine.</summary>
		public string text
		{
			get { return Encoding.UTF8.GetString(_bytes); }
		}

		/// <summary>A new readable texture decoded from the data (2 x 2 and blank when it is no image).</summary>
		public Texture2D texture
		{
			get
			{
				Texture2D result = new Texture2D(2, 2);
				result.LoadImage(_bytes);
				result.name = Path.GetFileNameWithoutExtension(_url);
				return result;
			}
		}

		/// <summary>A new texture decoded from the data. Readability is not kept track of here, so this is
		/// the same as texture.</summary>
		public Texture2D textureNonReadable
		{
			get { return texture; }
		}

		/// <summary>
		/// A blank clip named after the file that the URL names.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType)
		{
			AudioClip clip = new AudioClip();
			clip.name = Path.GetFileNameWithoutExtension(_url);
			return clip;
		}

		/// <summary>
		/// Lets go of the data read.
		/// </summary>
		public void Dispose()
		{
			_bytes = new byte[0];
		}

		/// <summary>
		/// Escapes a string for a URL as the engine does: UTF-8, a space becomes '+', control characters,
		/// non-ASCII bytes and the characters @&amp;;:&lt;&gt;=?"'/\!#%+$,{}|^[]` become %xx (lower case hex).
		/// </summary>
		public static string EscapeURL(string s)
		{
			const string FORBIDDEN = "@&;:<>=?\"'/\\!#%+$,{}|^[]`";
			StringBuilder result = new StringBuilder();
			foreach (byte b in Encoding.UTF8.GetBytes(s))
			{
				if (b == ' ') result.Append('+');
				else if (b < 32 || b > 126 || FORBIDDEN.IndexOf((char)b) >= 0) result.Append('%').Append(b.ToString("x2"));
				else result.Append((char)b);
			}
			return result.ToString();
		}
	}

	/// <summary>
	/// Small saved settings, kept in the file playerprefs.txt under Application.persistentDataPath, one
	/// setting a line: type ("int" or "string"), key and value, separated by tabs, with backslash, tab and
	/// line breaks escaped. The file is written on every set, and read again whenever
	/// Application.persistentDataPath has changed.
	/// </summary>
	public sealed class PlayerPrefs
	{
		private const string FILE_NAME = "playerprefs.txt";

		private static Dictionary<string, object> _values = new Dictionary<string, object>();
		private static string _folder;

		/// <summary>The int stored under key, or defaultValue when there is none.</summary>
		public static int GetInt(string key, int defaultValue)
		{
			object value;
			return Values().TryGetValue(key, out value) && value is int ? (int)value : defaultValue;
		}

		/// <summary>The string stored under key, or "" when there is none.</summary>
		public static string GetString(string key)
		{
			object value;
			return Values().TryGetValue(key, out value) && value is string ? (string)value : "";
		}

		/// <summary>Stores an int under key.</summary>
		public static void SetInt(string key, int value)
		{
			Values()[key] = value;
			Save();
		}

		/// <summary>Stores a string under key.</summary>
		public static void SetString(string key, string value)
		{
			Values()[key] = value;
			Save();
		}

		/// <summary>Writes all settings to the file.</summary>
		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, object> pair in Values())
			{
				string type = pair.Value is int ? "int" : "string";
				string value = pair.Value is int ? ((int)pair.Value).ToString(CultureInfo.InvariantCulture) : (string)pair.Value;
				lines.Add(type + "\t" + Escape(pair.Key) + "\t" + Escape(value));
			}
			Directory.CreateDirectory(_folder);
			File.WriteAllLines(Path.Combine(_folder, FILE_NAME), lines);
		}

		// The settings of the current data folder, read from its file the first time they are asked for.
		private static Dictionary<string, object> Values()
		{
			string folder = Application.persistentDataPath;
			if (folder == _folder) return _values;

			_folder = folder;
			_values = new Dictionary<string, object>();
			string path = Path.Combine(folder, FILE_NAME);
			if (!File.Exists(path)) return _values;

			foreach (string line in File.ReadAllLines(path))
			{
				string[] parts = line.Split('\t');
				if (parts.Length != 3) continue;
				string value = Unescape(parts[2]);
				if (parts[0] == "int") _values[Unescape(parts[1])] = int.Parse(value, CultureInfo.InvariantCulture);
				else _values[Unescape(parts[1])] = value;
			}
			return _values;
		}

		private static string Escape(string text)
		{
			return (text ?? "").Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
		}

		private static string Unescape(string text)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				if (text[i] == '\\' && i + 1 < text.Length)
				{
					i++;
					result.Append(text[i] == 't' ? '\t' : text[i] == 'n' ? '\n' : text[i] == 'r' ? '\r' : text[i]);
				}
				else
				{
					result.Append(text[i]);
				}
			}
			return result.ToString();
		}
	}

	/// <summary>
	/// Facts about the device. Fixed values that describe this stand-in.
	/// </summary>
	public sealed class SystemInfo
	{
		/// <summary>The device model: "Stand-in".</summary>
		public static string deviceModel
		{
			get { return "Stand-in"; }
		}

		/// <summary>Graphics memory in megabytes. There is no graphics card; 1024 is reported so the full-size
		/// assets are chosen.</summary>
		public static int graphicsMemorySize
		{
			get { return 1024; }
		}
	}
}
