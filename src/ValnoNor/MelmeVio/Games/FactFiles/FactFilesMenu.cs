/*
 * Lists the biography assets as swipe menu pages, with one page set for each subtype in the fixed
 * order Doctor, Companion, Monster, Prop, and unlocked items before locked ones. Start restores
 * the page to open, either from the static handoff or from the scene config, and then asks the
 * pack manager for the assets. The menu is built in the OnBiosLoaded callback. Tapping an unlocked
 * item opens the fact file view with the asset and the current page, and the view sends that page
 * back on return.
 */
using ValnoNor.UI.SwipeMenu;
using ValnoNor.Scenes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Base;
using ValnoNor.Popups;
using ValnoNor.Controls;
using ValnoNor.CALVOZO;
using ValnoNor.Data;
using ValnoNor.Utils;
using ValnoNor.MelmeVio;

namespace ValnoNor.MelmeVio.Games.FactFiles
{
	public class FactFilesMenu : SB_GameScene {

		//PRIVATE MEMBERS	
		ArrayList menuTypes = new ArrayList();
				
		private SwipeMenu _menu;
		private int _startPage;
		
		protected override void Start ()
		{
			// The id is the literal "0", which matches FactFiles GameConfig.GAME_ID.
			_gameXML = SB_Globals.CONFIG_XML.GetNode("config/games/game","id","0");
			
			_gameHelpPopupVO = new SB_PopupVO((int)SB_PopupEnums.Position.BOTTOM_MID, "Games/Common/GenericSwipe_GameHelp_Prefab", string.Empty, string.Empty, null);
			
			if (GameConfig.FACT_FILE_MENU_KV != null)
			{
				// Used once and cleared, just like the view's handoff.
				SCENE_CONFIG_OBJECT = GameConfig.FACT_FILE_MENU_KV;
				GameConfig.FACT_FILE_MENU_KV = null;
			}
			// _startPage stays 0 when there is no config or no page entry.
			if (SCENE_CONFIG_OBJECT != null)
				if (SCENE_CONFIG_OBJECT.GetValue(GameConfig.FACT_FILE_PAGE) != null)
					_startPage = (int)SCENE_CONFIG_OBJECT.GetValue(GameConfig.FACT_FILE_PAGE);

			// Unlike the view, base.Start() runs only after the incoming config has been read.
			base.Start();
			
			//INIT BUTTONS
			_uiControls.ShowButtons( new List<string>{"ui_back_btn", "ui_pause_btn"} );
			
			// SET UP SWIPE MENU
			_menu = transform.Find("SwipeMenu").gameObject.GetComponent<SwipeMenu>();
			
			// Loading is asynchronous; the menu stays empty until OnBiosLoaded builds it.
			MelmeVioPackManager.instance.GetPackAssetList (StoryCreator.MelmeVioAssetType.Biography, OnBiosLoaded, String.Empty);
		}
		
		protected override void Init()
		{
			// Sets the title from the copy config and attaches the tap handler.
			Text text = transform.Find("title/label").GetComponent<Text>();
			string s = SB_Utils.GetNodeValueFromConfigXML("config/copy/fact_files/text", "title", "id");
			text.text = SB_Utils.SanitizeString( s );

			AddListeners();
		}
		
		private void OnBiosLoaded( List<MelmeVioPackAsset> contentList ){
			warn("OnBiosLoaded()");
			
			//hack since the stupid pack manager doesn't implment its own filtered loading
			//and since other games use this loading without the reorder version
			//then that would break everything. so as a safe solution do it again here for the fact files game

			menuTypes.Add( ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Doctor );
			menuTypes.Add( ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Companion );
			menuTypes.Add( ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Monster );
			menuTypes.Add( ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Prop );
			
			// A stable split: each group keeps the list's order, so [A locked, B, C locked, D]
			// becomes [B, D, A, C].
			ArrayList unlocked = new ArrayList();
			ArrayList locked = new ArrayList();
			
			for(int i=0; i< contentList.Count; i++)
			{
				MelmeVioPackAsset asset = contentList[i];
				
				if(asset.locked) locked.Add( asset );
				else unlocked.Add( asset );
			}
			
			ArrayList lockedLast = new ArrayList();
			for(int i=0; i < unlocked.Count; i++){
				lockedLast.Add( (MelmeVioPackAsset) unlocked[i] );
			}
			for(int i=0; i < locked.Count; i++){
				lockedLast.Add( (MelmeVioPackAsset) locked[i] );
			}

			// Assets whose subtype is not one of these four types get no menu item.
			for(int i=0; i<menuTypes.Count; i++)
			{
				ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType type = (ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType) menuTypes[i];
				ArrayList menu = new ArrayList();
			
				for(int j=0; j< lockedLast.Count; j++)
				{
					MelmeVioPackAsset asset = (MelmeVioPackAsset) lockedLast[j];
					
					if( asset.subtype == type )
					{
		            	// Each item is a clone of the template item inside the swipe menu.
		            	GameObject item = (GameObject)Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
						MelmeVioSwipeMenuItem menuItem = item.GetComponent<MelmeVioSwipeMenuItem>();
						menuItem.SetMelmeVioItem(asset);
						menu.Add( menuItem );
					}
				}
				
				// Only the Doctor set is added with (4,3) as its second argument; every other type
				// uses (5,3).
				if(type == ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Doctor )
					_menu.AddPageSet( menu, new Vector2(4,3), new Vector2(86,86), -1);
				else _menu.AddPageSet( menu, new Vector2(5,3), new Vector2(86,86), -1);				
			}

			// Called after every page set has been added, so the restored page number can refer to
			// any of them.
			_menu.ResetToPage(_startPage);
			_menu.DoInitialAnim();
		}
		
		private void MenuItemSelected(SwipeMenuItem item)
		{
			MelmeVioSwipeMenuItem page = (MelmeVioSwipeMenuItem)item;
			
			// Taps on locked items do nothing.
			if(!page.assetData.locked)
			{
				// The menu and its tap handler are switched off so that no second tap starts
				// another load during the outro.
				_menu.enabled = false;
				RemoveListeners();

				KeyValueObject outroPassInObject = new KeyValueObject();
				outroPassInObject.SetKeyValue(GameConfig.FACT_FILE, page.assetData);
				outroPassInObject.SetKeyValue(GameConfig.FACT_FILE_PAGE, _menu.GetCurrentPageNumber());
				PlayOutroAndLoad("FactFiles_FileView", "Outro", outroPassInObject);
			}
		}
		
		protected override void Update()
		{
			// While the user has paused or a popup is open, base.Update() does not run at all.
			if (_userPausedGame || _popupManager.CurrentPopupObject != null )
				return;
			else
				base.Update();
		}
		
		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{	
			switch (eventType)
			{
				case "popupClosed":
					// The menu resumes when a popup closes and pauses when one starts; the base
					// class then handles the event as well.
					_menu.Paused = false;
					break;
				case "popupStarted":
					_menu.Paused = true;
					break;
				default:
					break;
			}
			
			base.HandleOnPopupEvent(popup, eventType);
		}
		
		private void AddListeners()
			{
				_menu.OnHandleTap = MenuItemSelected;
					
			}
			
		private void RemoveListeners()
		{
				_menu.OnHandleTap = null;
			}
		
		protected override void LoadParentsArea()
		{
			
			// The current page is stored in the handoff, on a new object when there is no config,
			// so returning here reopens the same page.
			if (SCENE_CONFIG_OBJECT != null)
				GameConfig.FACT_FILE_MENU_KV = SCENE_CONFIG_OBJECT;
			else
				GameConfig.FACT_FILE_MENU_KV = new KeyValueObject();
			
			GameConfig.FACT_FILE_MENU_KV.SetKeyValue(GameConfig.FACT_FILE_PAGE, _menu.GetCurrentPageNumber());
			
			base.LoadParentsArea();
		}
	
		
		protected override void OnDestroy()
		{	
			// The tap handler is removed before the menu object is destroyed.
			RemoveListeners();
			
			Destroy(_menu.gameObject);
			_menu = null;

			if(menuTypes != null)
			{
				menuTypes.Clear();
				menuTypes = null;
			}
			
			base.OnDestroy();
		}
	}
}
