/*
 * Runs a colouring page. On start it builds file paths from _filename and picks low-memory brush
 * textures on small screens, low graphics memory or the "1x" platform. It also wires the tool and
 * colour swatches from the scene hierarchy and asks LoadedDrawingArea to load the saved fill
 * image. The load callback then picks tool 1 and colour 1 and enables drawing. Each frame, taps
 * are hit-tested against swatch colliders, and an integer game state gates the tick button, pause
 * and the colour menu. On tick the fill is saved, along with a flattened copy that has the line
 * art composited on top.
 */
using System.Collections;
using UnityEngine;
using ValnoNor.Scenes;
using ValnoNor.Controls;
using ValnoNor.Cam;
using ValnoNor.CALVOZO;
using ValnoNor.Games.Colouring;
using ValnoNor.Utils;
using ValnoNor.Sound;
using ValnoNor.Data;

public class DrawingScene : SB_GameScene {

	/// <summary>
	/// Must hold the page name before Start runs, because all four file paths are built from it.
	/// </summary>
	protected string _filename = string.Empty;
	private string _filePath = string.Empty;
	private string _linePath = string.Empty;
	private string _thumbPath = string.Empty;
	private string _editorPath = string.Empty;

	protected override void Start() {

		// Each page uses four paths under colourin: the painted fill, a c_ prefixed thumbnail, the
		// line art, and the flattened image that SaveDrawing writes.
		_filePath = ValnoNor.InAppPurchasing.Shop.SB_ShopUtils.GetLocalAssetDirectoryPath () + "/colourin/" + _filename + "_fill.png";
		_thumbPath = ValnoNor.InAppPurchasing.Shop.SB_ShopUtils.GetLocalAssetDirectoryPath () + "/colourin/c_" + _filename + ".png";		
		_linePath = ValnoNor.InAppPurchasing.Shop.SB_ShopUtils.GetLocalAssetDirectoryPath () + "/colourin/" + _filename + "_lines.png";
		_editorPath = ValnoNor.InAppPurchasing.Shop.SB_ShopUtils.GetLocalAssetDirectoryPath () + "/colourin/" + _filename + ".png";
		// Any one of these three checks makes ToolSelection use lowTextures instead of textures.
		// lowMem is only ever set to true in this class.
		if (Screen.width < 980) {
			lowMem = true;
		} 
		if (SystemInfo.graphicsMemorySize <= 128) {
			lowMem = true;
		}
		if (tk2dSystem.CurrentPlatform == "1x") {
			lowMem = true;
		}
		base.Start();

		_colourPicker = transform.Find ("Game/Menu").gameObject;

		// Takes the first _maxTools children of Game/Tools in order. Child order therefore fixes
		// the tool indices, and the textures and lowTextures arrays must follow the same order.
		for (int i = 0; i < _maxTools; i++) {
			_tools.Add (transform.Find ("Game/Tools").gameObject.transform.GetChild (i).gameObject);
		}

		_drawingArea = transform.Find ("Game/Drawing/DrawAreas/DrawingArea1/DrawingArea").gameObject.GetComponent<LoadedDrawingArea>();
		// If no fill file exists, OnImageLoaderCallback is not reached from here. No glitter, tool
		// or colour is set up and DrawingEnabled(true) is not called.
		if (System.IO.File.Exists (_filePath)) {
			_drawingArea.LoadImage(_filePath, OnImageLoaderCallback);
		}
        
		// The line art is a separate scaled sprite under the drawing area's parent. OnLinesLoaded
		// raises its sorting order so it draws above the fill.
		_lines = CALVOZOSpriteMaker.CreateScaledSprite(_drawingArea.transform.parent.gameObject, "Lines", OnLinesLoaded);

		if (System.IO.File.Exists (_linePath)) {
			_lines.LoadReadableImage("file:///" + _linePath);
			Debug.LogError ("LOADING LINES " + _linePath);
		}

		// Index 0 is the white eraser entry. Each index must match the child of Game/Colours at
		// the same position, since the loop below tints those children by index.
		_maxColours = 12;
		_colours.Add (new Color (1, 1, 1)); // eraser
		_colours.Add (new Color (0.94509804f, 0.85490197f, 0.7490196f));	// skin
		_colours.Add (new Color (0.94509804249999997f, 0.54509806630000005f, 0.2235294133f));		// orange
		_colours.Add (new Color (0.972549f, 0.74509805439999996f, 0.1176470593f));		// sand
		_colours.Add (new Color (0.38823530080000001f, 0.16470588560000001f, 0.58039216640000002f));		// purple
		_colours.Add (new Color (0.85098040100000003f, 0.0f, 0.22745098270000001f));				// red
		_colours.Add (new Color (0.61176472900000003f, 0.37254902719999999f,0.17254902420000001f)); // brown
		_colours.Add (new Color (0.090196080599999997f, 0.40392157439999999f,0.2f));				// khaki
		_colours.Add (new Color (0.17647059260000001f,0.67450982330000003f,0.31372550130000003f));	// leaf
		_colours.Add (new Color (0.26666668059999998f, 0.34901961679999999f,0.66274511810000001f));	// ocean
		_colours.Add (new Color (0.239215675f,0.66274511810000001f,0.93725490569999998f));			// sky
		_colours.Add (new Color (0, 0, 0));			// black

		// Both the swatch and its Select highlight take the colour. ColourSelection later shows or
		// hides the highlight.
		for (int i = 0; i < _maxColours; i++) {
			GameObject colourObj = transform.Find ("Game/Colours").gameObject.transform.GetChild (i).gameObject;
			_colourHits.Add (colourObj);
			var img = colourObj.transform.Find("Colour").gameObject.GetComponent<tk2dBaseSprite>();
			img.color = (Color)_colours [i];
			var selimg = colourObj.transform.Find("Select").gameObject.GetComponent<tk2dBaseSprite>();
			selimg.color = (Color)_colours [i];
		}

		_tickBtn = transform.Find("TickBtn").gameObject.GetComponent<SB_Button>();
		_menuBtn = transform.Find("ColourMenuBtn").gameObject.GetComponent<SB_Button>();
		_closeMenuBtn = _colourPicker.transform.Find("Back/TickBtn").gameObject.GetComponent<SB_Button>();
	}

	#region INIT
	private const int GSTATE_IDLE = 0;
	private const int GSTATE_DRAWING = 1;
	private const int GSTATE_MENU_ON = 2;
	private const int GSTATE_MENU = 3;
	private const int GSTATE_MENU_OFF = 4;
	private const int GSTATE_CLOSE = 5;
	private const int GSTATE_PAUSE = 6;

	/// <summary>
	/// Starts in GSTATE_DRAWING, so the tick button works before any menu transition has happened.
	/// </summary>
	private int _gameState = GSTATE_DRAWING;

	protected int _lastPage = 0;

	/// <summary>
	/// Game state saved by Pause and restored by Unpause.
	/// </summary>
	private int _pauseState = 0;

	private int _selectedColour = 0;
	private int _selectedTool = 0;

	private GameObject _colourPicker;

	private ArrayList _tools = new ArrayList();
	private int _maxTools = 4;

	private ArrayList _colours = new ArrayList();
	private ArrayList _colourHits = new ArrayList();
	private int _maxColours = 12;

	public Texture2D[] textures;
	public Texture2D[] lowTextures;
	public Texture2D[] glitter;
	private bool lowMem = false;

	private void OnLinesLoaded(CALVOZOSprite spr) {
		Debug.LogError ("LOADED LINES " + _linePath);
		_lines.gameObject.GetComponent<SpriteRenderer> ().sortingOrder = 20;
	}

	/// <summary>
	/// Runs whatever the success flag says. It sets up glitter, selects tool 1 and colour 1, and
	/// enables drawing.
	/// </summary>
	private void OnImageLoaderCallback(bool success) {
		_drawingArea.AddGlitter (glitter);
		ToolSelection (1);
		ColourSelection (1);
		DrawingEnabled (true);
	}

	#endregion INIT

	#region MENU_DRAWING
	private LoadedDrawingArea _drawingArea;

	private CALVOZOScaledSprite _lines;

	protected bool _startedDrawing = false;

	protected float _encouragementPrompt = 2.0f;

	protected SB_Button _tickBtn;
	protected SB_Button _menuBtn;
	protected SB_Button _closeMenuBtn;

	private bool _drawingEnabled = false;

	/// <summary>
	/// The guard skips repeat calls, so the area's SetEnabled, which also drops any stroke in
	/// progress, runs only on a real change.
	/// </summary>
	public void DrawingEnabled(bool val) {
		if (_drawingEnabled == val) {
			return;
		}
		_drawingEnabled = val;
		_drawingArea.SetEnabled (val);
	}

	/// <summary>
	/// Drawing is switched off before the menu opens. GSTATE_MENU_ON covers the opening animation,
	/// and drawing comes back through MenuRemoved and SetDrawingState.
	/// </summary>
	private void MenuPress() {
		DrawingEnabled (false);
		_gameState = GSTATE_MENU_ON;
		Animator anim = _colourPicker.GetComponent<Animator> ();
		anim.Play ("AnimOn");
	}

	private void MenuClose() {
		_gameState = GSTATE_MENU_OFF;
		Animator anim = _colourPicker.GetComponent<Animator> ();
		anim.Play ("AnimOff");
	}

	public void MenuRemoved() {
		SetDrawingState ();
	}

	private void SetToolColours() {
		for(int i = 0; i < _tools.Count; i++) {
			GameObject _tool = (GameObject) _tools[i];
			_tool.transform.Find("Colour").gameObject.GetComponent<tk2dSprite>().color = (Color) _colours[_selectedColour];
			// Every tool shows the selected colour, and its Select outline gets a fixed RGB value.
			// When colour 0, the white eraser, is chosen, the tools show black instead.
			_tool.transform.Find("Select").gameObject.GetComponent<tk2dSprite>().color = new Color(0x2e /255.0f,0x3a /255.0f,0x71 /255.0f);
			if (_selectedColour == 0) {
				_tool.transform.Find("Colour").gameObject.GetComponent<tk2dSprite>().color = Color.black;
			}
		}	
	}

	private void SetDrawingState() {
		_closeMenuBtn.isActive = false;
		_menuBtn.isActive = true;
		_tickBtn.isActive = true;
		_menuBtn.gameObject.SetActive (true);
		_tickBtn.gameObject.SetActive (true);
		_gameState = GSTATE_DRAWING;
		DrawingEnabled (true);
	}

	private void SetMenuState() {
		_closeMenuBtn.isActive = true;
		_menuBtn.isActive = false;
		_tickBtn.isActive = false;
		_menuBtn.gameObject.SetActive (false);
		_tickBtn.gameObject.SetActive (false);
		_gameState = GSTATE_MENU;
	}

	/// <summary>
	/// Every swatch whose collider holds the point is selected in turn, so where colliders overlap,
	/// the highest index wins.
	/// </summary>
	private void SelectColour(Vector3 mpos) {
		for(int i = 0; i < _maxColours; i++) {
			PolygonCollider2D _p = ((GameObject)_colourHits[i]).GetComponent<PolygonCollider2D>();
			if (_p.OverlapPoint(new Vector2(mpos.x, mpos.y))) {
				ColourSelection(i);
			}
		}
	}

	/// <summary>
	/// The old highlight is hidden before _selectedColour changes, because that index is what
	/// locates it. The new colour goes to the brush and to the tool swatches.
	/// </summary>
	private void ColourSelection(int index) {
		((GameObject)_colourHits [_selectedColour]).transform.Find ("Select").gameObject.SetActive (false);
		_selectedColour = index;
		((GameObject)_colourHits [_selectedColour]).transform.Find ("Select").gameObject.SetActive (true);
		_drawingArea.SetColour ((Color) _colours[index]);
		SetToolColours ();
	}

	/// <summary>
	/// Uses the same overlap rule as SelectColour: the highest matching tool index wins.
	/// </summary>
	private void SelectTool(Vector3 mpos) {
		for(int i = 0; i < _maxTools; i++) {
			PolygonCollider2D _p = ((GameObject)_tools[i]).GetComponent<PolygonCollider2D>();
			if (_p.OverlapPoint(new Vector2(mpos.x, mpos.y))) {
				ToolSelection(i);
			}
		}
	}

	/// <summary>
	/// lowTextures and textures each need an entry for every tool index. The chosen texture becomes
	/// the brush shape on the drawing area.
	/// </summary>
	private void ToolSelection(int index) {
		((GameObject)_tools [_selectedTool]).transform.Find ("Select").gameObject.SetActive (false);
		_selectedTool = index;
		((GameObject)_tools [_selectedTool]).transform.Find ("Select").gameObject.SetActive (true);	
		if (lowMem) {
			_drawingArea.SetTexture (lowTextures [_selectedTool]);
		} else {
			_drawingArea.SetTexture (textures[_selectedTool]);
		}
	}


	protected override void Update() {

		base.Update();
		// Taps are read only when the user has not paused and no popup is open. _gameState is not
		// checked here, so swatches respond in any state.
		if (!_userPausedGame && _popupManager.CurrentPopupObject == null) {

			Vector3 mp = Camera.main.ScreenToWorldPoint (Input.mousePosition);
			if (Input.GetMouseButtonUp (0)) {
				SelectColour (mp);
				SelectTool (mp);
			}
		} else {
			return;
		}
	}
	#endregion MENU_DRAWING

	protected override void OnBtnHandler(SB_Button btn, string eventType) {
		base.OnBtnHandler(btn, eventType);
		if (eventType == "MouseUp") {
			if (btn == _tickBtn) {
				SB_SoundManager.instance.ClearVOQueue ();
				// The voice queue is cleared on every tick press, but the drawing is finished only
				// in GSTATE_DRAWING, so later taps do nothing more.
				if(_gameState == GSTATE_DRAWING) {
					TickPress();
				}
			}
		}
	}

	#region PAUSE_GAME
	/// <summary>
	/// Drawing is re-enabled only when the restored state is GSTATE_DRAWING. Without an earlier
	/// Pause, _pauseState is 0, which is GSTATE_IDLE.
	/// </summary>
	protected void Unpause() {
		_gameState = _pauseState;
		if (_gameState == GSTATE_DRAWING) {
			DrawingEnabled (true);
		}
	}

	protected void Pause() {
		DrawingEnabled (false);
		// Stores the current state so Unpause can restore it; a pause while paused keeps the
		// state stored first.
		if (_gameState != GSTATE_PAUSE) _pauseState = _gameState;
		_gameState = GSTATE_PAUSE;
	}
	#endregion PAUSE_GAME

	protected virtual void TickPress() {
		// Moving to GSTATE_CLOSE first keeps OnBtnHandler from calling TickPress a second time.
		_gameState = GSTATE_CLOSE;
		SaveDrawing ();
		_tickBtn.gameObject.SetActive (false);

		GameOver ();
	}

	/// <summary>
	/// Writes the fill exactly as painted, then builds the flattened copy pixel by pixel. The lines
	/// texture is read at the same coordinates, so it must be at least as large as the fill.
	/// </summary>
	protected void SaveDrawing() {
		SpriteRenderer _spr = _drawingArea.gameObject.GetComponent<SpriteRenderer>();
		Texture2D _tex = _spr.sprite.texture;
		SB_TextureLoader.SaveTextureToFullPath (_filePath, _tex);
		// new tex
		Texture2D fl_tex = new Texture2D(_tex.width, _tex.height);
		// lines tex
		Texture2D _line_tex = _lines.Texture;
		Color _fillCol;
		Color _lineCol;
		for (int x = 0; x < _tex.width; x++) {
			for (int y = 0; y < _tex.height; y++) {
				_fillCol = _tex.GetPixel(x,y);
				_lineCol = _line_tex.GetPixel(x,y);
				// Partly transparent line pixels are blended over the fill. For example, line
				// alpha 0.25, line red 0 and fill red 1 give red 0.75 and alpha 0.75 times fill
				// alpha plus 0.25. Fully opaque line pixels are copied as they are.
				if(_lineCol.a < 1) {
					float _oa = 1-_lineCol.a;
					Color _flatCol = new Color(_oa * _fillCol.r + _lineCol.a * _lineCol.r, _oa * _fillCol.g + _lineCol.a * _lineCol.g, _oa * _fillCol.b + _lineCol.a * _lineCol.b, _oa * _fillCol.a + _lineCol.a);
					fl_tex.SetPixel(x,y,_flatCol);
				} else {
					fl_tex.SetPixel(x,y,_lineCol);
				}
			}
		}
		SB_TextureLoader.SaveTextureToFullPath (_editorPath, fl_tex);

	}
	#region DESTROY

	protected override void OnDestroy() {
		_tools = null;
		Destroy (_drawingArea);
		_drawingArea = null;
		_colours = null;
		_colourHits = null;
		_colourPicker = null;
		textures = null;
		lowTextures = null;
		glitter = null;
		_tickBtn = null;
		_menuBtn = null;
		base.OnDestroy ();
	}
	#endregion DESTROY	
}
