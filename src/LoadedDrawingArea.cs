/*
 * Paints onto a loaded image with a tinted brush stamp. LoadImage downloads the file, keeps a copy
 * of its pixels, shows it as a sprite and scales it by tk2d platform, then reports through the
 * callback. SetTexture and SetColour build the brush from a texture's blue channel and the chosen
 * colour. Update maps the pointer into texture pixels and fills gaps between frames with unit-step
 * points. DoDraw stamps the queued points every _drawSpeed seconds. In glitter mode, random
 * glitter stamps are dropped near the pointer instead.
 */
using UnityEngine;
using System.Collections;
using ValnoNor.Utils;
using ValnoNor.Sound;
using System.Collections.Generic;

public class LoadedDrawingArea : MonoBehaviour {
	private float _drawSpeed = 0.05f;

	private Texture2D drawTexture;
	/// <summary>
	/// Brush stamp indexed [x, y]. twid and thgt are its size, and txmin and tymin are minus half
	/// of it, so stamps centre on the pointer.
	/// </summary>
	private Color[,] drawText;

	private int txmin;
	private int tymin;
	private int twid;
	private int thgt;

	private Texture2D _texture;
	private System.Action<bool> _callback;
	private Sprite _sprite;
	
	private bool _drawing = false;

	private ArrayList _drawPoints = new ArrayList ();

	private SpriteRenderer _back;

	private bool _enabled = true;

	private float _drawCount;
	/// <summary>
	/// An lx of -100000 means there is no previous point to join the stroke from.
	/// </summary>
	private int lx;
	private int ly;

	/// <summary>
	/// Pixels of the image as first loaded. resetArea reuses their alpha, and PlaceGlitter uses its
	/// size as bounds.
	/// </summary>
	private Color[,] originalTex;

	private float _sndTime;

	private void Start () {
	}


	public void LoadImage(string filePath, System.Action<bool> callback, bool loadFromLocalFileSystem = true) {
		_callback = callback;
		if (loadFromLocalFileSystem) {
			filePath = "file://" + filePath;
		}
		StartCoroutine(DoLoadImage(filePath, callback));
	}

	public void LoadBytes(System.Byte[] bytes, System.Action<bool> callback) {
		_callback = callback;
		// Only decodes the bytes and reports the result. Unlike DoLoadImage, it does not build the
		// sprite or originalTex.
		_texture = new Texture2D(1,1, TextureFormat.RGBA32, false);
		bool loaded = _texture.LoadImage (bytes);
		DoCallback (loaded);
	}

	IEnumerator DoLoadImage(string filePath, System.Action<bool> callback) {
		_callback = callback;
		WWW www = new WWW(filePath);
		yield return www;
		if (www.isDone) {
			// An empty download counts as a failure and reports false without changing the image.
			if (www.bytes.Length == 0) {
				Debug.LogError ("ERROR LOADING FILE " + www.error);
				DoCallback(false);
			} else {
				_callback = callback;
				_texture = www.texture;
				originalTex = new Color[_texture.width, _texture.height];
				for (int y = 0; y < _texture.height; y++) {
					for (int x = 0; x < _texture.width; x++) {
						originalTex[x, y] = _texture.GetPixel (x, y);
					}
				}
				_sprite = Sprite.Create (_texture, new Rect (0,0,_texture.width, _texture.height), new Vector2 (0.5f, 0.5f), 1.0f);
				GetComponent<SpriteRenderer>().sprite = _sprite;
				float _scaler = 1.0f;
				// The scale depends on the tk2d platform: 0.5 for 2x, 0.25 for 4x and 1 otherwise.
				switch(tk2dSystem.CurrentPlatform) {
					case "2x":
						_scaler = 0.5f;
						break;
					case "4x":
						_scaler = 0.25f;
						break;
					default:
						_scaler = 1.0f;
						break;
				}
				Vector3 rescaled = transform.localScale;
				rescaled.x = _scaler;
				rescaled.y = _scaler;
				transform.localScale = rescaled;
				DoCallback (true);
			}
		}
		www.Dispose ();
		www = null;
	}

	private void DoCallback(bool success) {
		if (_callback != null) {
			_callback(success);
		}
	}
	private Color brushCol = Color.red;
	private int _toolType = -1;
	private bool _erasing = false;

	private bool _glitter = false;
	private float glitterRate = 0.05f;
	private int glitterRadius = 15;
	private Color glitterColour = Color.white;
	private Color[][,] glitterTex;
	private Color[][,] origGlitterTex;
	private float glitterCount = 0;

	public void AddGlitter(Texture2D[] gtex) {
		glitterTex = new Color[gtex.Length][,];
		origGlitterTex = new Color[gtex.Length][,];
		for (int t = 0; t < gtex.Length; t++) {
			Texture2D tex = gtex [t];
			glitterTex [t] = new Color[tex.width, tex.height];
			origGlitterTex [t] = new Color[tex.width, tex.height];
			for (int y = 0; y < tex.height; y++) {
				for (int x = 0; x < tex.width; x++) {
					Color c = tex.GetPixel (x, y);
					glitterTex [t] [x, y] = c;
					origGlitterTex [t] [x, y] = c;
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds each glitter from the untouched copy and keeps its alpha, so recolouring twice does
	/// not compound.
	/// </summary>
	public void ColourGlitter(Color col) {
		for (int t = 0; t < glitterTex.Length; t++) {
			int twid = glitterTex [t].GetLength (0);
			int thgt = glitterTex [t].GetLength (1);
		
			for (int x = 0; x < twid; x++) {
				for (int y = 0; y < thgt; y++) {
					Color c = origGlitterTex [t] [x, y];
					glitterTex [t] [x, y] = new Color (col.r, col.g, col.b, c.a);
				}
			}
		}
	}

	public void SetGlitter(bool val) {
		_glitter = val;
	}

	/// <summary>
	/// Any change also drops the current stroke and queued points, so the next stroke starts fresh.
	/// </summary>
	public void SetEnabled(bool val) {
		_enabled = val;
		_drawing = false;
		lx = -100000;
		_drawPoints.Clear ();
	}

	public void SetColour(Color col) {
		brushCol = col;
		SetBrush (col, drawTexture);
	}

	public void SetTool(int toolType) {
		_toolType = toolType;
	}

	/// <summary>
	/// Changing the brush texture turns glitter mode off, so SetGlitter(true) has to follow it.
	/// </summary>
	public void SetTexture(Texture2D tex, bool erase = false) {
		drawTexture = tex;
		SetBrush (brushCol, drawTexture);
		_erasing = erase;
		_glitter = false;
	}

	public void SetBrush(Color col, Texture2D tex) {
		drawText = new Color[tex.width, tex.height];
		for (int y = 0; y < tex.height; y++) {
			for (int x = 0; x < tex.width; x++) {
				Color c = tex.GetPixel (x, y);
				float a = 1.0f;
				// Brush alpha is the source pixel's blue times 0.4, so a blue of 1 gives 0.4 and
				// pixels with zero blue are never stamped.
				a = c.b * 0.4f;
				Color tmp = new Color (col.r, col.g, col.b, a);
				drawText [x, y] = tmp;
			}
		}
		txmin = -tex.width /2;
		tymin = -tex.height /2;
		twid = tex.width;
		thgt = tex.height;
	}

	public void resetArea() {
		if (_texture != null) {
			for (int y = 0; y < _texture.height; y++) {
				for (int x = 0; x < _texture.width; x++) {
					_texture.SetPixel(x, y, Color.white);
					// The second call overwrites the first, so each pixel becomes white with its
					// original alpha and transparent areas stay unpainted.
					_texture.SetPixel(x, y, new Color(1,1,1,originalTex[x,y].a));
				}
			}	
			_texture.Apply ();
		}
	}
	
	private float ZoomPoint(float pt) {
		// Divides by defaultZoom over the current zoom factor. With defaultZoom 2 and factor 1, a
		// point of 10 becomes 5.
		return pt / (ValnoNor.Cam.SB_GameCamera.defaultZoom / tk2dCamera.Instance.ZoomFactor);
	}
	
	public void StopDrawing() {
		_drawing = false;
	}


	// Update is called once per frame
	void Update () {
		if (_enabled) {
			if (Input.GetMouseButtonDown (0)) {
				_drawing = true;
			} else if (Input.GetMouseButtonUp (0)) {
				_drawPoints.Clear ();
				_drawing = false;
				lx = -100000;
			}
			
			if (_drawing) {
				Vector3 mp = Camera.main.ScreenToWorldPoint (Input.mousePosition);
				// Converts world space to texture pixels: subtract position, undo scale, then
				// shift the origin from the centre to the bottom-left corner.
				mp.x -= transform.position.x;
				mp.y -= transform.position.y;
				mp = new Vector3 (mp.x / transform.localScale.x, mp.y / transform.localScale.y, 0);
				mp.x += _texture.width / 2;
				mp.y += _texture.height / 2;
				// Adding txmin and tymin makes the pointer pixel the brush centre. With a 512-wide
				// texture at scale 0.5 and world x 10: 20, then 276, and a 32-wide brush starts at
				// 260.
				mp.x = (int)mp.x + txmin;
				mp.y = (int)mp.y + tymin;
				if (_glitter) {
					glitterCount -= Time.deltaTime;
					// Glitter places at most one stamp per glitterRate seconds and does not join
					// points between frames.
					if (glitterCount <= 0) {
						glitterCount = glitterRate;
						PlaceGlitter (mp);
						PlaySnd("Glitter");
					}
				} else {
					// Fills the gap from the last point in unit steps so fast moves leave no
					// holes. From (0,0) to (3,4), points are added every (0.6, 0.8) until reaching
					// (3,4).
					if (lx != -100000) {
						float lmx = lx;
						float lmy = ly;
						float dx = mp.x - lmx;
						float dy = mp.y - lmy;
						float dist = Mathf.Sqrt (dx * dx + dy * dy);
						while (dist >= 1.0f) {
							float nx = dx / dist;
							float ny = dy / dist;
							lmx += nx;
							lmy += ny;
							_drawPoints.Add (new Vector3 (lmx, lmy));
							dx = mp.x - lmx;
							dy = mp.y - lmy;
							dist = Mathf.Sqrt (dx * dx + dy * dy);
						}
						ColourAudio ();
					}
					lx = (int)mp.x;
					ly = (int)mp.y;
					_drawPoints.Add (mp);
					_drawCount -= Time.deltaTime;
					// Points accumulate and are stamped together every _drawSpeed seconds.
					if (_drawCount <= 0) {
						_drawCount = _drawSpeed;
						DoDraw ();
					}
				}
			}
		}
	}

	void ColourAudio() {
	}


	void PlaceGlitter(Vector3 gpos) {
		int randGlitter = Random.Range (0, glitterTex.GetLength (0));
		
		// Integer Random.Range excludes its upper bound, so with the default radius the offset
		// runs from -15 to 14 on each axis.
		int tx = (int)gpos.x - glitterRadius + Random.Range (0, glitterRadius * 2);
		int ty = (int)gpos.y - glitterRadius + Random.Range (0, glitterRadius * 2);
		
		int twid = glitterTex[randGlitter].GetLength (0);
		int thgt = glitterTex [randGlitter].GetLength (1);
		
		for (int x = 0; x < twid; x++) {
			for (int y = 0; y < thgt; y++) {
				if (tx+x >= 0 && ty+y >= 0 && tx + x < originalTex.GetLength (0) && ty+y < originalTex.GetLength (1) && glitterTex [randGlitter] [x,y].a > 0) {
					Color bcol = _texture.GetPixel(tx+x, ty+y);
					
					if (bcol.a > 0) {
						Color dcol = glitterTex [randGlitter] [x, y];
						// Each channel is glitterColour minus the glitter pixel's distance from 1,
						// so a white glitterColour keeps the glitter pixel's colour.
						dcol = new Color (glitterColour.r - (1.0f - dcol.r), glitterColour.g - (1.0f - dcol.g),
						                 glitterColour.b - (1.0f - dcol.b), dcol.a); 
						float odCol = 1.0f - dcol.a;
						Color nCol = new Color (odCol * bcol.r + dcol.a * dcol.r, odCol * bcol.g + dcol.a * dcol.g, odCol * bcol.b + dcol.a * dcol.b, 1);
						_texture.SetPixel (tx + x, ty + y, nCol);
					}
				}
			}
		}
		_texture.Apply ();
	}

	private void DoDraw() {
		while (_drawPoints.Count > 0) {
			Vector3 drpt = (Vector3)_drawPoints[0];
			int tx = (int)drpt.x;
			int ty = (int)drpt.y;
			
			for (int x = 0; x < twid; x++) {
				for (int y = 0; y < thgt; y++) {
					// Only pixels inside the texture, under a brush pixel with alpha above zero,
					// and not transparent in the image are touched. Transparent parts of the image
					// never take paint.
					if (tx+x >= 0 && ty+y >= 0 && tx + x < _texture.width && ty+y < _texture.height && drawText[x,y].a > 0) {
						Color bcol = _texture.GetPixel(tx+x, ty+y);
						
						if (bcol.a > 0) {
							Color dcol = drawText [x, y];
							// Erasing blends toward white with the same brush alpha, instead of
							// toward the brush colour.
							if (_erasing) {
								float odCol = 1.0f - dcol.a;
								Color wCol = Color.white;
								if (dcol.a < 1.0f) {
									Color nCol = new Color (odCol * bcol.r + dcol.a * wCol.r, odCol * bcol.g + dcol.a * wCol.g, odCol * bcol.b + dcol.a * wCol.b, 1);
									_texture.SetPixel (tx + x, ty + y, nCol);
								} else {
									_texture.SetPixel (tx + x, ty + y, wCol);
								}
							} else {
								if (dcol.a < 1.0f) {
									float odCol = 1.0f - dcol.a;
									Color nCol = new Color (odCol * bcol.r + dcol.a * dcol.r, odCol * bcol.g + dcol.a * dcol.g, odCol * bcol.b + dcol.a * dcol.b, 1);

									_texture.SetPixel (tx + x, ty + y, nCol);
								} else {
									_texture.SetPixel (tx + x, ty + y, dcol);
								}
							}
						}
					}
				}
			}
			_drawPoints.Remove(drpt);
		}
		// A single Apply uploads every point stamped in this batch.
		_texture.Apply ();
	}

	public void FreeMem() {
		Resources.UnloadAsset (_texture);
	}

	void OnDestroy() {
		drawTexture = null;
		drawText = null;
		_texture = null;
		_back = null;
		_drawPoints.Clear ();
		_drawPoints = null;
		originalTex = null;
		glitterTex = null;
		originalTex = null;
		glitterTex = null;
		origGlitterTex = null;
	}

	public void PlaySnd(string name) {
		SB_SoundManager.instance.PlaySound ("Audio/SFX/Games/DrawingBadge/Snd" + name, 1.0f);
	}
}
