using System.Xml;
using UnityEngine;

namespace ValnoNor
{
	/// <summary>
	/// App-wide settings: the build, the loaded config XML and fixed lists.
	/// </summary>
	public static class SB_Globals
	{
		/// <summary>
		/// Popup type ids.
		/// </summary>
		public enum POPUP_TYPES
		{
			TYPE_GAME_HELP = 4
		}

		//////////////// BUILD ////////////////
		public static SB_BuildPlatforms PLATFORM_ID = SB_BuildPlatforms.GooglePlay;
		public static string LOCALE_ID = "en";
		public static SB_BuildOptions BUILD_OPTIONS = new SB_BuildOptions();
		public static bool ALLOW_STORY_EDITING = false;

		//////////////// SCENES ////////////////
		/// <summary>
		/// The scene that the "EmptyLoader" scene loads next.
		/// </summary>
		public static string nextSceneName = string.Empty;

		/// <summary>
		/// The games' first scenes in play order; a game's "next" button goes to the entry after its own.
		/// </summary>
		public static string[] GAME_ORDER = new string[] { "StoryReader_PickStoryMenu",
		                                                   "StoryCreator_PickStoryMenu",
		                                                   "FactFiles_Menu",
		                                                   "MonsterMaker_CreationsMenu",
		                                                   "ColouringMenu" };

		//////////////// CONFIG ////////////////
		public static string COPY_XML_ROOT = "config/copy";
		public static string GAMES_FOLDER = "Games";

		private static SB_ConfigXML _configXML;

		/// <summary>
		/// The config, read from the Resources file "config" on first use; null when it cannot be loaded.
		/// </summary>
		public static SB_ConfigXML CONFIG_XML
		{
			get
			{
				if (_configXML == null)
				{
					TextAsset configAsset = (TextAsset)Resources.Load("config", typeof(TextAsset));
					if (configAsset != null) _configXML = new SB_ConfigXML(configAsset.text);
				}
				return _configXML;
			}
		}

		//////////////// SOUND CHANNELS ////////////////
		public static int CH_GAME_B = 7;

		//////////////// COLOURS ////////////////
		public static Color COLOUR_BACK_DOCTOR = new Color(0.16f, 0.38f, 0.75f);
		public static Color COLOUR_BACK_COMPANION = new Color(0.62f, 0.30f, 0.70f);
		public static Color COLOUR_BACK_MONSTER = new Color(0.30f, 0.65f, 0.25f);
		public static Color COLOUR_BACK_PROPS = new Color(0.95f, 0.55f, 0.15f);
		public static Color COLOUR_BACK_SPEECH = new Color(0.95f, 0.90f, 0.45f);
		public static Color COLOUR_BACK_FX = new Color(0.20f, 0.70f, 0.75f);

		//////////////// PROFILES ////////////////
		/// <summary>
		/// Avatar sprite names. AVATARS_CAROUSEL holds the carousel sprite of the same avatar at the same index.
		/// </summary>
		public static string[] AVATARS = new string[] { "profile_1", "profile_2", "profile_3", "profile_4",
		                                                "profile_5", "profile_6", "profile_7", "profile_8" };
		public static string[] AVATARS_CAROUSEL = new string[] { "carousel_profile_1", "carousel_profile_2", "carousel_profile_3", "carousel_profile_4",
		                                                         "carousel_profile_5", "carousel_profile_6", "carousel_profile_7", "carousel_profile_8" };

		//////////////// PACKS ////////////////
		/// <summary>
		/// Redeem codes, one row a code: {pack number, code}. This build ships none.
		/// </summary>
		public static string[,] PACK_CODES = new string[0, 2];

		//////////////// STORY CREATOR TUTORIAL ////////////////
		/// <summary>
		/// The story creator tutorial steps in order, one row a step: {step name, name of the only button
		/// the step accepts ("" when it accepts any)}. A profile's tutorialNum is an index into it.
		/// </summary>
		public static string[,] TUTORIAL_IDS = new string[,] { {"CreateNewStory", "NEW_STORY_BTN"},
		                                                       {"CreateNewPage",  "NEW_PAGE_BTN"},
		                                                       {"PickLayout",     ""},
		                                                       {"PickCell",       ""},
		                                                       {"AddBackground",  "asset_menu_btn"},
		                                                       {"AddBackground2", "backgrounds"},
		                                                       {"AddBackground3", ""},
		                                                       {"AddCharacter",   "asset_menu_btn"},
		                                                       {"AddCharacter2",  "characters"},
		                                                       {"AddCharacter3",  ""},
		                                                       {"AddCharacter4",  ""},
		                                                       {"AddCharacter5",  ""},
		                                                       {"AddCharacter6",  ""},
		                                                       {"AddMore",        "asset_menu_btn"},
		                                                       {"PressTick",      "tick_btn"},
		                                                       {"Complete",       ""} };
	}

	/// <summary>
	/// Options fixed per build.
	/// </summary>
	public class SB_BuildOptions
	{
		/// <summary>
		/// Analytics key; empty in this build.
		/// </summary>
		public string trackingId = string.Empty;
	}

	/// <summary>
	/// Read access to the config XML by XPath (e.g. "config/links/link").
	/// </summary>
	public class SB_ConfigXML
	{
		private XmlDocument _xml;

		public SB_ConfigXML(string xmlText)
		{
			_xml = new XmlDocument();
			_xml.LoadXml(xmlText);
		}

		/// <summary>
		/// The first node that matches the XPath, or null.
		/// </summary>
		public XmlNode GetNode(string xpath)
		{
			return _xml.SelectSingleNode(xpath);
		}

		/// <summary>
		/// The first node at nodePath whose attribute has the given value, or null.
		/// </summary>
		public XmlNode GetNode(string nodePath, string attributeName, string attributeValue)
		{
			return GetNode(nodePath + "[@" + attributeName + "='" + attributeValue + "']");
		}

		/// <summary>
		/// Every node that matches the XPath (an empty list when none does).
		/// </summary>
		public XmlNodeList GetNodeList(string xpath)
		{
			return _xml.SelectNodes(xpath);
		}
	}
}
