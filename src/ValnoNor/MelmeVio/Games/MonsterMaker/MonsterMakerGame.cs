using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.Data;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.MelmeVio.Games.StoryCreator;

namespace ValnoNor.MelmeVio.Games.MonsterMaker
{
	/// <summary>
	/// The monster being made. It places the part picked in the body parts menu on a new creation or on the
	/// one GameConfig.MONSTER_CREATION_ID names, saves the monster's parts (GameConfig.MonsterXML) and its
	/// picture in the monster's folder (&lt;id&gt;/&lt;id&gt;.xml and &lt;id&gt;.png under
	/// MonsterManager.MonstersRootFolder) and shows the picture. "btn_add_part" goes back to the body parts
	/// menu on the page the part came from; "btn_done" goes to the creations menu.
	/// </summary>
	public class MonsterMakerGame : MonsterMakerBase
	{
		/// <summary>
		/// The picture is a 3 by 3 grid of cells PART_SIZE pixels wide; a part bigger than a cell is cut.
		/// </summary>
		private const int PART_SIZE = 64;

		/// <summary>
		/// The cells (bottom-left corner, in pixels) a part of each subtype is drawn in: the head above the
		/// torso, the arm on both sides of it, the legs below and the extra beside the head. A new part of a
		/// subtype replaces the old one.
		/// </summary>
		private static readonly Dictionary<MelmeVioAssetType, Vector2[]> SLOTS = new Dictionary<MelmeVioAssetType, Vector2[]>
		{
			{ MelmeVioAssetType.Head, new Vector2[] { new Vector2(PART_SIZE, 2 * PART_SIZE) } },
			{ MelmeVioAssetType.Torso, new Vector2[] { new Vector2(PART_SIZE, PART_SIZE) } },
			{ MelmeVioAssetType.Arm, new Vector2[] { new Vector2(0, PART_SIZE), new Vector2(2 * PART_SIZE, PART_SIZE) } },
			{ MelmeVioAssetType.Leg, new Vector2[] { new Vector2(PART_SIZE, 0) } },
			{ MelmeVioAssetType.Misc, new Vector2[] { new Vector2(2 * PART_SIZE, 2 * PART_SIZE) } },
		};

		private int _page;

		public MonsterMakerGame() : base() {}

		protected override void Start()
		{
			_gameXML = SB_Globals.CONFIG_XML.GetNode("config/games/game", "id", GameConfig.GAME_ID.ToString());

			MelmeVioPackAsset part = null;
			bool newCreation = false;

			if (SCENE_CONFIG_OBJECT != null)
			{
				part = SCENE_CONFIG_OBJECT.GetValue(GameConfig.MONSTER_MAKER_PART) as MelmeVioPackAsset;

				if (SCENE_CONFIG_OBJECT.GetValue(GameConfig.MONSTER_MAKER_PAGE) != null)
					_page = (int)SCENE_CONFIG_OBJECT.GetValue(GameConfig.MONSTER_MAKER_PAGE);

				if (SCENE_CONFIG_OBJECT.GetValue(GameConfig.MONSTER_MAKER_NEW_CREATION) != null)
					newCreation = (bool)SCENE_CONFIG_OBJECT.GetValue(GameConfig.MONSTER_MAKER_NEW_CREATION);
			}

			base.Start();

			GameConfig.MonsterXML = new XmlDocument();

			if (newCreation || GameConfig.MONSTER_CREATION_ID == string.Empty)
			{
				GameConfig.MONSTER_CREATION_ID = "monster_" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
				GameConfig.MonsterXML.AppendChild(GameConfig.MonsterXML.CreateElement("monster"));
			}
			else
			{
				GameConfig.MonsterXML.Load(MonsterFile(".xml"));
			}

			if (part != null) PlacePart(part);

			Texture2D picture = DrawMonster();

			if (part != null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(MonsterFile(".xml")));
				GameConfig.MonsterXML.Save(MonsterFile(".xml"));
				File.WriteAllBytes(MonsterFile(".png"), picture.EncodeToPNG());
			}

			transform.Find("Monster").GetComponent<SpriteRenderer>().sprite = Sprite.Create(picture, new Rect(0, 0, picture.width, picture.height), new Vector2(0.5f, 0.5f), 1f);
		}

		/// <summary>
		/// The monster's file with the extension given: &lt;monsters&gt;/&lt;id&gt;/&lt;id&gt;&lt;extension&gt;.
		/// </summary>
		private string MonsterFile(string extension)
		{
			string id = GameConfig.MONSTER_CREATION_ID;
			return MonsterManager.instance.MonstersRootFolder + "/" + id + "/" + id + extension;
		}

		/// <summary>
		/// Adds the part to GameConfig.MonsterXML as &lt;part id subtype file/&gt;, in place of the part of its
		/// subtype, if any.
		/// </summary>
		private void PlacePart(MelmeVioPackAsset part)
		{
			XmlElement monster = GameConfig.MonsterXML.DocumentElement;

			XmlNode old = monster.SelectSingleNode("part[@subtype='" + part.subtype + "']");
			if (old != null) monster.RemoveChild(old);

			XmlElement element = GameConfig.MonsterXML.CreateElement("part");
			element.SetAttribute("id", part.id);
			element.SetAttribute("subtype", part.subtype.ToString());
			element.SetAttribute("file", part.assetName);
			monster.AppendChild(element);
		}

		/// <summary>
		/// The picture of the parts in GameConfig.MonsterXML, each drawn from its pack file into its cells.
		/// </summary>
		private Texture2D DrawMonster()
		{
			Texture2D picture = new Texture2D(3 * PART_SIZE, 3 * PART_SIZE);

			foreach (XmlElement element in GameConfig.MonsterXML.DocumentElement.SelectNodes("part"))
			{
				Texture2D part = new Texture2D(2, 2);
				part.LoadImage(File.ReadAllBytes(SB_ShopUtils.GetLocalAssetDirectoryPath() + "/" + element.GetAttribute("file")));

				MelmeVioAssetType subtype = (MelmeVioAssetType)Enum.Parse(typeof(MelmeVioAssetType), element.GetAttribute("subtype"));

				foreach (Vector2 slot in SLOTS[subtype])
				{
					for (int y = 0; y < Math.Min(part.height, PART_SIZE); y++)
					{
						for (int x = 0; x < Math.Min(part.width, PART_SIZE); x++)
						{
							Color colour = part.GetPixel(x, y);
							if (colour.a > 0) picture.SetPixel((int)slot.x + x, (int)slot.y + y, colour);
						}
					}
				}
			}

			picture.Apply();
			return picture;
		}

		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);

			if (eventType != SB_Button.BUTTON_UP) return;

			if (btn.name == "btn_add_part")
			{
				KeyValueObject kvo = new KeyValueObject();
				kvo.SetKeyValue(GameConfig.MONSTER_MAKER_PAGE, _page);

				LoadScene("MonsterMaker_BodyPartsMenu", kvo);
			}
			else if (btn.name == "btn_done")
			{
				LoadScene("MonsterMaker_CreationsMenu");
			}
		}
	}
}
