// What the scene and prefab files would hold, as far as a job's code counts or probes it (DESIGN.md: Skeletons).
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Controls;
using ValnoNor.Games.Common;
using ValnoNor.MelmeVio.Games.Story;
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
				case "StoryCreator_PickStoryMenu":
				case "StoryCreator_PickPageMenu":
					// each tile's delete button, at its top right corner; the confirm popup's buttons below the tiles
					skeleton = new Skeleton(script, root => At(root, "SwipeMenu/SwipeMenuItem/btn_delete", 30f, 30f, 30f))
						.Add("ConfirmPopup/PopupHolder/Text", typeof(Text))
						.Add("ConfirmPopup/PopupHolder/DeleteYesBtn", go => Place(go, -80f, -250f), typeof(SB_Button))
						.Add("ConfirmPopup/PopupHolder/DeleteNoBtn", go => Place(go, 80f, -250f), typeof(SB_Button));
					if (scene == "StoryCreator_PickPageMenu") skeleton.Add("preview_btn", go => Place(go, 440f, -310f), typeof(SB_Button));
					AddStoryCreatorFrame(skeleton);
					break;
				case "StoryCreator_PageLayoutMenu":
					AddStoryCreatorFrame(skeleton);
					foreach (string[] layout in PAGE_LAYOUTS) AddPageLayout(skeleton, "PageLayouts/" + layout[0], layout[0]);
					break;
				case "StoryCreator_Editor":
					AddStoryCreatorFrame(skeleton);
					AddStoryEditor(skeleton);
					break;
				case "StoryCreator_AssetList":
					AddStoryCreatorFrame(skeleton);
					break;
				case "StoryCreator_SoundAssetList":
					AddStoryCreatorFrame(skeleton);
					skeleton.Add("tick_btn", go => { Place(go, 440f, -310f); go.SetActive(false); }, typeof(SB_Button));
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
		}
	}
}
