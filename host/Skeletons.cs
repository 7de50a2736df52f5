// What the scene and prefab files would hold, as far as the app's code counts or probes it.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Controls;
using ValnoNor.Games.Common;
using ValnoNor.MelmeVio.Games.Story;
using ValnoNor.MelmeVio.Games.MonsterMaker;
using ValnoNor.Popups;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.Utils;
using ValnoNor.WebView;

namespace Host
{
	public static class Skeletons
	{
		/// <summary>The skeleton of a scene: its root script and the children that the code counts.</summary>
		public static Skeleton ForScene(string scene, Type script)
		{
			Skeleton skeleton = new Skeleton(script);
			switch (scene)
			{
				case "ProfileSelection":
					// the three profile slots, each with its name, picture and delete button
					for (int n = 1; n <= 3; n++)
					{
						string slot = "btn_profile" + n;
						skeleton.Add(slot, typeof(SB_Button))
							.Add(slot + "/name", typeof(SB_TextField))
							.Add(slot + "/pic", typeof(tk2dSprite))
							.Add(slot + "/picture_border")
							.Add(slot + "/custom_pic", typeof(MeshRenderer))
							.Add(slot + "/" + slot + "_delete", typeof(SB_Button));
					}
					break;
				case "ProfileNaming":
					AddKeyboard(skeleton, "Keyboard");
					break;
				case "ProfilePicture":
					// the avatar carousel: a strip along the screen's width, 150 units high, on a 1200-wide background
					skeleton.Add("Carousel", go => { SB_BaseCarousel carousel = go.GetComponent<SB_BaseCarousel>(); carousel.carouselOffsets = new CarouselOffsets(); carousel.scrollLimits = new ScrollLimits(); }, typeof(SB_BaseCarousel))
						.Add("Carousel/Content")
						.Add("Carousel/CarouselBounds", go => go.transform.localScale = new Vector3(1024f, 150f, 1f))
						.Add("Carousel/CarouselBackground", go => go.GetComponent<tk2dSprite>().scale = new Vector3(12f, 1.5f, 1f), typeof(tk2dSprite))
						.Add("ok_btn", typeof(SB_Button))
						.Add("CameraButton", typeof(SB_Button));
					break;
				case "GameFinished":
					// the won sticker on its star, and the buttons (found only through their presses)
					skeleton.Add("Panel/StickerHolder/star", typeof(tk2dSprite))
						.Add("Panel/StickerHolder/sticker", typeof(tk2dSprite))
						.Add("Panel/menu_btn", typeof(SB_Button))
						.Add("Panel/playagain_btn", typeof(SB_Button))
						.Add("Panel/nextgame_btn", typeof(SB_Button));
					break;
				case "TitleMenu":
					// Buttons: the five menu buttons in a row below the centre, apart, so that the scene's
					// own hit test on each Button/Sprite collider tells them apart.
					string[] titleButtons = { "StoryReader", "StoryCreator", "FactFiles", "MonsterMaker", "Shop" };
					for (int i = 0; i < titleButtons.Length; i++)
					{
						Vector3 position = new Vector3((i - 2) * 200f, -200f, 0f);
						string button = "Buttons/" + titleButtons[i];
						skeleton.Add(button, go => go.transform.localPosition = position)
							.Add(button + "/Button/Sprite", typeof(BoxCollider2D))
							.Add(button + "/Button/Sprite/TextHolder/Text", typeof(Text));
					}
					skeleton.Add("Buttons/Shop/Button/NewItemIndicator");
					break;
				case "ParentsArea":
					// the promo web panel: the object tagged "WebView"
					skeleton.Add("WebViewHolder", go => go.tag = "WebView", typeof(UniWebView), typeof(SB_WebViewHandler));
					break;
				case "WebViewGeneric":
					skeleton.Add("WebViewHolder", go => go.tag = "WebView", typeof(UniWebView));
					break;
				case "RedeemCode":
					AddKeyboard(skeleton, "Keyboard");
					break;
				case "Help":
					skeleton.Add("prev_btn", typeof(SB_Button)).Add("next_btn", typeof(SB_Button));
					break;
				case "StoryReader_PickStoryMenu":
					AddSwipeMenu(skeleton, "SwipeMenu", typeof(MelmeVioStorySwipeMenuItem));
					break;
				case "StoryReader":
					// the cell buttons at the screen's sides, and the end popup's question and its yes and no below it
					skeleton.Add("btn_previous_cell", go => go.transform.localPosition = new Vector3(-460f, -300f, 0f), typeof(SB_Button))
						.Add("btn_next_cell", go => go.transform.localPosition = new Vector3(460f, -300f, 0f), typeof(SB_Button))
						.Add("ConfirmPopup/PopupHolder/Text", typeof(Text))
						.Add("ConfirmPopup/PopupHolder/ConfirmYesBtn", go => go.transform.localPosition = new Vector3(-80f, -100f, 0f), typeof(SB_Button))
						.Add("ConfirmPopup/PopupHolder/ConfirmNoBtn", go => go.transform.localPosition = new Vector3(80f, -100f, 0f), typeof(SB_Button));
					break;
				case "StoryCreator_PickStoryMenu":
				case "StoryCreator_PickPageMenu":
					// each tile's delete button, at its top right corner; the confirm popup's buttons below the tiles
					skeleton = new Skeleton(script, root => { At(root, "SwipeMenu/SwipeMenuItem/btn_delete", 30f, 30f, 30f); PlaceArrows(root); })
						.Add("ConfirmPopup/PopupHolder/Text", typeof(Text))
						.Add("ConfirmPopup/PopupHolder/DeleteYesBtn", go => Place(go, -80f, -250f), typeof(SB_Button))
						.Add("ConfirmPopup/PopupHolder/DeleteNoBtn", go => Place(go, 80f, -250f), typeof(SB_Button));
					if (scene == "StoryCreator_PickPageMenu") skeleton.Add("preview_btn", go => Place(go, 440f, -310f), typeof(SB_Button));
					AddStoryCreatorFrame(skeleton);
					break;
				case "StoryCreator_PageLayoutMenu":
					skeleton = new Skeleton(script, PlaceArrows);
					AddStoryCreatorFrame(skeleton);
					foreach (string[] layout in PAGE_LAYOUTS) AddPageLayout(skeleton, "PageLayouts/" + layout[0], layout[0]);
					break;
				case "StoryCreator_Editor":
					AddStoryCreatorFrame(skeleton);
					AddStoryEditor(skeleton);
					break;
				case "StoryCreator_AssetList":
					skeleton = new Skeleton(script, PlaceArrows);
					AddStoryCreatorFrame(skeleton);
					break;
				case "StoryCreator_SoundAssetList":
					AddStoryCreatorFrame(skeleton);
					skeleton.Add("tick_btn", go => { Place(go, 440f, -310f); go.SetActive(false); }, typeof(SB_Button));
					break;
				case "ShopScene_Menu":
					// the parents' area button and the details panel's buttons laid out clear of the tiles and each other
					skeleton = new Skeleton(script, root =>
					{
						root.transform.Find("UIControls/ui_parents_area_btn").localPosition = new Vector3(-450f, 320f, 0f);
						root.transform.Find("ShopItemDetails/shop_back_btn").localPosition = new Vector3(-300f, -250f, 0f);
						root.transform.Find("ShopItemDetails/buy_btn").localPosition = new Vector3(0f, -250f, 0f);
						PlaceArrows(root);
					});
					break;
				case "MonsterMaker_CreationsMenu":
					// the tile's "New" mark, which the monsters' tiles hide
					AddSwipeMenu(skeleton, "SwipeMenu", typeof(MonsterMakerSwipeMenuItem)).Add("SwipeMenu/SwipeMenuItem/New");
					break;
				case "MonsterMaker_BodyPartsMenu":
					AddSwipeMenu(skeleton, "SwipeMenu", typeof(MelmeVioSwipeMenuItem));
					break;
				case "MonsterMaker_Game":
					skeleton.Add("Monster", typeof(SpriteRenderer))
						.Add("btn_add_part", go => go.transform.localPosition = new Vector3(-300f, -300f, 0f), typeof(SB_Button))
						.Add("btn_done", go => go.transform.localPosition = new Vector3(300f, -300f, 0f), typeof(SB_Button));
					break;
				case "FactFiles_Menu":
				case "ColouringMenu":
					skeleton = new Skeleton(script, PlaceArrows);
					break;
				case "ColouringGame":
					skeleton = ColouringGame(script);
					break;
			}
			return skeleton;
		}

		//////////////// STORY CREATOR ////////////////

		/// <summary>
		/// The story page layouts, in the layout menu's order: the type (its name), then each cell's width, height and
		/// centre x, y on a page of PAGE_SIZE. Page0 is the cover, with the logo and Cell0's gradient.
		/// </summary>
		public static readonly string[][] PAGE_LAYOUTS = new string[][] {
			new[] { "Page0", "1980,2840,0,0" },
			new[] { "Page1", "1980,2840,0,0" },
			new[] { "Page2", "1980,1400,0,720", "1980,1400,0,-720" },
			new[] { "Page3", "1980,1400,0,720", "970,1400,-505,-720", "970,1400,505,-720" },
			new[] { "Page4", "970,1400,-505,720", "970,1400,505,720", "970,1400,-505,-720", "970,1400,505,-720" },
			new[] { "Page5", "1980,920,0,960", "1980,920,0,0", "1980,920,0,-960" },
		};

		public static readonly Vector2 PAGE_SIZE = new Vector2(2060f, 2920f);

		/// <summary>
		/// A page layout at path (the prefab's root when path is empty): a StoryPage of that type, its Background scaled
		/// to the page size and its cells Cell0..CellN (StoryPageCell) with their sizes.
		/// </summary>
		public static Skeleton AddPageLayout(Skeleton skeleton, string path, string type)
		{
			string prefix = path.Length > 0 ? path + "/" : string.Empty;
			string[] layout = Array.Find(PAGE_LAYOUTS, l => l[0] == type);
			if (path.Length > 0) skeleton.Add(path, go => go.GetComponent<StoryPage>().PageType = type, typeof(StoryPage));
			skeleton.Add(prefix + "Background", go => go.transform.localScale = new Vector3(PAGE_SIZE.x, PAGE_SIZE.y, 1f));
			for (int i = 1; i < layout.Length; i++)
			{
				float[] cell = Array.ConvertAll(layout[i].Split(','), n => float.Parse(n, CultureInfo.InvariantCulture));
				skeleton.Add(prefix + "Cell" + (i - 1), go =>
				{
					((RectTransform)go.transform).sizeDelta = new Vector2(cell[0], cell[1]);
					Place(go, cell[2], cell[3]);
				}, typeof(StoryPageCell));
			}
			if (type == "Page0")
			{
				skeleton.Add(prefix + "DWLogo", go => Place(go, 0f, 1250f)).Add(prefix + "Cell0/Gradient", Skeleton.Sealed);
			}
			return skeleton;
		}

		/// <summary>The colour swatches of the colouring scene, in the order of DrawingScene's colours.</summary>
		static readonly string[] COLOURS = { "eraser", "skin", "orange", "sand", "purple", "red", "brown", "khaki", "leaf", "ocean", "sky", "black" };

		/// <summary>
		/// The colouring scene: the brush textures (Resources Games/Colouring/Brushes), the picture at the centre, four tools
		/// in a column on the left and twelve swatches in two columns on the right, each a 100 x 100 collider with
		/// "Colour" and "Select" sprites (the selection hidden), the tick at the bottom left and the ui buttons at the top
		/// left, away from the picture: a press anywhere paints where it falls on the picture.
		/// </summary>
		static Skeleton ColouringGame(Type script)
		{
			const string brushes = "Games/Colouring/Brushes/";
			Skeleton skeleton = new Skeleton(script, root =>
			{
				DrawingScene scene = root.GetComponent<DrawingScene>();
				scene.textures = new Texture2D[4];
				scene.lowTextures = new Texture2D[4];
				for (int i = 0; i < 4; i++)
				{
					scene.textures[i] = Resources.Load<Texture2D>(brushes + "brush" + i);
					scene.lowTextures[i] = Resources.Load<Texture2D>(brushes + "brush" + i + "_low");
				}
				scene.glitter = new[] { Resources.Load<Texture2D>(brushes + "glitter0") };
				root.transform.Find("UIControls").localPosition = new Vector3(-450, 330, 0);
			});
			skeleton.Add("Game/background").Add("Game/Menu").Add("Game/Menu/Back/TickBtn", typeof(SB_Button))
				.Add("Game/Drawing/DrawAreas/DrawingArea1/DrawingArea", typeof(SpriteRenderer), typeof(LoadedDrawingArea))
				.Add("TickBtn", go => go.transform.localPosition = new Vector3(-450, -330, 0), typeof(SB_Button))
				.Add("ColourMenuBtn", go => go.transform.localPosition = new Vector3(-330, -330, 0), typeof(SB_Button));
			for (int i = 0; i < 4; i++)
			{
				AddSwatch(skeleton, "Game/Tools/Tool" + (i + 1), new Vector3(-420, 165 - i * 110, 0));
			}
			for (int i = 0; i < COLOURS.Length; i++)
			{
				AddSwatch(skeleton, "Game/Colours/" + COLOURS[i], new Vector3(i % 2 == 0 ? 350 : 460, 275 - i / 2 * 110, 0));
			}
			return skeleton;
		}

		/// <summary>
		/// The frame of the story creator's scenes: the UI controls along the top, and the back button where the frame's
		/// back button is.
		/// </summary>
		static void AddStoryCreatorFrame(Skeleton skeleton)
		{
			string[] buttons = { "ui_back_btn", "ui_parents_area_btn", "SB_SoundToggleControls", "ui_menu_btn", "ui_pause_btn" };
			for (int i = 0; i < buttons.Length; i++)
			{
				float x = i < 2 ? -460f + i * 110f : 460f - (buttons.Length - 1 - i) * 110f;
				skeleton.Add("UIControls/" + buttons[i], go => Place(go, x, 330f));
			}
			skeleton.Add("UIControls/SB_SoundToggleControls/Sprite", typeof(tk2dSprite))
				.Add("back_btn", go => Place(go, -460f, 330f), typeof(SB_Button));
		}

		/// <summary>
		/// The story editor: its page layouts, its six tools (in order: backgrounds, characters, monster creations, props,
		/// speech bubbles, sounds) in a column at the left, the asset menu, tick and item buttons, the transform tool with
		/// its corner handles and sides, and the keyboard below the screen's middle with its input box.
		/// </summary>
		static void AddStoryEditor(Skeleton skeleton)
		{
			foreach (string[] layout in PAGE_LAYOUTS) AddPageLayout(skeleton, "PageLayouts/" + layout[0], layout[0]);

			string[] tools = { "backgrounds", "characters", "creations", "props", "speech", "sounds" };
			Vector2[] square = { new Vector2(-40f, -40f), new Vector2(40f, -40f), new Vector2(40f, 40f), new Vector2(-40f, 40f) };
			for (int i = 0; i < tools.Length; i++)
			{
				float y = 220f - i * 90f;
				skeleton.Add("Tools/ToolHolder/Tools/" + tools[i], go =>
				{
					Place(go, -440f, y);
					go.GetComponent<PolygonCollider2D>().points = square;
				});
			}

			skeleton.Add("asset_menu_btn", go => Place(go, -440f, -310f), typeof(SB_Button))
				.Add("tick_btn", go => Place(go, 460f, 220f), typeof(SB_Button));

			string[] itemButtons = { "item_delete_btn", "item_flipx_btn", "item_flipy_btn", "item_text_btn", "item_duplicate_btn" };
			skeleton.Add("SpriteEditorBtnsContainer/SpriteEditorBtns", go => Place(go, 0f, -330f), typeof(StoryCreatorEditorButtons));
			foreach (string button in itemButtons) skeleton.Add("SpriteEditorBtnsContainer/SpriteEditorBtns/" + button, typeof(SB_Button));

			// handles are drawn 20 units square: their scale is their size
			skeleton.Add("TransformTool", typeof(TransformTool), typeof(SB_PinchZoom));
			foreach (string handle in new[] { "HandleTL", "HandleTR", "HandleBL", "HandleBR" })
			{
				skeleton.Add("TransformTool/" + handle, go =>
				{
					go.transform.localScale = new Vector3(20f, 20f, 1f);
					go.AddComponent<BoxCollider2D>().size = new Vector2(1f, 1f);
				}, typeof(TransformToolHandle));
			}
			foreach (string line in new[] { "LineL", "LineR", "LineT", "LineB" }) skeleton.Add("TransformTool/" + line);

			// the keyboard waits where it hides (y -190), its keys in rows of 40 x 40
			skeleton.Add("KeyboardContainer/InputDisplay", go => go.SetActive(false));
			AddKeyboard(skeleton, "KeyboardContainer/Keyboard");
			skeleton.Add("KeyboardContainer/Keyboard", go => Place(go, 0f, -190f))
				.Add("KeyboardContainer/Keyboard/InputBox", go => go.SetActive(false))
				.Add("KeyboardContainer/Keyboard/InputBox/text", typeof(Text));
			string[] rows = new string[SB_Keyboard_Keys.ROWS.Length + 1];
			SB_Keyboard_Keys.ROWS.CopyTo(rows, 0);
			for (int row = 0; row < rows.Length; row++)
			{
				string[] keys = row < SB_Keyboard_Keys.ROWS.Length ? Array.ConvertAll(rows[row].ToCharArray(), c => c.ToString())
					: new[] { SB_Keyboard_Keys.SPACE_KEY, SB_Keyboard_Keys.DELETE_KEY, SB_Keyboard_Keys.DONE_KEY };
				for (int i = 0; i < keys.Length; i++)
				{
					float x = (i - (keys.Length - 1) / 2f) * 44f, y = -row * 44f;
					skeleton.Add("KeyboardContainer/Keyboard/" + SB_Keyboard_Keys.KEY_PREFIX + keys[i], go =>
					{
						Place(go, x, y);
						go.GetComponent<BoxCollider2D>().size = new Vector2(40f, 40f);
					});
				}
			}
		}

		static void Place(GameObject go, float x, float y)
		{
			go.transform.localPosition = new Vector3(x, y, 0f);
		}

		/// <summary>
		/// Places the object at path under root, with a square collider of the given size.
		/// </summary>
		static void At(GameObject root, string path, float x, float y, float size)
		{
			GameObject go = root.transform.Find(path).gameObject;
			Place(go, x, y);
			go.AddComponent<BoxCollider2D>().size = new Vector2(size, size);
		}

		/// <summary>The arrows of a swipe menu whose other parts the scene leaves open, at the screen's sides as in AddSwipeMenu.</summary>
		static void PlaceArrows(GameObject root)
		{
			At(root, "SwipeMenu/NextArrow", 450f, 0f, 100f);
			At(root, "SwipeMenu/PrevArrow", -450f, 0f, 100f);
		}

		/// <summary>A tool or a colour: a collider at position, with its "Colour" sprite and its hidden "Select" outline.</summary>
		static void AddSwatch(Skeleton skeleton, string path, Vector3 position)
		{
			skeleton.Add(path, go => go.transform.localPosition = position, typeof(PolygonCollider2D))
				.Add(path + "/Colour", typeof(tk2dSprite))
				.Add(path + "/Select", go => go.SetActive(false), typeof(tk2dSprite));
		}

		/// <summary>The in-app keyboard at path: SB_Keyboard and one SB_Button a key, named as SB_Keyboard_Keys names them.</summary>
		public static Skeleton AddKeyboard(Skeleton skeleton, string path)
		{
			skeleton.Add(path, typeof(SB_Keyboard));
			foreach (string row in SB_Keyboard_Keys.ROWS)
			{
				foreach (char key in row) skeleton.Add(path + "/" + SB_Keyboard_Keys.KEY_PREFIX + key, typeof(SB_Button));
			}
			foreach (string key in new[] { SB_Keyboard_Keys.SPACE_KEY, SB_Keyboard_Keys.DELETE_KEY, SB_Keyboard_Keys.DONE_KEY })
			{
				skeleton.Add(path + "/" + SB_Keyboard_Keys.KEY_PREFIX + key, typeof(SB_Button));
			}
			return skeleton;
		}

		/// <summary>
		/// A SwipeMenu at path: its page, pip and item templates, the arrows at the screen's sides, and the item template
		/// (itemScript, a 100 x 100 collider) with the children the menus fill or show: Content, Colour, and Lock and Store
		/// hidden.
		/// </summary>
		public static Skeleton AddSwipeMenu(Skeleton skeleton, string path, Type itemScript)
		{
			return skeleton.Add(path, typeof(SwipeMenu))
				.Add(path + "/Pages")
				.Add(path + "/Pips", go => go.transform.localPosition = new Vector3(0f, -330f, 0f))
				.Add(path + "/SwipeMenuPage", typeof(SwipeMenuPage))
				.Add(path + "/SwipeMenuPip/On", typeof(tk2dSprite))
				.Add(path + "/SwipeMenuPip/Off", typeof(tk2dSprite))
				.Add(path + "/NextArrow", go => go.transform.localPosition = new Vector3(450f, 0f, 0f), typeof(BoxCollider2D))
				.Add(path + "/NextArrow/Colour", typeof(tk2dSprite))
				.Add(path + "/PrevArrow", go => go.transform.localPosition = new Vector3(-450f, 0f, 0f), typeof(BoxCollider2D))
				.Add(path + "/PrevArrow/Colour", typeof(tk2dSprite))
				.Add(path + "/SwipeMenuItem", itemScript, typeof(BoxCollider2D))
				.Add(path + "/SwipeMenuItem/Content")
				.Add(path + "/SwipeMenuItem/Colour", typeof(tk2dSprite))
				.Add(path + "/SwipeMenuItem/Lock", go => go.SetActive(false))
				.Add(path + "/SwipeMenuItem/Store", go => go.SetActive(false));
		}

		/// <summary>Prefabs whose root script or children the code expects.</summary>
		public static void RegisterPrefabs()
		{
			// the page layouts the story reader places, and the text of a speech bubble
			foreach (string[] layout in PAGE_LAYOUTS)
			{
				string type = layout[0];
				Engine.RegisterPrefab("Prefabs/StoryPageLayouts/" + type,
					AddPageLayout(new Skeleton(typeof(StoryPage), go =>
					{
						Skeleton.Closed(go);
						go.GetComponent<StoryPage>().PageType = type;
					}), string.Empty, type));
			}
			Engine.RegisterPrefab("Prefabs/StoryCreator/TextAreaPrefab", new Skeleton(typeof(Text)));

			// The parents' gate: the warning step, and the sum step with its question, answer and keys.
			Skeleton gate = new Skeleton(typeof(MelmeVioGatingPopup))
				.Add("panel/text/title", typeof(Text))
				.Add("panel/text/body", typeof(Text))
				.Add("panel/close_btn", typeof(SB_Button))
				.Add("panel/step1/text/body", typeof(Text))
				.Add("panel/step1/step1_tick_btn", typeof(SB_Button))
				.Add("panel/step2/text/body", typeof(Text))
				.Add("panel/step2/question/num1", typeof(Text))
				.Add("panel/step2/question/num2", typeof(Text))
				.Add("panel/step2/question/operator/divide")
				.Add("panel/step2/question/operator/multiply")
				.Add("panel/step2/input_sum", typeof(Text))
				.Add("panel/step2/tick_btn", typeof(SB_Button))
				.Add("panel/step2/delete_btn", typeof(SB_Button));
			for (int i = 0; i < 10; i++)
			{
				gate.Add("panel/step2/input_buttons/input_" + i, typeof(SB_Button))
					.Add("panel/step2/input_buttons/input_" + i + "/label", typeof(SB_TextField));
			}
			Engine.RegisterPrefab("Prefabs/SB_GatingPopup_Prefab", gate);

			Engine.RegisterPrefab("Prefabs/SB_AlertPopup_Prefab", new Skeleton(typeof(SB_AlertPopup)));

			Engine.RegisterPrefab("Prefabs/SB_ConfirmProfileDeletePopup_Prefab", new Skeleton(typeof(SB_ConfirmProfileDeletePopup))
				.Add("panel/profile/pic", typeof(tk2dSprite))
				.Add("panel/profile/custom_pic", typeof(MeshRenderer))
				.Add("panel/profile/name", typeof(SB_TextField))
				.Add("panel/ok_btn", typeof(SB_Button))
				.Add("panel/cancel_btn", typeof(SB_Button)));

			// the help pages that SB_HelpScene places, with the children it and Help hide or page through
			foreach (string help in new[] { "SB_DifficultyHelp_Prefab", "SB_ControlsHelp_Prefab" })
			{
				Engine.RegisterPrefab("Prefabs/Help/Prefabs/" + help, new Skeleton(typeof(Help))
					.Add("bg_trans_60pc")
					.Add("panel/close_btn", typeof(SB_Button))
					.Add("panel/prev_btn", typeof(SB_Button))
					.Add("panel/next_btn", typeof(SB_Button))
					.Add("panel/Page1"));
			}

			// the in-game popups: pause (its buttons are found by the code), quit (asks "are you sure")
			Engine.RegisterPrefab("Prefabs/SB_GamePausedPopup_Prefab", new Skeleton(typeof(MelmeVioGamePausedPopup)));
			Engine.RegisterPrefab("Prefabs/SB_GameQuitPopup_Prefab", new Skeleton(typeof(SB_GameQuitPopup))
				.Add("panel/text/title", typeof(Text))
				.Add("panel/text/body", typeof(Text))
				.Add("panel/ok_btn", typeof(SB_Button))
				.Add("panel/cancel_btn", typeof(SB_Button)));

			// the help popups: the number of text lines on each page
			Engine.RegisterPrefab("Prefabs/SB_HelpPopup_Prefab", HelpPopup(typeof(Help), 0));
			Engine.RegisterPrefab("Games/Common/GenericSwipe_GameHelp_Prefab", HelpPopup(typeof(GenericSwipeHelp), 2));
			Engine.RegisterPrefab("Games/Colouring/Colouring_GameHelp_Prefab", HelpPopup(typeof(ColouringHelp), 2));
			Engine.RegisterPrefab("Games/MonsterMaker/MonsterMenu_GameHelp_Prefab", HelpPopup(typeof(MonsterMenuHelp), 2, 1));
			// named after its siblings: the monster maker game that would open it has no script in this tree
			Engine.RegisterPrefab("Games/MonsterMaker/MonsterMaker_GameHelp_Prefab", HelpPopup(typeof(MonsterMakerHelp), 1, 1, 1, 1, 4));
			Engine.RegisterPrefab("Games/StoryCreator/PickStory_GameHelp_Prefab", HelpPopup(typeof(PickStoryHelp), 3, 1));
			Engine.RegisterPrefab("Games/StoryCreator/PickPage_GameHelp_Prefab", HelpPopup(typeof(PickPageHelp), 3, 1));
			Engine.RegisterPrefab("Games/StoryCreator/StoryCreator_GameHelp_Prefab", HelpPopup(typeof(StoryCreatorHelp), 1, 1, 1, 1, 5));
			Engine.RegisterPrefab("Games/StoryReader/StoryReader_GameHelp_Prefab", HelpPopup(typeof(StoryReaderHelp), 2));
		}

		/// <summary>
		/// A help popup: panel/Page1..N, each with a Title and Text1..TextM (M from texts), and the next, previous and
		/// close buttons.
		/// </summary>
		static Skeleton HelpPopup(Type script, params int[] texts)
		{
			Skeleton skeleton = new Skeleton(script, go => ((Help)go.GetComponent(script)).maxScreens = texts.Length);
			skeleton.Add("panel/text/title", typeof(Text)).Add("panel/text/body", typeof(Text));
			for (int page = 1; page <= texts.Length; page++)
			{
				skeleton.Add("panel/Page" + page + "/Title", typeof(Text));
				for (int text = 1; text <= texts[page - 1]; text++) skeleton.Add("panel/Page" + page + "/Text" + text, typeof(Text));
			}
			return skeleton.Add("panel/next_btn", typeof(SB_Button)).Add("panel/prev_btn", typeof(SB_Button)).Add("panel/close_btn", typeof(SB_Button));
		}
	}
}
