/*
 * Builds the colouring picture picker. Start loads config and the starting page, then asks the
 * pack manager for the colouring assets, and OnBiosLoaded fills a swipe menu once the list
 * arrives. Unlocked assets are placed ahead of locked ones, and each asset gets a clone of the
 * SwipeMenuItem template. Tapping an unlocked item stops input and loads the ColouringGame scene,
 * passing the chosen asset and the current page. The page is stored under the same "colourPage"
 * key that Start reads back.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using ValnoNor;
using ValnoNor.Scenes;
using ValnoNor.Base;
using ValnoNor.Popups;
using ValnoNor.Games;
using ValnoNor.Data;
using ValnoNor.Utils;
using ValnoNor.Sound;
using ValnoNor.Cam;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.UI.SwipeMenu;


namespace ValnoNor.Games.Colouring
{
	public class ColouringMenuScene : SB_GameScene
	{
		private	SwipeMenu	_menu;
		private	int 		_startPage = 0;
		
		ArrayList	menuTypes	= new ArrayList();
		
	#region Init
		public ColouringMenuScene(){}
		
		override protected void Start()
		{
			_gameXML = SB_Globals.CONFIG_XML.GetNode("config/games/game", "id", GameConfig.GAME_ID.ToString());
            _gameHelpPopupVO = new SB_PopupVO( LayoutManager.SB_LookType.HELP, "Games/Common/GenericSwipe_GameHelp_Prefab", String.Empty, String.Empty, null );
			
			if(SB_BaseScene.SCENE_CONFIG_OBJECT!=null)
			{
				if(SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("colourPage")!=null)
				{
					// This is the page number stored by MenuItemSelected, so the menu can reopen
					// on it when this scene is loaded with that config.
					_startPage = (int) SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("colourPage");
				}
			}
			
			base.Start();
			
			_uiControls.ShowButtons( new List<string>() { "ui_back_btn", "ui_pause_btn"	} ); 
			
			_menu = transform.Find("SwipeMenu").gameObject.GetComponent<SwipeMenu>();
			
			// The asset list comes back through OnBiosLoaded, which may run after Start has
			// returned.
			MelmeVioPackManager.instance.GetPackAssetList(MelmeVioAssetType.ColouringIn, OnBiosLoaded, string.Empty);
		}
			
			
		override protected void Init()
		{
			Text menutitle =   transform.Find("title/label").GetComponent<Text>();
			
			string title =  SB_Utils.GetNodeValueFromConfigXML("config/copy/colouring/text", "title", "id");
			menutitle.text = SB_Utils.SanitizeString(title);
			
			AddListeners();
		}
		
		
		private void OnBiosLoaded( List<MelmeVioPackAsset> contentList )
		{
			warn("OnBiosLoaded()");

			// Every call adds another entry to menuTypes, and each entry adds one page set below.
			menuTypes.Add(MelmeVioAssetType.ColouringIn);
			
		
			ArrayList lockedContentList = new ArrayList();
			ArrayList unlockedContentList = new ArrayList();
			
			
			// The split keeps the original order within the unlocked group and within the locked
			// group.
			for(int i =0; i<contentList.Count; i++)
			{
				MelmeVioPackAsset melmeVioAssetVO = contentList[i];
				
				if(melmeVioAssetVO.locked)
				{
					lockedContentList.Add(melmeVioAssetVO);
				}
				else
				{
					unlockedContentList.Add(melmeVioAssetVO);
				}
			}

			
			ArrayList newList = new ArrayList();
			
			// use newlist to create array, containing sorted MelmeVioAssetVOs. Unlocked rows will be at the front of the array, 
			// then locked at the back of the array.
			
			for(int i =0; i< unlockedContentList.Count; i++)
			{
				newList.Add( unlockedContentList[i] as MelmeVioPackAsset);
			}
			
			for(int i =0; i< lockedContentList.Count; i++)
			{
				newList.Add( lockedContentList[i] as MelmeVioPackAsset);
			}
			
		
			for(int m =0; m<menuTypes.Count; m++)
			{
				MelmeVioAssetType contType = (MelmeVioAssetType)menuTypes[m];
				
				ArrayList itemList = new ArrayList();
				
				for(int i =0; i< newList.Count; i++)
				{
					MelmeVioPackAsset asset					= newList[i] as MelmeVioPackAsset;
					// Each item is a fresh copy of the template under SwipeMenu, so the template
					// itself is never handed to the menu.
					GameObject go						= (GameObject)GameObject.Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
					MelmeVioSwipeMenuItem itemScript		= go.GetComponent<MelmeVioSwipeMenuItem>();
					
					itemScript.SetMelmeVioItem(asset);
					itemList.Add(itemScript);
				}
				
				_menu.AddPageSet(itemList, new Vector2(5, 3), new Vector2(86, 86 ), -1 );
			}
			
			_menu.ResetToPage(_startPage);
		}


		
		void MenuItemSelected( SwipeMenuItem item )
		{
			MelmeVioSwipeMenuItem 	menuItem 			= (MelmeVioSwipeMenuItem)item;
			
			// Taps on locked items are ignored.
			if(!menuItem.assetData.locked)
			{
				// The menu is disabled and the tap handler removed before the outro plays, so a
				// second tap cannot start a second scene load.
				_menu.enabled = false;
				RemoveListeners();
			
				KeyValueObject kvo = new KeyValueObject();
				kvo.SetKeyValue("colourID", menuItem.assetData);
				kvo.SetKeyValue("colourPage", _menu.GetCurrentPageNumber());
			
				PlayOutroAndLoad("ColouringGame", "Outro", kvo);
			}
		}
		
		protected override void Update()
		{
			// Menu input is frozen while the game is paused or a popup is open.
			if(_userPausedGame || _popupManager.CurrentPopupObject != null){ return; }
			base.Update();
		}
		
		void AddListeners()
		{
			_menu.OnHandleTap			= MenuItemSelected;
		}
		
		void RemoveListeners()
		{
			_menu.OnHandleTap			= null;
		}
		
		protected override void OnDestroy()
		{
			RemoveListeners();
			
			Destroy(_menu.gameObject);
			_menu = null;
			
			if(menuTypes!=null)
			{
				menuTypes.Clear();
				menuTypes = null;
			}
			
			base.OnDestroy();
		}

		
	#endregion //Init
	}
}
