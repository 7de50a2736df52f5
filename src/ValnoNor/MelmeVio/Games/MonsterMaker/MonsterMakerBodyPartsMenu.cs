/*
 * Part picker for the monster maker. Start reads the start page and the new-creation flag from the
 * config, then requests the MonsterMakerParts assets. OnPackAssetsLoaded builds one page set for
 * each part type in the order Head, Torso, Arm, Leg, Misc, with unlocked items first, then locked
 * ones, and a shop promo item last. Tapping the promo opens shop gating, while an unlocked part
 * goes to "MonsterMaker_Game" with the part, the page and the flag. Update pauses the menu while
 * the game is paused or a popup is shown.
 */
using ValnoNor.UI.SwipeMenu;
using ValnoNor.Scenes;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Popups;
using ValnoNor.Controls;
using ValnoNor.CALVOZO;
using ValnoNor.Data;
using ValnoNor.Utils;
using ValnoNor.MelmeVio;


namespace ValnoNor.MelmeVio.Games.MonsterMaker
{
	public class MonsterMakerBodyPartsMenu : MonsterMakerBase {

		//PRIVATE MEMBERS	
		ArrayList menuTypes = new ArrayList();
		
		public MonsterMakerBodyPartsMenu () : base() {}
				
		private SwipeMenu _menu;
		private int _startPage;
		private int spriteLoadCount;
		private int spriteLoadTotal;
		private bool _newMonster;

		protected override void Start ()
		{
			
			_gameXML = SB_Globals.CONFIG_XML.GetNode("config/games/game","id",GameConfig.GAME_ID.ToString());
			
			_gameHelpPopupVO = new SB_PopupVO((int)SB_PopupEnums.Position.BOTTOM_MID, "Games/Common/GenericSwipe_GameHelp_Prefab", string.Empty, string.Empty, null);
			
			// Without a config, _startPage stays 0 and _newMonster stays false.
			if (SCENE_CONFIG_OBJECT != null)
			{
				
				if (SCENE_CONFIG_OBJECT.GetValue(GameConfig.MONSTER_MAKER_PAGE) != null)
					_startPage = (int)SCENE_CONFIG_OBJECT.GetValue(GameConfig.MONSTER_MAKER_PAGE);
				
				if(SCENE_CONFIG_OBJECT.GetValue(GameConfig.MONSTER_MAKER_NEW_CREATION) != null)
				{
					// Unboxing throws if the stored value is not a bool.
					_newMonster = (bool) SCENE_CONFIG_OBJECT.GetValue(GameConfig.MONSTER_MAKER_NEW_CREATION);
				}
			}

			// Runs after the config is read; MonsterMakerBase.Start also opens the session here
			// when none is open yet.
			base.Start();
			
			//INIT BUTTONS
			_uiControls.ShowButtons( new List<string>{"ui_back_btn", "ui_pause_btn"} );
			
			// SET UP SWIPE MENU
			_menu = transform.Find("SwipeMenu").gameObject.GetComponent<SwipeMenu>();
			
			//GET PACK DATA
			MelmeVioPackManager.instance.GetPackAssetList (StoryCreator.MelmeVioAssetType.MonsterMakerParts, OnPackAssetsLoaded, String.Empty);
			
		}
		
		protected override void Init()
		{
			Text text = transform.Find("title/label").GetComponent<Text>();
			string s = SB_Utils.GetNodeValueFromConfigXML("config/copy/monster_maker/text", "pick_parts", "id");
			text.text = SB_Utils.SanitizeString( s );
		
					AddListeners();
					}
		
		private void MenuItemSelected(SwipeMenuItem item)
		{
			MelmeVioSwipeMenuItem menuItem = (MelmeVioSwipeMenuItem)item;
			// The shop item is checked first, so it opens gating whatever its locked state.
			if(menuItem.shopLink)
			{
				LogButtonEvent("ShopButton", null, false);
				ShowShopGating();
			}
			else if(!menuItem.assetData.locked)
			{
				// The tracked item is named by the asset's name.
				Dictionary<string, string> parameters = new Dictionary<string, string>
				{
					{ "Item", menuItem.assetData.assetName}
				};
				
				LogButtonEvent("MonsterPartSelected", parameters, false);
				
				// The menu and its tap handler are switched off so that only one selection starts
				// the outro.
				_menu.enabled = false;
				RemoveListeners();
				
				KeyValueObject outroPassInObject = new KeyValueObject();
				outroPassInObject.SetKeyValue(GameConfig.MONSTER_MAKER_PART, menuItem.assetData);
				outroPassInObject.SetKeyValue(GameConfig.MONSTER_MAKER_PAGE, _menu.GetCurrentPageNumber());
				// The flag is passed on unchanged to the game scene.
				outroPassInObject.SetKeyValue(GameConfig.MONSTER_MAKER_NEW_CREATION, _newMonster);
				
				PlayOutroAndLoad("MonsterMaker_Game", "Outro", outroPassInObject);
			}
		}
		
		protected override void Update()
		{
			// The pause state is set on every frame, and base.Update() runs either way; the null
			// check covers frames before Start has assigned _menu.
			if (_userPausedGame || _popupManager.CurrentPopupObject != null )
			{
				if (_menu != null) _menu.Paused = true;
			}else{
				if (_menu != null) _menu.Paused = false;
			}
				base.Update();
		}
		
		private void AddListeners()
			{	
				_menu.OnHandleTap = MenuItemSelected;
			}				

		private void RemoveListeners()
		{
			_menu.OnHandleTap = null;
			}

		private void OnPackAssetsLoaded( List<MelmeVioPackAsset> contentList ){
			warn("OnPackAssetsLoaded()");

			error("----------------------------------------------------OnPackAssetsLoaded() " + contentList.Count);
			///SO do some crazy JUCKING about to get them sorted properly properly.
			//first, put all unlocked first, followed by all loced, followed by shop related item
			menuTypes.Add( ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Head );
			menuTypes.Add( ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Torso );
			menuTypes.Add( ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Arm );
			menuTypes.Add( ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Leg );
			menuTypes.Add( ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Misc );
			
		
			// Same stable split as in the fact files menu: unlocked in their list order, then
			// locked in their list order.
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

			for(int i=0; i<menuTypes.Count; i++)
			{
				ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType type = (ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType) menuTypes[i];
				ArrayList menu = new ArrayList();
			
				for(int j=0; j< lockedLast.Count; j++)
				{
					MelmeVioPackAsset asset = (MelmeVioPackAsset) lockedLast[j];
					if( asset.subtype == type )
					{
						GameObject item = (GameObject)Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
						MelmeVioSwipeMenuItem menuItem = item.GetComponent<MelmeVioSwipeMenuItem>();
						menuItem.SetMelmeVioItem(asset);
						
						menu.Add( menuItem );
					}
				}

				// Every type gets a promo item after its assets, so a type that has no assets
				// still gets a set holding only the promo.
				GameObject shopLink = (GameObject)Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
				MelmeVioSwipeMenuItem sl = shopLink.GetComponent<MelmeVioSwipeMenuItem>();
				sl.MakeShopPromo();
				
				menu.Add( sl );
				
				_menu.AddPageSet( menu, new Vector2(5,3), new Vector2(86,86), -1);
			}

			// Called after every set is built, so the restored page number can refer to any of
			// them.
			_menu.ResetToPage(_startPage);
			_menu.DoInitialAnim();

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
