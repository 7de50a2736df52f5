/*
 * Lets the user pick a layout for a new story page. SetupMenu takes every layout prefab under
 * PageLayouts, shrinks it and moves it into a copy of the swipe menu template, using the page's
 * PageType as the item id. Tapping an item resets the shared current-page data, stores the chosen
 * layout and a page number equal to the story's page count, and loads the editor scene. A
 * PickLayout tutorial is shown when it is the current one and is completed on the first mouse
 * press.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Xml.Serialization;
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.History;
using ValnoNor.Data;
using ValnoNor.MelmeVio.Games.Story;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.User;
using ValnoNor.Utils;

using ValnoNor.Popups;
using ValnoNor.MelmeVio.Games.StoryReader;

namespace ValnoNor.MelmeVio.Games.StoryCreator
{
	public class StoryCreatorPageLayoutMenu : StoryCreatorBase
	{
		private SwipeMenu 					_menu;
		
		private TutorialScene				_tutorial;		

		public StoryCreatorPageLayoutMenu() {}
		
		protected override void Start()
		{
			// Assigned before base.Start runs, so the help popup description is already in place
			// then.
			_gameHelpPopupVO 				= new SB_PopupVO((int)SB_Globals.POPUP_TYPES.TYPE_GAME_HELP, "Games/Common/GenericSwipe_GameHelp_Prefab");

			base.Start();
			
			_menu							= transform.Find("SwipeMenu").gameObject.GetComponent<SwipeMenu>();

			SetupMenu();
		}

		protected override void Init()
		{
			Text title						= transform.Find("title/label").GetComponent<Text>();
			string titleStr					= SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/pick_a_layout/text", "title");
			title.text						= SB_Utils.SanitizeString(titleStr);
			
			AddListeners();

			if(TutorialScene.IsCurrentTutorial("PickLayout"))
			{
				_tutorial					= TutorialScene.CreateTutorial();
				_tutorial.ShowTutorial();			
			}
		}

		private void SetupMenu()
		{
			ArrayList itemArray				= new ArrayList();

			Transform pageLayouts			= transform.Find("PageLayouts");
			
			// Reparenting the first child into the menu item removes it from PageLayouts, so the
			// count drops on each pass; without the SetParent call this loop would never end.
			while(pageLayouts.childCount > 0)
			{
				Transform item				= transform.Find("PageLayouts").gameObject.transform.GetChild(0); 
				GameObject itemGO			= item.gameObject;
				
				StoryPage storyPage			= itemGO.GetComponent<StoryPage>();
				
				GameObject menuItemGO		= (GameObject)Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);		
				SwipeMenuItem menuItem		= menuItemGO.GetComponent<SwipeMenuItem>();		
				
				menuItem.id					= storyPage.PageType;
				
				item.transform.position 	= menuItemGO.transform.position;
				// Scales the layout by 156/3000, about 0.052, on x and y.
				storyPage.transform.localScale 		= new Vector2(156.0f/3000.0f, 156.0f/3000.0f);
				
				itemGO.transform.SetParent(menuItemGO.transform.Find("Content").gameObject.transform);
				
				itemArray.Add(menuItem);
			}

			_menu.AddPageSet(itemArray, new Vector2(5.0f, 3.0f), new Vector2(86.0f, 86.0f));	
			_menu.DoInitialAnim();			
		}

		private void MenuItemSelected(SwipeMenuItem item)
		{
			LogButtonEvent("PageLayoutChosen_" + item.id);
			
			error("SELECTED LAYOUT " + item.id);
			
			// Drops the newest scene-history entry before the editor is loaded.
			SB_SceneHistory.instance.RemoveLastItem();
			
			
			GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.Reset();
			GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageLayoutType 		= item.id;
			// Pages are numbered from 0, so with three existing pages (0, 1, 2) NumberOfPages is 3
			// and the new page becomes page 3.
			GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageNum				= GameConfig.STORY_EDITOR_SETTINGS.NumberOfPages;

			PlayOutroAndLoad("StoryCreator_Editor", "Outro");	
		}
		
		protected override void Update()
		{
			// While paused or while a popup is open, neither the tutorial check nor base.Update
			// runs.
			if(_userPausedGame || _popupManager.CurrentPopupObject != null)
				return;
			
			if(Input.GetMouseButtonDown(0) && _tutorial != null && _tutorial.IsShowing() && TutorialScene.IsCurrentTutorial("PickLayout"))
			{
				_tutorial.CompleteTutorialStep();
			}

			base.Update();
		}

		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
			// Pauses swiping while a popup is open and resumes it when the popup closes.
			switch(eventType)
			{			
				case "popupClosed":					
					_menu.Paused 			= false;
					break;			
				case "popupStarted":					
					_menu.Paused 			= true;
					break;
			}

			base.HandleOnPopupEvent(popup, eventType);
		}

		private void AddListeners()
		{
			_menu.OnHandleTap				= MenuItemSelected;
		}
		
		private void RemoveListeners()
		{
			_menu.OnHandleTap				= null;
		}		
		
		protected override void OnDestroy()
		{
			RemoveListeners();
		
			_menu							= null;

			_tutorial						= null;
			
			base.OnDestroy();
		}
	}
}
