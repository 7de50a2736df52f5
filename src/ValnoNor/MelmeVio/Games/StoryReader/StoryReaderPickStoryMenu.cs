/*
 * Builds a swipe menu of stories and routes a tap either to the story reader scene or to a shop
 * gate. Start finds the menu and message text and sets the title for the premade page set. Init
 * fills the menu from the story folders that StoryManager returns and connects the tap and
 * page-set callbacks. Each folder becomes a cloned menu item sorted into a premade set or a user
 * set, and a premade story switches to its locale sub-folder when one exists. A chosen story's ID
 * and XML path are written to GameConfig's story reader settings before the outro plays and the
 * reader loads.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Popups;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.Utils;

namespace ValnoNor.MelmeVio.Games.StoryReader
{
	public class StoryReaderPickStoryMenu : StoryReaderBase
	{
		/// <summary>
		/// Page-set indexes passed to the page-set callback; they match the order in which
		/// SetupMenu adds the two sets.
		/// </summary>
		public const int PAGESET_PREMADE_COMICS = 0;
		public const int PAGESET_MY_COMICS = 1;
		
		private const string NEW_BTN_ID = "NEW BTN";
		private SB_Button		_btnNew;
		
		private XmlDocument		_storyXML;
		private SwipeMenu		_menu;
		private Text _messageText;

		override protected void Start()
		{
			_gameHelpPopupVO = new SB_PopupVO(
				SB_Popup.HELP,
				"Games/Common/GenericSwipe_GameHelp_Prefab" ) ;
			
			base.Start();
			
			_menu = transform.Find("SwipeMenu").gameObject.GetComponent<SwipeMenu>();
			_messageText = transform.Find("Message").GetComponent<Text>();
			_messageText.text = String.Empty;
			
			// Set default page set.
			HandleMenuPageSetChanged(PAGESET_PREMADE_COMICS);
		}
		
		override protected void Init()
		{
			SetupMenu();
			AddListeners ();
		}
		
		private void SetupMenu()
		{
			ArrayList storyDirPaths = StoryManager.instance.SanitizeFolders();
			int numItemsAdded = 0;
			
			// With no folders, the configured no-stories message is shown and the method returns
			// before any page set is added or the initial animation runs.
			if (storyDirPaths.Count == 0)
			{
				LogSceneEvent("Error_NoStoriesFound");
				_messageText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_reader/text", "no_stories_found", "id");
				return;
			}
			
			ArrayList pageSet_PremadeComics = new ArrayList();
			ArrayList pageSet_MyComics = new ArrayList();
			
			FileInfo xmlFile;
			string storyID;
			string storyDirPath;
			for(int i = 0; i < storyDirPaths.Count; i++)
			{
				storyDirPath = (string)storyDirPaths[i];
				
				// The ID comes from the unlocalised folder path, so the user/premade check and the
				// stored ID stay the same whatever the locale.
				storyID = StoryManager.instance.GetStoryID(storyDirPath);
				
				// Only for premade stories: use the locale sub-folder when there is one.
				if (StoryManager.instance.IsUserStoryId(storyID) == false) 
				{
					string localeStoryDirPath = storyDirPath + StoryManager.instance.GetLocaleSubFolder();
					
					// if the story is one of the SB ones, it'll have a folder in the locale language
					if (Directory.Exists(localeStoryDirPath)==true)
					{
						warn("-----> FOUND LOCALISED STORY FOLDER: "+localeStoryDirPath);
						storyDirPath = localeStoryDirPath;
					}
					
				}
				
				xmlFile = StoryManager.instance.GetStoryXML(storyDirPath);
				
				GameObject menuItem;
				// Each item is a copy of the template SwipeMenuItem child, and only copies are
				// placed in page sets.
				menuItem = (GameObject)Instantiate (transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
				
				MelmeVioStorySwipeMenuItem item;
				item = menuItem.GetComponent<MelmeVioStorySwipeMenuItem>();
				error("SetupMenu "+storyDirPath);
				// i is the position in the full folder list, not within a page set; for folders
				// [premade, user, premade], the premade items get 0 and 2 and the user item gets
				// 1.
				item.SetupItem(storyID, xmlFile.FullName, i);
				
				// sort in to page sets
				if (StoryManager.instance.IsUserStoryId(storyID) == false)
				{
					pageSet_PremadeComics.Add(item);
				}
				else
				{
					pageSet_MyComics.Add(item);
				}
				
				numItemsAdded ++;
			}
			
			// The premade set is added first and the user set second, matching
			// PAGESET_PREMADE_COMICS and PAGESET_MY_COMICS.
			_menu.AddPageSet(pageSet_PremadeComics, new Vector2(4f, 1f), new Vector2(114f, 220f), -1);
			_menu.AddPageSet(pageSet_MyComics, new Vector2(4f, 1f), new Vector2(114f, 220f), -1);
			_menu.DoInitialAnim();
		}
		
		private void MenuItemSelected(SwipeMenuItem item)
		{
			var menuItem = (MelmeVioStorySwipeMenuItem)item;
			
			string storyID = menuItem.storyID;
			
			/* ----------------------------- ANALYTICS ------------------------------ */
			
			if (StoryManager.instance.IsUserStoryId(storyID)==true) 
			{
				LogSceneEvent("ReadUserStory");
			}
			else 
			{
				// Slashes are stripped only from premade IDs, for example "/x/" becomes "x"; the
				// settings below still receive the unmodified menuItem.storyID.
				storyID = storyID.Replace("/", "");
				storyID = storyID.Replace("\\", "");
				
				LogSceneEvent("ReadSBStory", new Dictionary<string, string>{{"Story",storyID}});
			}
			
			/* ----------------------------- GATE THE CONTENT ------------------------------ */
			if (storyID == "astory_99")
			{
				// The gate check compares the stripped ID for premade stories and the raw ID for
				// user stories.
				LogButtonEvent("ShopButton");
				ShowShopGating();
			}
			else{
				
				GameConfig.STORY_READER_SETTINGS.StoryID = menuItem.storyID;
				GameConfig.STORY_READER_SETTINGS.StoryFile = menuItem.storyFile;
				
				PlayOutroAndLoad("StoryReader","Outro");
			}
		}
		
		/* ----------------------------- POPUP ------------------------------ */
		
		override protected void HandleOnPopupEvent( SB_BasePopup popup, string eventType )
		{
			switch( eventType )
			{
			// The menu stays paused from popup start until popup close, and the base class then
			// handles the same event.
			case "popupClosed":
				_menu.Paused = false;
				break;
			case "popupStarted":
				_menu.Paused = true;
				break;
			}
			
			base.HandleOnPopupEvent( popup, eventType );
		}
		
		/* ----------------------------- BUTTONS ------------------------------ */
		
		private void HandleMenuPageSetChanged(int pageSet)
		{
			
			// Any page-set value other than the two constants leaves the title empty.
			string titleText = String.Empty;
			
			if (pageSet == PAGESET_PREMADE_COMICS){
				LogSceneEvent("MenuPage_PremadeComics");
				titleText = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_reader/text", "title_premade_comics", "id");
			}
			else if (pageSet == PAGESET_MY_COMICS){
				LogSceneEvent("MenuPage_MyComics");
				titleText = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_reader/text", "title_my_comics", "id");
			}
			
			Text myLabel = transform.Find("title/label").GetComponent<Text>();
			
			myLabel.text = SB_Utils.SanitizeString(titleText);
		}
		
		private void AddListeners()
		{
			// The handlers are assigned rather than added with +=, so repeated calls replace them
			// instead of stacking them.
			_menu.OnHandleTap = MenuItemSelected;
			_menu.OnPageSetChanged = HandleMenuPageSetChanged;
		}

		private void RemoveListeners()
		{
			_menu.OnHandleTap = null;
			_menu.OnPageSetChanged = null;
		}
		
		override protected void OnDestroy()
		{
			// Clearing the delegates first drops the menu's references to this component's
			// handlers before the fields are nulled.
			RemoveListeners();
			
			_btnNew = null;
			
			_storyXML = null;
			_menu = null;
			_messageText = null;

			
			base.OnDestroy();
		}
		
	}
	
}
