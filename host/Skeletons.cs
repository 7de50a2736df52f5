// What the scene and prefab files would hold, as far as a job's code counts or probes it (DESIGN.md: Skeletons).
using System;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Controls;
using ValnoNor.Games.Common;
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
				case "ShopScene_Menu":
					// the parents' area button and the details panel's buttons laid out clear of the tiles and each other
					skeleton = new Skeleton(script, root =>
					{
						root.transform.Find("UIControls/ui_parents_area_btn").localPosition = new Vector3(-450f, 320f, 0f);
						root.transform.Find("ShopItemDetails/shop_back_btn").localPosition = new Vector3(-300f, -250f, 0f);
						root.transform.Find("ShopItemDetails/buy_btn").localPosition = new Vector3(0f, -250f, 0f);
					});
					break;
			}
			return skeleton;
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
