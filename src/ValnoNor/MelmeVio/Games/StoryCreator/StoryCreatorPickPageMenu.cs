/*
 * Lists the pages of the story being edited and lets the user open, add, delete or preview them.
 * Init loads the story XML from StoryFile in a coroutine, and SetupMenu builds one swipe item per
 * story/page node plus a new-page item while below the page cap. Tapping a page stores its data in
 * GameConfig.STORY_EDITOR_SETTINGS and loads the editor, and the new-page item goes to the layout
 * menu. Tapping a delete icon opens a confirmation popup; confirming deletes that page's image,
 * shifts later pages and their images down one number, saves the XML and rebuilds the menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Data;
using ValnoNor.MelmeVio.Games.Story;
using ValnoNor.History;
using ValnoNor.Popups;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.Utils;
using ValnoNor.User;
using ValnoNor.MelmeVio.Games.StoryReader;

namespace ValnoNor.MelmeVio.Games.StoryCreator
{
	public class StoryCreatorPickPageMenu : StoryCreatorBase
	{
		/// <summary>
		/// Id and object name of the extra item that starts a new page; MenuItemSelected tells it
		/// apart from real pages by this id.
		/// </summary>
		private const string 				NEW_BTN_ID				= "NEW_PAGE_BTN";
		
		private SB_Button 					_btnNew;		
		private XmlDocument					_storyXML;
	
		private SwipeMenu 					_menu;		
		
		/// <summary>
		/// Item waiting on the delete confirmation; set by ShowDeletePopup, read by OnDoDeleteItem
		/// and cleared by CloseDeletePopup.
		/// </summary>
		private MelmeVioPageSwipeMenuItem		_deleteItem;
		
		private TutorialScene				_tutorial;
		
		public StoryCreatorPickPageMenu() {}
		
		protected override void Start()
		{
			_gameHelpPopupVO 				= new SB_PopupVO((int)SB_Globals.POPUP_TYPES.TYPE_GAME_HELP, "Games/StoryCreator/PickPage_GameHelp_Prefab");

			base.Start();
			
			_menu							= transform.Find("SwipeMenu").gameObject.GetComponent<SwipeMenu>();

			warn("*************************************");
			warn(GameConfig.STORY_EDITOR_SETTINGS.ToString());
			warn("*************************************");
		}
		
		protected override void Init()
		{
			Text title					= transform.Find("title/label").GetComponent<Text>();
			string titleStr				= SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/pick_a_page/text", "title");
			title.text					= SB_Utils.SanitizeString(titleStr);

			string queryLoadingPageText	= SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/chooser/text", "carousel_loading");
			
			// && binds tighter than ||, so the no-pages path runs when no story file is set, or
			// when XML is already loaded and holds no page nodes; otherwise the file is loaded
			// asynchronously and the menu is built when loading ends.
			if(GameConfig.STORY_EDITOR_SETTINGS.StoryFile.Length == 0 || _storyXML != null && StoryXMLNumberOfPages() == 0)
			{			
				queryLoadingPageText	= SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/chooser/text", "carousel_error_no_pages");
				GameConfig.STORY_EDITOR_SETTINGS.NumberOfPages			= 0;
			}
			else
			{
				StartCoroutine(LoadStoryXML());		
			}

			AddListeners();			
		}

		private IEnumerator LoadStoryXML()
		{
			string url					= "file:///" + GameConfig.STORY_EDITOR_SETTINGS.StoryFile;
			
			Debug.LogError("----> LoadDataXML " + url);
			
			WWW www						= new WWW(url);
			
			yield return www;
			
			// Only a response without error and longer than 16 characters is parsed; on failure
			// the error is just logged and the menu stays empty.
			if(www.error == null && www.text.Length > 16)
			{
				var textRead 			= new StringReader(www.text);
				
				textRead.Read();  // skip first character
				
				_storyXML				= new XmlDocument();
				
				_storyXML.LoadXml(textRead.ReadToEnd());			// read rest of text
				
				// Shared through the settings, which OnDoDeleteItem later clones from.
				GameConfig.STORY_EDITOR_SETTINGS.StoryXML				= _storyXML;
				
				SetupMenu();		
			}
			else
			{
				Debug.LogError("----> ERROR: " + www.error);
			}
			
			www.Dispose();
			www							= null;	
			
			StopCoroutine(LoadStoryXML());
		}

		private int StoryXMLNumberOfPages()
		{
			if(_storyXML == null)
				return 0;

			// The path is relative to the document, so it counts the page elements directly under
			// the root story element.
			XmlNodeList children		= _storyXML.SelectNodes("story/page");

			return children.Count;			
		}

		private void SetupMenu()
		{
			ArrayList itemArray			= new ArrayList();

			XmlNodeList children 		= _storyXML.SelectNodes("story/page");
			
			int pageCount				= 0;

			foreach(XmlElement pageXMLItem in children)
			{
				// int.Parse throws if the number attribute is missing or is not an integer, which
				// stops the whole menu build.
				int pageNum					= int.Parse(pageXMLItem.GetAttribute("number"));
				string pageLayout			= pageXMLItem.GetAttribute("layoutType");

				Debug.LogError("pageXMLItem found! pageNum: " + pageNum + ", layoutType: " + pageLayout);
				
				GameObject menuItemGO		= (GameObject)Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
				MelmeVioPageSwipeMenuItem item	= menuItemGO.GetComponent<MelmeVioPageSwipeMenuItem>();

				menuItemGO.transform.Find("Background").gameObject.SetActive(false);
				menuItemGO.transform.Find("NewIcon").gameObject.SetActive(false);
				
				// Page 0 gets no visible delete icon.
				if(pageNum == 0)
					menuItemGO.transform.Find("btn_delete").gameObject.SetActive(false);
				
				StoryPageData pageData				= new StoryPageData();
				
				pageData.PageNum					= pageNum;
				pageData.PageLayoutType				= pageLayout;
				pageData.PageXML					= pageXMLItem;

				item.SetupItem(pageData);

				itemArray.Add(item);		
				
				pageCount++;			
			}

			// Example: with three pages and a cap above three, the menu holds four items, the last
			// being the new-page item; at the cap no such item is added.
			if(pageCount < StoryManager.STORY_MAX_PAGES)
			{
				GameObject menuItemGO		= (GameObject)Instantiate(transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
				MelmeVioPageSwipeMenuItem item	= menuItemGO.GetComponent<MelmeVioPageSwipeMenuItem>();
				
				item.id						= NEW_BTN_ID;								
				menuItemGO.name				= NEW_BTN_ID;
				
				menuItemGO.transform.Find("btn_delete").gameObject.SetActive(false);
				
				itemArray.Add(item);
			}
				
			_menu.AddPageSet(itemArray, new Vector2(5.0f, 2.0f), new Vector2(86.0f, 120.0f));			
			// Recounted here so the layout menu numbers a new page from the current count.
			GameConfig.STORY_EDITOR_SETTINGS.NumberOfPages			= StoryXMLNumberOfPages();

			_menu.DoInitialAnim();

			int currentTutorialIndex	= SB_UserProfileManager.instance.CurrentProfile.tutorialNum;
			int totalTutorials			= SB_Globals.TUTORIAL_IDS.GetLength(0);
			
			int tutorialNum				= TutorialScene.GetTutorialNum("CreateNewPage");
			
			Debug.LogError("TUTORIAL NUMBERS " + currentTutorialIndex + " " + tutorialNum);
			
			// If this tutorial step is current but the story already has more than one page, the
			// tutorials are marked done by storing the number after "Complete" and saving the
			// profile; otherwise the tutorial overlay is shown.
			if(TutorialScene.IsCurrentTutorial("CreateNewPage"))
			{
				if(pageCount > 1)
				{
					SB_UserProfileManager.instance.CurrentProfile.tutorialNum 	= TutorialScene.GetTutorialNum("Complete") + 1;
					SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);					
				}
				else
				{					
					_tutorial				= TutorialScene.CreateTutorial();
					_tutorial.ShowTutorial();			
				}
			}
		}

		protected void OnDoDeleteItem()
		{
			//delete picture from filesystem
			StoryPageData pageData					= _deleteItem.pageData;
			
			warn("...cloning existing story xml");
			// Works on a copy; the shared document and _storyXML are replaced only after the copy
			// has been saved.
			XmlDocument tempDoc						= (XmlDocument)GameConfig.STORY_EDITOR_SETTINGS.StoryXML.Clone();
			
			XmlNodeList children 					= tempDoc.SelectNodes("story/page");
			XmlNode removeChild						= null;
			
			bool foundPage							= false;
			
			//delete pic file with pageNum (url )
			File.Delete(StoryManager.instance.GetImageFilePath(GameConfig.STORY_EDITOR_SETTINGS.StoryID, pageData.PageNum, ".jpg"));
			
			// Nodes are visited in document order. Example: deleting page 1 of pages 0 to 3
			// removes image 1, renumbers page 2 to 1 and moves its image into the freed name, then
			// does the same for page 3 to 2. File.Move throws when the target exists, so each move
			// relies on the lower image having been deleted or moved first.
			for(int i = 0; i < children.Count; i++)
			{
				XmlElement node 					= (XmlElement)children[i];
				
				int childPageNum					= (int.Parse(node.GetAttribute("number")));
				
				if(childPageNum == pageData.PageNum)
				{
					removeChild						= node;
					foundPage						= true;
				}
				else if(childPageNum > pageData.PageNum)
				{
					string layoutType				= node.GetAttribute("layoutType");
					
					int newPageNum					= childPageNum-1;
					
					node.SetAttribute("number", newPageNum.ToString());
					
					File.Move(StoryManager.instance.GetImageFilePath(GameConfig.STORY_EDITOR_SETTINGS.StoryID, childPageNum, ".jpg"), StoryManager.instance.GetImageFilePath(GameConfig.STORY_EDITOR_SETTINGS.StoryID, newPageNum, ".jpg"));
					
					File.Delete(StoryManager.instance.GetImageFilePath(GameConfig.STORY_EDITOR_SETTINGS.StoryID, childPageNum, ".jpg"));
				}
			}
			
			// The matched node is removed only after the loop, so the node list is not changed
			// while it is walked.
			if(removeChild != null)
				removeChild.ParentNode.RemoveChild(removeChild);
			
			//overwrite story xml with removed story/page attribs
			
			string newXML							= SB_Utils.BeautifyXML(tempDoc);

			StoryManager.instance.SaveStory(newXML, GameConfig.STORY_EDITOR_SETTINGS.StoryID);
			
			_storyXML								= tempDoc;
			GameConfig.STORY_EDITOR_SETTINGS.StoryXML				= tempDoc;
			
			GameConfig.STORY_EDITOR_SETTINGS.NumberOfPages			= StoryXMLNumberOfPages();
			
			_menu.DeleteItem(_deleteItem);
			
			// The menu is rebuilt from the saved XML so that item numbers, delete icons and the
			// new-page item match the renumbered pages.
			_menu.ClearMenu();
			
			SetupMenu();
		}

		private void MenuItemSelected(SwipeMenuItem item)
		{
			MelmeVioPageSwipeMenuItem smi		= item as MelmeVioPageSwipeMenuItem;

			error("TutorialIsShowing(): " + TutorialIsShowing() + ", IsTutorialButton(" + smi.id + "): " + IsTutorialButton(smi.id));

			// While a tutorial is showing, only its own buttons respond; otherwise every item
			// does.
			if(!TutorialIsShowing() || (TutorialIsShowing() && IsTutorialButton(smi.id)))	
			{
				if(smi.id == NEW_BTN_ID)
				{
					LogButtonEvent("CreateNewPage");
					
					transform.Find("Loader").gameObject.SetActive(true);
					
					LoadScene("StoryCreator_PageLayoutMenu", null, true);
					
					if(_tutorial != null)
						_tutorial.CompleteTutorialStep();
				}
				else
				{
					// The tap's screen position is turned into world space so the item can test it
					// against its delete icon.
					Vector2 pos				= Camera.main.ScreenToWorldPoint(Input.mousePosition);
				
					if(smi.DeletePressed(pos))
					{
						LogButtonEvent("DeletePage");
						
						ShowDeletePopup(smi);
					}
					else
					{
						LogButtonEvent("EditPage");
						
						transform.Find("Loader").gameObject.SetActive(true);
						
						// Stores the tapped page's data in the shared settings before the editor
						// scene is loaded.
						GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData				= smi.pageData;
						
						LoadScene("StoryCreator_Editor", null, true);
					}
				}
			}
		}
		
		private void ShowDeletePopup(MelmeVioPageSwipeMenuItem item)
		{
			transform.Find("ConfirmPopup/PopupHolder/Text").GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/chooser/text", "confirm_delete_page");
			
			_menu.Enable(false);
			
			_deleteItem						= item;
			
			Animator animator				= transform.Find("ConfirmPopup").gameObject.GetComponent<Animator>();			
			
			SB_Button btnDeleteYes			= transform.Find("ConfirmPopup/PopupHolder/DeleteYesBtn").gameObject.GetComponent<SB_Button>();
			SB_Button btnDeleteNo			= transform.Find("ConfirmPopup/PopupHolder/DeleteNoBtn").gameObject.GetComponent<SB_Button>();
			
			btnDeleteYes.enabled			= true;
			btnDeleteNo.enabled				= true;
			
			animator.Play("AnimOn");
		}
		
		private void CloseDeletePopup()
		{
			_deleteItem						= null;
		
			Animator animator				= transform.Find("ConfirmPopup").gameObject.GetComponent<Animator>();			
			animator.Play("AnimOff");
			
			_menu.Enable(true);
		}		
		
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			// && binds tighter than ||, so a button passes when no tutorial shows, when it is a
			// tutorial button, or when IsUIButton accepts it.
			if(!TutorialIsShowing() || (TutorialIsShowing() && IsTutorialButton(btn.name) || IsUIButton(btn.name)))	
			{			
				base.OnBtnHandler(btn, eventType);
				
				if (eventType == "MouseUp") 
				{
					if (btn.name == "DeleteYesBtn") 
					{
						LogButtonEvent("DeletePage_Yes");
						
						// Order matters: CloseDeletePopup clears _deleteItem, which OnDoDeleteItem
						// still needs.
						OnDoDeleteItem();
						CloseDeletePopup();
					}
					else if (btn.name == "DeleteNoBtn") 
					{
						LogButtonEvent("DeletePage_No");
						
						CloseDeletePopup();
					}
					else if (btn == transform.Find("preview_btn").gameObject.GetComponent<SB_Button>())
					{
						// Reached when btn is the preview_btn component itself; this button is
						// matched by object rather than by name.
						LogButtonEvent("PreviewStory");
						
						PreviewPress();
					}
				}
			}
		}

		private void PreviewPress()
		{
			// Copies the story id and file into the reader settings before the reader scene is
			// loaded.
			StoryReader.GameConfig.STORY_READER_SETTINGS.StoryID 		= GameConfig.STORY_EDITOR_SETTINGS.StoryID;
			StoryReader.GameConfig.STORY_READER_SETTINGS.StoryFile	 	= GameConfig.STORY_EDITOR_SETTINGS.StoryFile;

			LoadScene("StoryReader", null, true);
		}

		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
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
		
			_btnNew							= null;

			_storyXML						= null;

			_menu							= null;
			
			_deleteItem						= null;
			
			base.OnDestroy();
		}
	}
}
