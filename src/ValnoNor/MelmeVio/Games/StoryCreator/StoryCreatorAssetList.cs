/*
 * Builds a paged swipe menu of story assets for one asset type and routes the tapped item onward.
 * Start reads the type, filter and page numbers from the scene's key-value config, or from one
 * stashed in GameConfig.ASSET_MENU_KV. It then either reads Monster Maker creation folders from
 * disk or asks MelmeVioPackManager for pack assets, whose callback OnAssetsLoaded adds page sets.
 * Prop and ColouringIn loads chain a second load (VisualEffect, creations) that adds further
 * pages. Tapping a character reloads this scene filtered to that character, while other unlocked
 * items open the editor with their asset data. Taps, back, parents area and shop also move the
 * tutorial step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

using ValnoNor.Base;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.Utils;
using ValnoNor.Sound;
using ValnoNor.Controls;
using ValnoNor.Popups;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.User;
using ValnoNor.Data;
using ValnoNor.MelmeVio.Games.MonsterMaker;

namespace ValnoNor.MelmeVio.Games.StoryCreator
{
	public class StoryCreatorAssetList : StoryCreatorTrackingBase
	{
		// - variables - //
		protected const int BTN_SOUND_CHANNEL = 7;
		/// <summary>
		/// Asset types that get a page set each in OnAssetsLoaded. Entries build up across chained
		/// loads, so a later call walks the earlier entries too and only adds items where an entry
		/// equals the current placement type.
		/// </summary>
		ArrayList menuTypes = new ArrayList();
		/// <summary>
		/// Stays SoundEffect when the config gives no type, and is changed during the Prop and
		/// ColouringIn chains so later code sees the follow-up type.
		/// </summary>
		protected MelmeVioAssetType _assetType = MelmeVioAssetType.SoundEffect;
		/// <summary>
		/// Only the first pack request uses this filter; the chained VisualEffect request is made
		/// without it.
		/// </summary>
		string _assetFilterByID = String.Empty;
		protected ValnoNor.UI.SwipeMenu.SwipeMenu _menu;
		/// <summary>
		/// Page shown after each pack load; set by the back button to return to the characters page
		/// the user left.
		/// </summary>
		int _startPage = 0;
		/// <summary>
		/// Characters page number this screen was opened from, handed back as StartPage when the
		/// back button returns to AllCharacters.
		/// </summary>
		int _lastPage = 0;
		SB_Button _backBtn;
		Text _messageText;
		TutorialScene _tutorial;
		/// <summary>
		/// Grid size passed to AddPageSet; OnAssetsLoaded sets it again for every page set, so this
		/// starting value is always replaced.
		/// </summary>
		protected Vector2 _grid = new Vector2(5f,3f);
		protected Vector2 _gap = new Vector2(86,86);
		
		// - properties - //
		// - constructor - //
		// - methods - //
		protected override void Start()
		{
			_gameXML = SB_Globals.CONFIG_XML.GetNode("config/games/game", "id", GameConfig.GAME_ID.ToString());
			
			// Game help popup
			_gameHelpPopupVO = new SB_PopupVO(SB_Popup.HELP, "Games/Common/GenericSwipe_GameHelp_Prefab", "");
			
			// A config stashed by LoadParentsArea or LoadShop wins over the scene's own config.
			// The static is cleared straight away so it is used only on the next visit.
			if(GameConfig.ASSET_MENU_KV != null)
			{
				SCENE_CONFIG_OBJECT = GameConfig.ASSET_MENU_KV;
				GameConfig.ASSET_MENU_KV = null;
			}
			if(SCENE_CONFIG_OBJECT!=null)
			{
				if(SCENE_CONFIG_OBJECT.GetValue("AssetType") != null)
				{
					// AssetType is stored by MenuItemSelected and the back button as a
					// MelmeVioAssetType value.
					_assetType = (MelmeVioAssetType)(int)SCENE_CONFIG_OBJECT.GetValue("AssetType");
				}
				if(SCENE_CONFIG_OBJECT.GetValue("FilterAssetsByID") != null)
				{
					_assetFilterByID = (string)SCENE_CONFIG_OBJECT.GetValue("FilterAssetsByID");
				}
				if(SCENE_CONFIG_OBJECT.GetValue("LastPage") != null)
				{
					// LastPage comes from MenuItemSelected when drilling into a character, and
					// StartPage from the back button.
					_lastPage = (int)SCENE_CONFIG_OBJECT.GetValue("LastPage");
				}
				if(SCENE_CONFIG_OBJECT.GetValue("StartPage") != null)
				{
					_startPage = (int)SCENE_CONFIG_OBJECT.GetValue("StartPage");
				}
			}
			
			// Only the pause button is requested, set before base.Start() runs.
			_uiButtons = new List<string>(new string[] { SB_ButtonConfig.UI_PAUSE_BTN });
			
			base.Start();
			
			// These children must exist; Find returns null otherwise and the following
			// GetComponent call throws.
			_backBtn = transform.Find("back_btn").gameObject.GetComponent<SB_Button>();
			_menu = transform.Find("SwipeMenu").gameObject.GetComponent<ValnoNor.UI.SwipeMenu.SwipeMenu>();
			_messageText = transform.Find("Message").GetComponent<Text>();
			warn("_assetType: "+_assetType);

			// Creations come from disk folders, not from the pack manager, so they skip
			// OnAssetsLoaded on this path.
			if(_assetType == MelmeVioAssetType.MonsterMakerCreations)
			{
				LoadMonsterMakerCreationItems();
			}
			else
			{
				MelmeVioPackManager.instance.GetPackAssetList(_assetType,OnAssetsLoaded,_assetFilterByID);
			}
		}
		
		/// <summary>
		/// Picks the tracking ID and title copy by asset type. Any type not listed, such as Doctor,
		/// Companion or Monster, gets the poses title, no tracking event and pair = true, which the
		/// AddCharacter4 tutorial check uses.
		/// </summary>
		protected override void Init()
		{
			string trackingID = string.Empty;
			string textID = string.Empty;
			bool pair = false;
			
			if(_assetType == MelmeVioAssetType.Background)
			{
				trackingID = "Backgrounds";
				textID = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/asset_menu/text","title_backgrounds","id");
			}
			else if(_assetType == MelmeVioAssetType.AllCharacters)
			{
				trackingID = "Characters";
				textID = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/asset_menu/text","title_characters","id");
			}
			else if(_assetType == MelmeVioAssetType.SpeechBubble)
			{
				trackingID = "Speech";
				textID = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/asset_menu/text","title_speech","id");
			}
			else if(_assetType == MelmeVioAssetType.Prop || _assetType == MelmeVioAssetType.VisualEffect)
			{
				trackingID = "Props";
				textID = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/asset_menu/text","title_props","id");
			}
			else if(_assetType == MelmeVioAssetType.MonsterMakerCreations || _assetType == MelmeVioAssetType.ColouringIn)
			{
				trackingID = "MonsterCreations";
				textID = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/asset_menu/text","title_creations","id");
			}
			else if(_assetType == MelmeVioAssetType.SoundEffect)
			{
				trackingID = "Sounds";
				textID = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/asset_menu/text","title_sound","id");
			}
			else
			{
				textID = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/asset_menu/text","title_poses","id");
				pair = true;
			}
			
			// Log page event count
			if (trackingID.Length > 0)
			{
				LogSceneEvent (trackingID);
			}
			
			// The title copy found in the config XML is sanitized before display.
			Text titleText = transform.Find("title/label").GetComponent<Text>();
			titleText.text = SB_Utils.SanitizeString(textID);
			
			AddListeners();
			
			// Check for tutorials
			if(TutorialScene.IsCurrentTutorial("AddBackground3") && _assetType == MelmeVioAssetType.Background)
			{
				ShowTutorial();
			}
			else if(TutorialScene.IsCurrentTutorial("AddCharacter3") && _assetType == MelmeVioAssetType.AllCharacters)
			{
				ShowTutorial();
			}
			else if(TutorialScene.IsCurrentTutorial("AddCharacter4") && pair == true)
			{
				ShowTutorial();
			}
		}
	
		/// <summary>
		/// Only creation types get a message; other asset types return without changing the text.
		/// </summary>
		protected void ShowNoCreationsMessage()
		{
			if(_assetType == MelmeVioAssetType.MonsterMakerCreations || _assetType == MelmeVioAssetType.ColouringIn)
			{
				Debug.LogError("no monster creations exist");
				string textID = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/asset_menu/text","title_no_creations","id");
				_messageText.text = SB_Utils.SanitizeString(textID);
			}
		}

		/// <summary>
		/// Splits the loaded assets into page sets per entry in menuTypes, appends a shop promo
		/// where needed, then shows the start page. It may start one follow-up load that calls back
		/// into this method.
		/// </summary>
		protected virtual void OnAssetsLoaded(List<MelmeVioPackAsset> contentList)
		{
			// Decides whether a shop promo item is appended to each page set; true for single-type
			// lists and for the VisualEffect pass.
			bool isBtmSwipeSection = false;
			warn("------------- OnAssetsLoaded() contentList.Count: "+contentList.Count);
			Debug.LogError("ASSETS LOADED");
			// An empty list stops here with no pages. An empty Prop or ColouringIn list still
			// starts its follow-up load. The message is only shown for creation types, so other
			// empty lists leave a blank menu.
			if(contentList.Count == 0)
			{
				if(_assetType == MelmeVioAssetType.Prop)
				{
					_assetType = MelmeVioAssetType.VisualEffect;
					MelmeVioPackManager.instance.GetPackAssetList(_assetType,OnAssetsLoaded);
				}
				else if(_assetType == MelmeVioAssetType.ColouringIn)
				{
					_assetType = MelmeVioAssetType.MonsterMakerCreations;
					LoadMonsterMakerCreationItems();
				}
				else
				{
					ShowNoCreationsMessage();
				}
				return;
			}
			
			// If we're loading all characters, set up menu types
			if(_assetType == MelmeVioAssetType.AllCharacters)
			{
				menuTypes.Add(MelmeVioAssetType.Doctor);
				menuTypes.Add(MelmeVioAssetType.Companion);
				menuTypes.Add(MelmeVioAssetType.Monster);
			}
			else if(_assetType == MelmeVioAssetType.Prop)
			{
				menuTypes.Add(MelmeVioAssetType.Prop);
			}
			else
			{
				menuTypes.Add(_assetType);
				isBtmSwipeSection = true;
			}
			
			// Sort into assets and locked assets, then into asset types
			ArrayList unlockedList = new ArrayList();
			ArrayList lockedList = new ArrayList();
			for(int n=0; n<contentList.Count; n++)
			{
				MelmeVioPackAsset data = contentList[n];
				// Skip title text - for now!
				if(data.id == "title_text" || (data.SBOnly && !SB_Globals.ALLOW_STORY_EDITING))
				{
					
				}
				else
				{
					if(data.locked)
					{
						lockedList.Add(data);
					}
					else
					{
						unlockedList.Add(data);
					}
				}
			}
			
			// Join the two lists
			ArrayList combinedList = new ArrayList();
			for(int p=0; p<unlockedList.Count; p++)
			{
				combinedList.Add(unlockedList[p]);
			}
			for(int q=0; q<lockedList.Count; q++)
			{
				combinedList.Add (lockedList[q]);
			}
			
			// Add the pages
			for(int n=0; n<menuTypes.Count; n++)
			{
				MelmeVioAssetType menuType = (MelmeVioAssetType)menuTypes[n];
				ArrayList tempList = new ArrayList();
				
				for(int j=0; j<combinedList.Count; j++)
				{
					MelmeVioPackAsset tempData = (MelmeVioPackAsset)combinedList[j];
					MelmeVioAssetType placementType = _assetType;
					
					// In the AllCharacters view each asset goes to the page for its own subtype;
					// otherwise every item matches the single page type.
					if(_assetType == MelmeVioAssetType.AllCharacters)
					{
						placementType = tempData.subtype;
					}
					if(placementType == menuType)
					{
						GameObject obj = (GameObject)Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
						MelmeVioSwipeMenuItem menuItem = obj.GetComponent<MelmeVioSwipeMenuItem>();
						menuItem.SetMelmeVioItem(tempData);
						
						// The colour follows _assetType, not the page type, so in the
						// AllCharacters view no branch matches and items keep the template's
						// colour.
						if(_assetType == MelmeVioAssetType.Doctor)
						{
							menuItem.SetItemColour(SB_Globals.COLOUR_BACK_DOCTOR);
						}
						else if(_assetType == MelmeVioAssetType.Companion)
						{
							menuItem.SetItemColour(SB_Globals.COLOUR_BACK_COMPANION);
						}
						else if(_assetType == MelmeVioAssetType.Monster)
						{
							menuItem.SetItemColour(SB_Globals.COLOUR_BACK_MONSTER);
						}
						else if(_assetType == MelmeVioAssetType.Prop)
						{
							menuItem.SetItemColour(SB_Globals.COLOUR_BACK_PROPS);
						}
						else if(_assetType == MelmeVioAssetType.SpeechBubble)
						{
							menuItem.SetItemColour(SB_Globals.COLOUR_BACK_SPEECH);
						}
						else if(_assetType == MelmeVioAssetType.VisualEffect)
						{
							menuItem.SetItemColour(SB_Globals.COLOUR_BACK_FX);
						}
						else if(_assetType == MelmeVioAssetType.MonsterMakerCreations)
						{
							menuItem.SetItemColour(SB_Globals.COLOUR_BACK_MONSTER);
						}
						tempList.Add(menuItem);
					}
				}
				
				if(menuType == MelmeVioAssetType.VisualEffect)
				{
					isBtmSwipeSection = true;
				}
				
				// Only the Doctor page of the AllCharacters view and creations lists use a 4 by 3
				// grid; a Doctor-only list has _assetType == Doctor, so it falls through to 5 by
				// 3.
				if(menuType == MelmeVioAssetType.Doctor && _assetType != MelmeVioAssetType.Doctor)
				{
					_grid = new Vector2(4f,3f);
				}
				else if(_assetType == MelmeVioAssetType.MonsterMakerCreations)
				{
					_grid = new Vector2(4f,3f);
				}
				else
				{
					_grid = new Vector2(5f,3f);
				}
				// The promo goes last and is skipped for an empty page set.
				if(isBtmSwipeSection && tempList.Count > 0)
				{
					GameObject obj = (GameObject)Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
					MelmeVioSwipeMenuItem menuItem = obj.GetComponent<MelmeVioSwipeMenuItem>();
					menuItem.MakeShopPromo();
					tempList.Add(menuItem);
				}
				
				// AddPageSet is called even when tempList is empty, so a menu type with no
				// matching items still adds a page set.
				_menu.AddPageSet(tempList, _grid, _gap);
			}

			// Runs on every call, so a chained load resets the menu to _startPage again after
			// adding its pages.
			_menu.ResetToPage(_startPage);
			_menu.DoInitialAnim();
			
			// If we've loaded props, we now also need to load visual effects
			if(_assetType == MelmeVioAssetType.Prop)
			{
				// _assetType changes before the request, so the callback treats the second list as
				// VisualEffect, adds it to menuTypes and gives it a promo and FX colour.
				_assetType = MelmeVioAssetType.VisualEffect;
				MelmeVioPackManager.instance.GetPackAssetList(_assetType,OnAssetsLoaded);
			}
			else if(_assetType == MelmeVioAssetType.ColouringIn)
			{
				_assetType = MelmeVioAssetType.MonsterMakerCreations;
				LoadMonsterMakerCreationItems();
			}
		}
		
		/// <summary>
		/// One item per creation folder, showing that folder's first PNG. Folders without PNGs are
		/// skipped, and if all are skipped an empty page set is still added with no message. Uses a
		/// fixed 4 by 3 grid and 86 gap and always opens page 0, ignoring _startPage.
		/// </summary>
		private void LoadMonsterMakerCreationItems()
		{
			warn("LoadMonsterMakerCreationItems");
			// Clean up first
			MonsterManager.instance.SanitizeFolders();
			
			string[] spriteLoadPaths = MonsterManager.instance.MonstersContentFolders;
			warn("_spriteLoadTotal: "+spriteLoadPaths.Length);

			// Added before the empty check, so the type is recorded even when no folders exist.
			menuTypes.Add(MelmeVioAssetType.MonsterMakerCreations);
			ArrayList tempList = new ArrayList();
			if(spriteLoadPaths.Length == 0)
			{
				ShowNoCreationsMessage();
				return;
			}
			for(int n=0; n<spriteLoadPaths.Length; n++)
			{
				string monsterFolder = spriteLoadPaths[n];
				string monsterID = MonsterManager.instance.GetMonsterID(monsterFolder);
				ArrayList loadPNGs = MonsterManager.instance.GetMonsterPNGs(monsterFolder);
				if (loadPNGs.Count > 0)
				{
					FileInfo fi = (FileInfo)loadPNGs[0];
					
					// Creations use their own item template instead of the pack item one.
					GameObject obj = (GameObject)Instantiate(transform.Find("SwipeMenu/MonsterMakerSwipeMenuItem").gameObject);
					MonsterMakerSwipeMenuItem menuItem = obj.GetComponent<MonsterMakerSwipeMenuItem>();
					menuItem.SetMenuItem(monsterID, fi.FullName);
					tempList.Add(menuItem);
				}
			}
			_menu.AddPageSet(tempList, new Vector2(4f,3f), new Vector2(86f,86f));
			_menu.ResetToPage(0);
			_menu.DoInitialAnim();
		}
		
		/// <summary>
		/// A shop promo tap opens shop gating, a locked item does nothing, and an unlocked item
		/// leaves the screen. A character opens this scene again filtered to its subtype and id,
		/// and any other asset opens the editor with its data.
		/// </summary>
		protected virtual void MenuItemSelected(ValnoNor.UI.SwipeMenu.SwipeMenuItem item)
		{
			MelmeVioSwipeMenuItem menuItem = (MelmeVioSwipeMenuItem)item;
			if(menuItem.shopLink)
			{
				LogButtonEvent("ShopButton");
				ShowShopGating();
			}
			else if(!menuItem.assetData.locked)
			{
				// Disabling the menu and dropping the tap handler stops a second tap from starting
				// another scene load during the outro.
				_menu.enabled = false;
				RemoveListeners();
				KeyValueObject kvObj = new KeyValueObject();
				
				// Check if character
				if(_assetType == MelmeVioAssetType.AllCharacters)
				{
					Dictionary<string,string> eventParameters = new Dictionary<string,string>{
						{GAEvents.PARAMETER_POSE, menuItem.assetData.id}
					};
					LogButtonEvent("Character", eventParameters);
					
					kvObj.SetKeyValue("AssetType", menuItem.assetData.subtype);
					kvObj.SetKeyValue("FilterAssetsByID", menuItem.assetData.id);
					// Saved so the back button in the filtered view can return to this same
					// characters page.
					kvObj.SetKeyValue("LastPage", _menu.GetCurrentPageNumber());
					
					PlayOutroAndLoad("StoryCreator_AssetList", "Outro", kvObj);
				}
				else
				{
					if(_assetType == MelmeVioAssetType.MonsterMakerCreations)
					{
						LogButtonEvent("AssetSelected_UserMonsterCreation");
					}
					else
					{
						Dictionary<string,string> eventParameters = new Dictionary<string,string>{
							{GAEvents.PARAMETER_ITEM, menuItem.assetData.assetName}
						};


						// Types without a branch below, such as Background or SoundEffect, log the
						// bare "AssetSelected_" name.
						string trackingEvent = "AssetSelected_";
						if(_assetType == MelmeVioAssetType.Doctor)
						{
							trackingEvent += "Doctor";
						}
						else if(_assetType == MelmeVioAssetType.Companion)
						{
							trackingEvent += "Companion";
						}
						else if(_assetType == MelmeVioAssetType.Monster)
						{
							trackingEvent += "Monster";
						}
						else if(_assetType == MelmeVioAssetType.Prop)
						{
							trackingEvent += "Prop";
						}
						else if(_assetType == MelmeVioAssetType.SpeechBubble)
						{
							trackingEvent += "SpeechBubble";
						}
						else if(_assetType == MelmeVioAssetType.VisualEffect)
						{
							trackingEvent += "VisualEffect";
						}
						LogButtonEvent(trackingEvent, eventParameters);
					}
					kvObj.SetKeyValue("AssetData", menuItem.assetData);
					PlayOutroAndLoad("StoryCreator_Editor", "Outro", kvObj);
				}
			}
		}
		
		/// <summary>
		/// Input is ignored while paused or while a popup is open. Any mouse press during a showing
		/// tutorial completes the step for the three tutorials listed, and this runs before
		/// base.Update().
		/// </summary>
		protected override void Update ()
		{
			if(_userPausedGame || _popupManager.CurrentPopupObject != null)
			{
				return;
			}
			if(Input.GetMouseButtonDown(0))
			{
				if(_tutorial!=null && _tutorial.IsShowing())
				{
					// close tutorial at this point
					if(TutorialScene.IsCurrentTutorial("AddBackground3") || TutorialScene.IsCurrentTutorial("AddCharacter3") || TutorialScene.IsCurrentTutorial("AddCharacter4"))
					{
						_tutorial.CompleteTutorialStep();
					}
				}
			}
			
			base.Update();
		}
		
		/// <summary>
		/// Acts only on mouse-up of the back button. A single character type returns to
		/// AllCharacters at _lastPage with an outro. Every other type goes straight to the editor
		/// with an empty config and no outro.
		/// </summary>
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			
			if(eventType != SB_ButtonEvent.MOUSE_UP)
			{
				return;
			}
			
			
			if(btn==_backBtn)
			{
				SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndButton1", 0.7f,BTN_SOUND_CHANNEL);
				KeyValueObject kvObj = new KeyValueObject();
				if(_assetType == MelmeVioAssetType.Doctor || _assetType == MelmeVioAssetType.Companion || _assetType == MelmeVioAssetType.Monster)
				{
					// check the tutorial
					if(TutorialScene.IsCurrentTutorial("AddCharacter5"))
					{
						// The step is changed on the current profile here but not saved, unlike
						// LoadParentsArea and LoadShop.
						SB_UserProfileManager.instance.CurrentProfile.tutorialNum = TutorialScene.GetTutorialNum("AddCharacter3");
					}
					kvObj.SetKeyValue("AssetType", MelmeVioAssetType.AllCharacters);
					kvObj.SetKeyValue("StartPage", _lastPage);
					PlayOutroAndLoad("StoryCreator_AssetList", "Outro", kvObj);
				}
				else
				{
					// check the tutorial
					if(TutorialScene.IsCurrentTutorial("AddCharacter4"))
					{
						SB_UserProfileManager.instance.CurrentProfile.tutorialNum = TutorialScene.GetTutorialNum("AddCharacter");
					}
					LoadScene("StoryCreator_Editor", kvObj);
				}
			}
			
		}
		
		/// <summary>
		/// Pausing the menu while a popup is open keeps swipes from moving it underneath.
		/// </summary>
		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
			switch(eventType)
			{
			case SB_Popup.popupClosed:
				_menu.Paused = false;
				break;
			case SB_Popup.popupStarted:
				_menu.Paused = true;
				break;
			}
			base.HandleOnPopupEvent(popup, eventType);
		}
		
		protected void AddListeners()
		{
			_menu.OnHandleTap = MenuItemSelected;
		}
		
		protected void RemoveListeners()
		{
			_menu.OnHandleTap = null;
		}

		/// <summary>
		/// The tutorial object is made once and reused, and is shown with a zero position and size.
		/// </summary>
		void ShowTutorial()
		{
			if(_tutorial == null)
			{
				_tutorial = TutorialScene.CreateTutorial();
			}
			Vector2 pos = new Vector2(0,0);
			Vector2 size = new Vector2(0,0);
			_tutorial.ShowTutorial(pos, size);
		}

		/// <summary>
		/// Rewinds the tutorial step and saves the profile, then stashes this scene's config so
		/// Start rebuilds the same list on return.
		/// </summary>
		protected override void LoadParentsArea()
		{
			// check the tutorial
			if(TutorialScene.IsCurrentTutorial("AddCharacter5"))
			{
				SB_UserProfileManager.instance.CurrentProfile.tutorialNum = TutorialScene.GetTutorialNum("AddCharacter4");
				SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);
			}
			if(TutorialScene.IsCurrentTutorial("AddCharacter4"))
			{
				SB_UserProfileManager.instance.CurrentProfile.tutorialNum = TutorialScene.GetTutorialNum("AddCharacter3");
				SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);
			}
			// Start reads this static back and clears it.
			GameConfig.ASSET_MENU_KV = SB_BaseScene.SCENE_CONFIG_OBJECT;
			base.LoadParentsArea();
		}
		
		/// <summary>
		/// Same rewind and stash as LoadParentsArea, before opening the shop.
		/// </summary>
		protected override void LoadShop()
		{
			// check the tutorial
			if(TutorialScene.IsCurrentTutorial("AddCharacter5"))
			{
				SB_UserProfileManager.instance.CurrentProfile.tutorialNum = TutorialScene.GetTutorialNum("AddCharacter4");
				SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);
			}
			if(TutorialScene.IsCurrentTutorial("AddCharacter4"))
			{
				SB_UserProfileManager.instance.CurrentProfile.tutorialNum = TutorialScene.GetTutorialNum("AddCharacter3");
				SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);
			}
			GameConfig.ASSET_MENU_KV = SB_BaseScene.SCENE_CONFIG_OBJECT;
			base.LoadShop();
		}
		
		protected override void OnDestroy()
		{
			// The tap handler is removed before the menu object is destroyed.
			RemoveListeners();
			
			Destroy(_menu.gameObject);
			_menu = null;
			if( menuTypes != null)
			{
				menuTypes.Clear();
				menuTypes = null;
			}
			_backBtn = null;
			_messageText = null;
			_tutorial = null;
			
			base.OnDestroy();
		}
	}
}
