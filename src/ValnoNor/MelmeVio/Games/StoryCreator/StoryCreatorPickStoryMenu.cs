/*
 * Builds the story picker: a swipe menu of the stories that may be edited, plus a tile for
 * starting a new story, and it routes taps to create, edit or delete. Start sets the title and
 * help popup and then looks up the menu. Init fills the menu and hooks the tap handler, and both
 * use `_menu`, so they depend on Start having assigned it first. Between the delete button and the
 * Yes or No answer, `_deleteItem` holds the pending story. While it is set, taps are ignored and
 * the menu is disabled. OnDestroy unhooks the tap handler and drops all references.
 */
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System;

using ValnoNor.Scenes;
using ValnoNor.Data;
using ValnoNor.Controls;
using ValnoNor.Utils;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.Popups;
using ValnoNor.User;


namespace ValnoNor.MelmeVio.Games.StoryCreator
{
	/// <summary>
	/// StoryCreator StoryCreatorPickStoryMenu
	/// </summary>
    public class StoryCreatorPickStoryMenu : StoryCreatorBase
	{
        #region CONST
        /// <summary>
        /// Given to the new-story tile as both its id and its GameObject name, and MenuItemSelected
        /// compares against it to tell that tile apart from the stories.
        /// </summary>
        private const string NEW_BTN_ID = "NEW_STORY_BTN";
        #endregion


        #region Variables

        private SB_Button _btnNew;
        private XmlDocument _storyXML;

        private SwipeMenu _menu;

        private TutorialScene _tutorial;

        /// <summary>
        /// Non-null only while the delete confirmation popup is open, and MenuItemSelected ignores
        /// every tap during that time.
        /// </summary>
        private MelmeVioStorySwipeMenuItem _deleteItem;

        #endregion

        #region Constructors

        #endregion

        #region Base Overrides

        protected override void Start()
		{
			// Set the label
			Text titleLabel = this.transform.Find ("title/label").GetComponent<Text>();
			string titleText = SB_Utils.GetNodeValueFromConfigXML (SB_Globals.COPY_XML_ROOT + @"/story_creator/chooser/text", "title", "id");
			titleLabel.text = SB_Utils.SanitizeString (titleText);
				
			// Build game help popup vo
			_gameHelpPopupVO = new SB_PopupVO( SB_Popup.HELP, SB_Globals.GAMES_FOLDER + "/StoryCreator/PickStory_GameHelp_Prefab");

            base.Start();

            // Assigned after base.Start, so anything in the base that runs before this line cannot
            // use `_menu` yet.
            _menu = this.transform.Find("SwipeMenu").gameObject.GetComponent<SwipeMenu>();

            warn("*************************************");
            warn (GameConfig.STORY_EDITOR_SETTINGS.ToString());
            warn("*************************************");
			
        }


        protected override void Init()
		{
            string infoText = SB_Utils.GetNodeValueFromConfigXML(SB_Globals.COPY_XML_ROOT + @"/story_creator/chooser/text", "carousel_loading", "id");

            // With no content folders, SetupMenu is skipped, so the menu gets neither story tiles
            // nor the new-story tile, although the tap handler is still attached below.
            if (StoryManager.instance.StoriesContentFolders.Length == 0)
			{
                infoText = SB_Utils.GetNodeValueFromConfigXML(SB_Globals.COPY_XML_ROOT + @"/story_creator/chooser/text", "carousel_error_no_stories", "id");
            }
            else
			{
                // Setup swipe menu
                SetupMenu();
            }

			AddListeners();

            int profileTutNum = SB_UserProfileManager.instance.CurrentProfile.tutorialNum;
            int backgroundNum = TutorialScene.GetTutorialNum("AddBackground");
            if (profileTutNum > backgroundNum && profileTutNum < SB_Globals.TUTORIAL_IDS.GetLength(0))
			{
			}
			
			// Run tutorial?
			if( TutorialScene.IsCurrentTutorial( "CreateNewStory" ) )
			{
				// `_tutorial` is only created when CreateNewStory is the current tutorial, and the
				// new-story tap only advances a step when it exists.
				_tutorial = TutorialScene.CreateTutorial();
				_tutorial.ShowTutorial();
			}

            base.Init();
        }

        protected override void UpdateIntroComplete()
        {
            base.UpdateIntroComplete();
        }

        #endregion

        #region Setup Menu

        /// <summary>
        /// Clones the hidden template item once per included story and adds one extra tile for a
        /// new story, then hands the whole list to the swipe menu in one AddPageSet call.
        /// </summary>
        private void SetupMenu()
        {
            ArrayList itemArray = new ArrayList();

            // Sanitize the content folders and only include editable stories
            ArrayList editableFolders = StoryManager.instance.SanitizeFolders();
            int itemsAddedToMenu = 0;
            for (int i = 0;i<editableFolders.Count;i++)
            {
                string storyFolder = (string)editableFolders[i];
                // Backslashes become forward slashes before the path is used for the ID lookup,
                // the XML lookup and a later Directory.Delete.
                storyFolder = storyFolder.Replace(@"\","/");
                
                bool isUserStory = StoryManager.instance.IsUserStory(storyFolder);
                error("storyFolder: " + storyFolder + ", isUserStory: " + isUserStory + ", ALLOW_STORY_EDITING: " + SB_Globals.ALLOW_STORY_EDITING);

                // This reduces to isUserStory || ALLOW_STORY_EDITING, so other stories are listed
                // only when editing is switched on globally.
                if (isUserStory || (!isUserStory && SB_Globals.ALLOW_STORY_EDITING))
                {
                    FileInfo storyXMLPath = StoryManager.instance.GetStoryXML(storyFolder);

                    GameObject swipeMenuItemObj = (GameObject)Instantiate(this.transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
                    MelmeVioStorySwipeMenuItem melmevioSwipeItem = swipeMenuItemObj.GetComponent<MelmeVioStorySwipeMenuItem>();
                    swipeMenuItemObj.transform.Find("Background").gameObject.SetActive(false);
                    swipeMenuItemObj.transform.Find("NewIcon").gameObject.SetActive(false);

                    // The index passed is the position in editableFolders, not the count of items
                    // added, so skipped folders leave gaps (for example, folder 0 skipped makes
                    // the first tile get index 1).
                    melmevioSwipeItem.SetupItem(StoryManager.instance.GetStoryID(storyFolder),
                        storyXMLPath.FullName, i, storyFolder);
                    itemArray.Add(melmevioSwipeItem);
                    itemsAddedToMenu++;
                }
            }

            // The new-story tile is appended last and only while under the limit; if MAX_STORIES
            // were 6 and six stories were added, no tile appears.
            if (itemsAddedToMenu < StoryManager.MAX_STORIES)
            {
                GameObject swipeMenuItemObj = (GameObject)Instantiate(this.transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
                MelmeVioStorySwipeMenuItem melmevioSwipeItem = swipeMenuItemObj.GetComponent<MelmeVioStorySwipeMenuItem>();
                melmevioSwipeItem.id = NEW_BTN_ID;
                swipeMenuItemObj.name = NEW_BTN_ID;
                // The new-story tile has its delete button hidden, and MenuItemSelected never
                // checks it for a delete press.
                swipeMenuItemObj.transform.Find("btn_delete").gameObject.SetActive(false);
                itemArray.Add(melmevioSwipeItem);
            }

            // Passes a 4 by 1 grid and 114 by 220 in the same argument slots that the sound list
            // fills from `_grid` and `_gap`.
            _menu.AddPageSet(itemArray, new Vector2(4, 1), new Vector2(114, 220), -1);
            _menu.DoInitialAnim();
        }

        #endregion

        #region Delete Item

        /// <summary>
        /// The folder is deleted recursively before the tile is removed, and this must run before
        /// CloseDeletePopup, which clears `_deleteItem`.
        /// </summary>
        protected void OnDoDeleteItem()
		{
            if(_deleteItem != null)
			{
                // A story with an empty folder path only loses its tile, and nothing is deleted on
                // disk.
                if (_deleteItem.storyFolder != string.Empty)
                {
                    Directory.Delete(_deleteItem.storyFolder, true);
                }

                // Remove the item
                _menu.DeleteItem(_deleteItem);
            }
        }

        #endregion

        #region MENU ITEM CLICK

        /// <summary>
        /// A new-story tap resets the shared editor settings and loads the editor at once. A story
        /// tap either opens the delete popup or stores the story in the editor settings and plays
        /// the outro to the page menu.
        /// </summary>
        void MenuItemSelected(SwipeMenuItem item)
		{
            if (_deleteItem == null)
            {
                MelmeVioStorySwipeMenuItem storyItem = (MelmeVioStorySwipeMenuItem)item;

                if (storyItem.id == NEW_BTN_ID)
                {
                    LogButtonEvent("CreateNewStory");

                    KeyValueObject config = new KeyValueObject();
                    // The editor scene receives this flag through the config object passed to
                    // LoadScene.
                    config.SetKeyValue("CreatingNewStory", true);

                    GameConfig.STORY_EDITOR_SETTINGS.Reset();

                    if (_tutorial != null)
                        _tutorial.CompleteTutorialStep();

                    string nextScene = "StoryCreator_Editor";
                    // The third argument is LoadScene's immediate parameter, so this skips the
                    // outro that the edit path plays.
                    LoadScene(nextScene, config, true);
                }
                else
                {
                    // The current pointer position is converted to world space so the item can
                    // test whether its delete button was hit, rather than the tile as a whole.
                    Vector3 pressPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                    if (storyItem.DeletePressed(new Vector2(pressPos.x, pressPos.y)))
                    {

                        LogButtonEvent("DeleteStory");

                        ShowDeletePopup(storyItem);
                    }
                    else
                    {
                        LogButtonEvent("EditStory");

                        // The story to edit travels through the shared editor settings, not a
                        // scene config, before leaving for the page menu.
                        GameConfig.STORY_EDITOR_SETTINGS.StoryID = storyItem.storyID;
                        GameConfig.STORY_EDITOR_SETTINGS.StoryFile = storyItem.storyFile;

                        PlayOutroAndLoad("StoryCreator_PickPageMenu", "Outro");
                    }
                }
            }
		}
        #endregion

        #region Delete Popup
        /// <summary>
        /// Disables the menu and records the item before playing the popup animation, so taps on
        /// tiles are shut out until CloseDeletePopup re-enables the menu.
        /// </summary>
        private void ShowDeletePopup(MelmeVioStorySwipeMenuItem item)
        {
            Text t = this.transform.Find("ConfirmPopup/PopupHolder/Text").GetComponent<Text>();
            t.text = SB_Utils.GetNodeValueFromConfigXML(SB_Globals.COPY_XML_ROOT + @"/story_creator/chooser/text", "confirm_delete_story", "id");

            _menu.Enable(false);
            _deleteItem = item;

            Animator anim = this.transform.Find("ConfirmPopup").gameObject.GetComponent<Animator>();
            SB_Button yesBtn = this.transform.Find("ConfirmPopup/PopupHolder/DeleteYesBtn").gameObject.GetComponent<SB_Button>();
            SB_Button noBtn = this.transform.Find("ConfirmPopup/PopupHolder/DeleteNoBtn").gameObject.GetComponent<SB_Button>();

            yesBtn.enabled = true;
            noBtn.enabled = true;

            anim.Play("AnimOn");
        }

        /// <summary>
        /// Clears `_deleteItem` first, which lets MenuItemSelected accept taps again once the menu
        /// is enabled.
        /// </summary>
        private void CloseDeletePopup()
        {
            _deleteItem = null;
            Animator anim = this.transform.Find("ConfirmPopup").gameObject.GetComponent<Animator>();
            anim.Play("AnimOff");

            _menu.Enable(true);
        }
        #endregion
        
        #region Base Overrides

        protected override void OnBtnHandler(SB_Button btn, string eventType)
        {
            // Let backbutton be handled in the base
            base.OnBtnHandler(btn, eventType);
            
            // Only mouse-up events act, so each button press deletes or cancels once.
            if (eventType == SB_ButtonEvents.BUTTON_MOUSEUP)
            {
                if (btn.name == "DeleteYesBtn")
                {
                    LogButtonEvent("DeleteStory_Yes");

                    // Delete happens before close, because closing nulls the item to be deleted.
                    OnDoDeleteItem();
                    CloseDeletePopup();
                }

                if (btn.name == "DeleteNoBtn")
                {
                    LogButtonEvent("DeleteStory_No");

                    CloseDeletePopup();
                }
            }
        }

        /// <summary>
        /// Pauses the swipe menu while another popup runs and resumes it when that popup closes,
        /// then lets the base handle the event too.
        /// </summary>
        protected override void HandleOnPopupEvent ( SB_BasePopup popup, string eventType )
        {
            switch ( eventType ) 
			{
				case SB_PopupManager.POPUP_CLOSED:
					_menu.Paused = false;
				break;

				case SB_PopupManager.POPUP_STARTED:
					_menu.Paused = true;
				break;		
			}
            base.HandleOnPopupEvent(popup,eventType);
        }

        #endregion
        
        #region Events

        private void AddListeners()
		{
            // A single delegate, not an event list, so assigning here replaces any earlier handler
            // and RemoveListeners clears it outright.
            _menu.OnHandleTap = MenuItemSelected;
        }

        private void RemoveListeners()
		{
            _menu.OnHandleTap = null;
        }

        #endregion
        
        #region Destroy

        protected override void OnDestroy()
		{
            RemoveListeners();

            _btnNew = null;
            _storyXML = null;
            _menu = null;
            _tutorial = null;
            _deleteItem = null;

            base.OnDestroy();
        }

        #endregion
    }
}
