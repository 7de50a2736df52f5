// What the scene and prefab files would hold, as far as a job's code counts or probes it (DESIGN.md: Skeletons).
using System;
using UnityEngine;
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
