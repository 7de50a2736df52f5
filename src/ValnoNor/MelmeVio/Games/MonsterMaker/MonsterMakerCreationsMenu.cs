/*
 * Builds a paged swipe menu of saved monster creations, with one tile for each content folder that
 * holds at least one PNG, plus a create-new tile while fewer than 36 creation tiles exist. Start
 * loads this game's config and help popup, runs the base start, then builds the tiles. Init sets
 * the title and hooks tap handling. A tap unhooks that handler, disables the menu, records the
 * chosen creation id in GameConfig and loads the body-parts scene for a new creation or the game
 * scene for an existing one. Update pauses the menu while the user has paused or a popup is open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using ValnoNor.UI.SwipeMenu;

using ValnoNor.Popups;
using ValnoNor.Data;
using ValnoNor.Utils;
using ValnoNor.MelmeVio.Games.StoryCreator;

namespace ValnoNor.MelmeVio.Games.MonsterMaker
{
	public class MonsterMakerCreationsMenu : MonsterMakerBase
	{
		/// <summary>
		/// Sentinel id for the create-new tile, which MenuItemSelected checks to pick the scene.
		/// </summary>
		private const string NEW_BTN_ID = "NEW BTN";
		/// <summary>
		/// With 35 saved creations the new tile is still added, making 36 tiles; with 36 it is left
		/// out.
		/// </summary>
		private const int MAX_CREATIONS = 36;

		private SwipeMenu _menu;
		
		private ArrayList menuTypes 					= new ArrayList();
			
		public MonsterMakerCreationsMenu() : base()
		{
		}
	
		protected override void Start()
		{
			// Selects the game node whose id attribute matches the monster maker game's enum
			// value.
			_gameXML = SB_Globals.CONFIG_XML.GetNode("config/games/game", "id", ((int)SB_Enums.GAME_ID.MONSTER_MAKER).ToString());
			_gameHelpPopupVO = new SB_PopupVO(SB_PopupVO.TYPE_GAME_HELP, "Games/MonsterMaker/MonsterMenu_GameHelp_Prefab", string.Empty, string.Empty, null);
			
			base.Start();
			
			_uiControls.ShowButtons( new List<string>( new string[] { "ui_back_btn", "ui_pause_btn" } ) );
			_menu = transform.Find("SwipeMenu").gameObject.GetComponent<SwipeMenu>();

			PreloadMenuItems();
		}

		protected override void Init()
		{
			Text t = transform.Find("title/label").GetComponent<Text>();
			string s = SB_Utils.GetNodeValueFromConfigXML("config/copy/monster_maker/text", "title", "id");
			t.text = SB_Utils.SanitizeString(s);
			
			AddListeners();
		}
		
		// Preload the MenuItem backgrounds
		private void PreloadMenuItems()
		{
			warn("PreloadMenuItems");
			
			MonsterManager.instance.SanitizeFolders();
			
			string[] contentFolders = MonsterManager.instance.MonstersContentFolders;
			
			warn("_spriteLoadTotal: " + contentFolders.Length);
			
			
			menuTypes.Add(MelmeVioAssetType.MonsterMakerCreations);

			ArrayList data = new ArrayList();

			for (int i = 0; i < contentFolders.Length; i++)
			{
				string contentFolder = contentFolders[i];
				string id = MonsterManager.instance.GetMonsterID(contentFolder);

				ArrayList pngs = MonsterManager.instance.GetMonsterPNGs(contentFolder);

				// Folders without a PNG get no tile, so they neither show nor count toward the
				// cap.
				if (pngs.Count > 0)
				{
					// Only the first PNG is used as the tile image.
					FileInfo pngFileInfo = (FileInfo)pngs[0];

					// Every tile is a clone of the template item under SwipeMenu.
					GameObject go = (GameObject)GameObject.Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
					MonsterMakerSwipeMenuItem menuItem = go.GetComponent<MonsterMakerSwipeMenuItem>();

					menuItem.SetMenuItem(id, pngFileInfo.FullName);

					go.transform.Find("New").gameObject.SetActive(false);
					
					data.Add(menuItem);
				}
			}

			if (data.Count < MAX_CREATIONS)
			{
				GameObject go = (GameObject)GameObject.Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);

				MonsterMakerSwipeMenuItem menuItem = go.GetComponent<MonsterMakerSwipeMenuItem>();

				menuItem.id = NEW_BTN_ID;			
				
				data.Add(menuItem);
			}

			_menu.AddPageSet(data, new Vector2(4, 3), new Vector2(86, 86));
			_menu.ResetToPage(0);

			_menu.DoInitialAnim();
		}

		private void MenuItemSelected(SwipeMenuItem item)
		{
			MonsterMakerSwipeMenuItem tmp = (MonsterMakerSwipeMenuItem)item;

			warn("tmp.id: " + tmp.id);

			// Disabling the menu and dropping the tap handler first keeps a second tap from
			// starting another scene load.
			_menu.enabled = false;
			
			RemoveListeners();	
			
			if (tmp.id == NEW_BTN_ID)
			{
				LogButtonEvent("new_creation");
				
				
				// The stored id is cleared and the new-creation flag is passed, so an id chosen
				// earlier is not carried into the body-parts scene.
				GameConfig.MONSTER_CREATION_ID = string.Empty;

				KeyValueObject kvo = new KeyValueObject();
				kvo.SetKeyValue("MonsterMaker_NewCreation", true);
				
				LoadScene("MonsterMaker_BodyPartsMenu", kvo);
			}
			else
			{
				LogButtonEvent("edit_creation_" + item.index);
				
				// This is the id that PreloadMenuItems read from the creation's folder.
				GameConfig.MONSTER_CREATION_ID = tmp.id;
				
				LoadScene("MonsterMaker_Game");
			}
		}

		protected override void Update()
		{
			// Checked every frame, so the menu resumes once the pause ends or the popup closes.
			if (_userPausedGame || _popupManager.CurrentPopupObject != null)
			{
				if (_menu != null) _menu.Paused = true;
			}
			else
			{
				if (_menu != null) _menu.Paused = false;
			}
			
			base.Update();
		}

		// add button listeners
		private void AddListeners()
		{
			_menu.OnHandleTap = MenuItemSelected;
		}
		
		// remove button listeners
		private void RemoveListeners()
		{
			_menu.OnHandleTap = null;
		}

		protected override void OnDestroy()
		{
			RemoveListeners();
			
			GameObject.Destroy(_menu.gameObject);
			
			_menu = null;

			if (menuTypes != null)
			{
				menuTypes.Clear();
				menuTypes = null;
			}
			
			base.OnDestroy();
		}
		

	}
}
