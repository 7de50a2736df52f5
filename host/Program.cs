// The host: stands in for the engine's player. It holds the scene list and the skeletons of what scene and prefab
// files would hold, runs the frame loop and feeds the pointer from commands read on standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		/// <summary>Scene name and the script on its root object. A scene joins the list when its script builds.</summary>
		public static readonly string[,] Scenes = {
			{ "Splash", "ValnoNor.Scenes.SB_SplashScene" },
			{ "EmptyLoader", "SB_EmptyLoader" },
			{ "TitleMenu", "ValnoNor.Scenes.TitleMenuScene" },
			{ "MainMenu", "MelmeVioMainMenuScene" },
			{ "Intro", "ValnoNor.Scenes.SB_IntroScene" },
			{ "ProfileSelection", "ValnoNor.Scenes.SB_ProfileSelectionScene" },
			{ "ProfileNaming", "ValnoNor.Scenes.SB_ProfileNamingScene" },
			{ "ProfilePicture", "ValnoNor.Scenes.SB_ProfilePictureScene" },
			{ "ParentsArea", "ValnoNor.Scenes.SB_ParentsAreaScene" },
			{ "MoreInfo", "ValnoNor.Scenes.SB_MoreInfoScene" },
			{ "WebViewGeneric", "ValnoNor.Scenes.SB_WebViewGenericScene" },
			{ "RedeemCode", "ValnoNor.Scenes.SB_RedeemCodeScene" },
			{ "Help", "ValnoNor.Scenes.SB_HelpScene" },
			{ "ShopScene_Menu", "ValnoNor.Scenes.Shop.ShopSceneMenu" },
			{ "FactFiles_Menu", "ValnoNor.MelmeVio.Games.FactFiles.FactFilesMenu" },
			{ "FactFiles_FileView", "ValnoNor.MelmeVio.Games.FactFiles.FactFileView" },
			{ "StoryCreator_PickStoryMenu", "ValnoNor.MelmeVio.Games.StoryCreator.StoryCreatorPickStoryMenu" },
			{ "StoryCreator_PickPageMenu", "ValnoNor.MelmeVio.Games.StoryCreator.StoryCreatorPickPageMenu" },
			{ "StoryCreator_PageLayoutMenu", "ValnoNor.MelmeVio.Games.StoryCreator.StoryCreatorPageLayoutMenu" },
			{ "StoryCreator_Editor", "StoryCreatorEditor" },
			{ "StoryCreator_AssetList", "ValnoNor.MelmeVio.Games.StoryCreator.StoryCreatorAssetList" },
			{ "StoryCreator_SoundAssetList", "ValnoNor.MelmeVio.Games.StoryCreator.StoryCreatorSoundAssetList" },
			{ "StoryReader_PickStoryMenu", "ValnoNor.MelmeVio.Games.StoryReader.StoryReaderPickStoryMenu" },
			{ "StoryReader", "ValnoNor.MelmeVio.Games.StoryReader.StoryReaderScene" },
			{ "MonsterMaker_CreationsMenu", "ValnoNor.MelmeVio.Games.MonsterMaker.MonsterMakerCreationsMenu" },
			{ "MonsterMaker_BodyPartsMenu", "ValnoNor.MelmeVio.Games.MonsterMaker.MonsterMakerBodyPartsMenu" },
			{ "MonsterMaker_Game", "ValnoNor.MelmeVio.Games.MonsterMaker.MonsterMakerGame" },
			{ "ColouringMenu", "ValnoNor.Games.Colouring.ColouringMenuScene" },
			{ "ColouringGame", "ValnoNor.Games.Colouring.ColouringGameScene" },
		};

		static readonly Assembly App = typeof(ValnoNor.Scenes.SB_SplashScene).Assembly;

		/// <summary>A class of the program by its full name, or null while it is not in the build.</summary>
		public static Type Script(string name) { return App.GetType(name); }

		/// <summary>Starts from nothing with the data folder given: the scene list and the skeletons.</summary>
		public static void Setup(string dataPath)
		{
			Engine.Reset(dataPath);
			for (int i = 0; i < Scenes.GetLength(0); i++)
			{
				Type script = Script(Scenes[i, 1]);
				if (script != null) Engine.RegisterScene(Scenes[i, 0], Skeletons.ForScene(Scenes[i, 0], script));
			}
			Skeletons.RegisterPrefabs();
			// The project's script execution order: a carousel sets itself up before the scene that fills it.
			Engine.SetExecutionOrder(typeof(SB_BaseCarousel), -100);
		}

		public static int Main(string[] args)
		{
			string data = "savedata", scene = "Splash";
			bool online = false;
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
				else if (args[i] == "--online") online = true;
				else scene = args[i];
			}
			Setup(data);
			Engine.Online = online;
			Engine.LoadLevel(scene);
			Engine.Step();
			string line;
			while ((line = Console.In.ReadLine()) != null)
			{
				if (!Execute(line)) break;
			}
			return 0;
		}

		/// <summary>Runs one command; false on quit.</summary>
		public static bool Execute(string line)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0 || words[0].StartsWith("#")) return true;
			switch (words[0])
			{
				case "wait":
					Engine.Run(Number(words[1]));
					break;
				case "tap":
					GameObject target = Lookup(words[1]);
					if (target == null) Console.Out.WriteLine("no object at " + words[1]);
					else if (!Engine.Tap(target)) Console.Out.WriteLine("hidden object at " + words[1]);
					break;
				case "click":
					Press(Number(words[1]), Number(words[2]), Number(words[1]), Number(words[2]));
					break;
				case "drag":
					Press(Number(words[1]), Number(words[2]), Number(words[3]), Number(words[4]));
					break;
				case "scene":
					Engine.LoadLevel(words[1]);
					break;
				case "event":
					GameObject receiver = Lookup(words[1]);
					if (receiver == null) Console.Out.WriteLine("no object at " + words[1]);
					else receiver.SendMessage(words[2], words.Length > 3 ? string.Join(" ", words.Skip(3)) : null);
					Engine.Step();
					break;
				case "show":
					Console.Out.Write(Show());
					break;
				case "quit":
					return false;
				default:
					Console.Out.WriteLine("unknown command " + words[0]);
					break;
			}
			return true;
		}

		static float Number(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		static void Press(float x1, float y1, float x2, float y2)
		{
			const int moves = 10;
			Engine.SetMouse(x1, y1, true);
			Engine.Step();
			for (int i = 1; i <= moves; i++)
			{
				Engine.SetMouse(x1 + (x2 - x1) * i / moves, y1 + (y2 - y1) * i / moves, true);
				Engine.Step();
			}
			Engine.SetMouse(x2, y2, false);
			Engine.Step();
		}

		/// <summary>The object at PATH under the scene root, or under another root object (a popup) named first; "." is the root.</summary>
		public static GameObject Lookup(string path)
		{
			GameObject root = Engine.SceneRoot;
			if (path == "." || path == "/") return root;
			GameObject found = root == null ? null : Walk(root.transform, path.Split('/'), 0);
			if (found != null) return found;
			string[] steps = path.Split('/');
			foreach (GameObject go in Engine.SceneObjects().Where(o => o.transform.parent == null).Reverse())
			{
				if (go.name != steps[0]) continue;
				found = steps.Length == 1 ? go : Walk(go.transform, steps, 1);
				if (found != null) return found;
			}
			return null;
		}

		static GameObject Walk(Transform t, string[] steps, int i)
		{
			if (i == steps.Length) return t.gameObject;
			foreach (Transform child in t)
			{
				if (child.name != steps[i]) continue;
				GameObject found = Walk(child, steps, i + 1);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>The scene tree: each object with its active flag and the text or sprite it shows.</summary>
		public static string Show()
		{
			StringBuilder sb = new StringBuilder("scene " + Engine.LoadedScene + "\n");
			foreach (GameObject root in Engine.SceneObjects().Where(o => o.transform.parent == null).ToList()) Show(root.transform, 0, sb);
			return sb.ToString();
		}

		static void Show(Transform t, int depth, StringBuilder sb)
		{
			sb.Append(new string(' ', depth * 2)).Append(t.gameObject.activeSelf ? "+ " : "- ").Append(t.name);
			foreach (Component c in t.gameObject.GetComponents<Component>())
			{
				string shown = Shown(c);
				if (!string.IsNullOrEmpty(shown)) sb.Append(" [").Append(shown).Append(']');
			}
			sb.Append('\n');
			foreach (Transform child in t) Show(child, depth + 1, sb);
		}

		/// <summary>The text a component holds, or the sprite it shows.</summary>
		public static string Shown(Component c)
		{
			if (c is tk2dBaseSprite s) return s.CurrentSprite == null ? null : s.CurrentSprite.name;
			if (c is SpriteRenderer r) return r.sprite == null ? null : "sprite " + (r.sprite.name != "" ? r.sprite.name : r.sprite.texture.name);
			BindingFlags flags = BindingFlags.Instance | BindingFlags.Public;
			PropertyInfo p = c.GetType().GetProperty("text", flags);
			if (p != null && p.PropertyType == typeof(string)) return p.GetValue(c) as string;
			FieldInfo f = c.GetType().GetField("text", flags);
			if (f != null && f.FieldType == typeof(string)) return f.GetValue(c) as string;
			return null;
		}
	}
}
