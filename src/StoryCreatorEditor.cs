/*
 * Runs the page editor of the story creator. It builds one comic page from a layout, reloads that
 * page's saved items from XML, lets the user pick a cell and zoom into it, and edits the cell's
 * sprites with a transform tool, a tool menu and an on-screen keyboard. It then writes the whole
 * story back as XML, with a thumbnail of the page. Control follows an integer editor state: Update
 * polls input for the current state, and tween callbacks or animator progress move it on. State is
 * shared with other scenes through GameConfig.STORY_EDITOR_SETTINGS (page data, chosen cell, story
 * XML) and SB_BaseScene.SCENE_CONFIG_OBJECT, which brings in values such as a newly picked asset.
 * Init uses fields that Start assigns (_titleHolder, _storyPage), so it has to run after Start.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

using System.Xml;
using System.IO;

using ValnoNor.Base;
using ValnoNor.Utils;
using ValnoNor.User;
using ValnoNor.Controls;
using ValnoNor.History;
using ValnoNor.Data;
using ValnoNor.Cam;
using ValnoNor.Sound;
using ValnoNor.CALVOZO;
using ValnoNor.Popups;
using ValnoNor.Tweening;

using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.MelmeVio.Games.Story;

/// <summary>
/// Scene controller for editing one page. Besides its own fields it relies on inherited members
/// such as tut, _tutorialEnabled, _editorBackButton, _uiFrameBackButton, LoadScene and
/// SaveScreenArea.
/// </summary>
public class StoryCreatorEditor : StoryCreatorBase
{
    /// <summary>
    /// Pack asset id of the cover page title text. Items with this id get a rectangle hit test,
    /// open the keyboard as soon as they are selected, and show the keyboard's input box.
    /// </summary>
    private const string COVER_PAGE_TITLE_TEXT_ID = "title_text";


    private const float CELL_ITEM_LOAD_INTERVAL = 0.001f;
    
    /// <summary>
    /// Editor states held in _editorState. They are changed only through SetEditorState. The
    /// zooming and keyboard states are ended by OnTweenComplete when their tween finishes, and the
    /// two tools animation states are ended by Update once the animator clip has played through.
    /// </summary>
    private const int EDITOR_STATE_PICK_A_CELL = 0;
    private const int EDITOR_STATE_ZOOMING_IN = 1;
    private const int EDITOR_STATE_ZOOMING_OUT = 2;
    private const int EDITOR_STATE_EDIT_CELL = 3;
    private const int EDITOR_STATE_KEYBOARD_ANIM_IN = 4;
    private const int EDITOR_STATE_KEYBOARD_SHOWING = 5;
    private const int EDITOR_STATE_KEYBOARD_ANIM_OUT = 6;
    private const int EDITOR_STATE_TOOLS_ANIM_OFF = 7;
    private const int EDITOR_STATE_TOOLS_ANIM_ON = 8;
    private const int EDITOR_STATE_TOOLS_ON = 9;
    /// <summary>
    /// CellItemsLimitReached compares the chosen cell's Items.Count with this. At 20 or more items,
    /// both opening the tool menu and duplicating an item are refused with an alert.
    /// </summary>
    private const int MAX_ITEMS_PER_CELL = 20;
    private const float NEW_ITEM_SCALE_FACTOR = 0.5f;
    /// <summary>
    /// Duration in seconds of the page scale and position tweens in ResizePage. Both tweens use it,
    /// but only the scale tween calls OnTweenComplete, so that call is what moves the zoom states
    /// on.
    /// </summary>
    private const float PAGE_TWEEN_DURATION = 0.3f;
    

    /// <summary>
    /// Starts at -1, which matches no state, so the first SetEditorState call always passes its
    /// same-state check and runs that state's entry actions.
    /// </summary>
    private int _editorState = -1;

    
    private GameObject _tools;
    
    /// <summary>
    /// Screen size taken from the tk2d camera's extents and passed through SB_Utils.ZoomPoint.
    /// SetupStory sets it, and both the zoomed-out page fit and the zoomed-in cell fit are based on
    /// it.
    /// </summary>
    private float _screenWidth;
    private float _screenHeight;

    /// <summary>
    /// Fraction of the screen used for each fit: the whole page fits into 75% of the screen, and a
    /// zoomed cell fits the full screen minus _borderX and _borderY.
    /// </summary>
    private float _zoomedOutScale = 0.75f;
    private float _zoomedInScale = 1f;

    private StoryPage _storyPage;
    private Transform _storyPageLayoutPrefab;

    /// <summary>
    /// _pageZoomedOutScale is the page scale when zoomed out, and its x is also used to size the
    /// cell hit boxes. _pageZoomedInVector is a target size, not a position: the screen area a
    /// zoomed cell is fitted into.
    /// </summary>
    private Vector2 _pageZoomedOutScale;
    private Vector2 _pageZoomedOutVector;
    private Vector2 _pageZoomedInVector;
    

    
    /// <summary>
    /// Name of the child of PageLayouts used as the page. "Page0" is the cover layout: it keeps the
    /// logo on page 0, gets no PickCell tutorial, and newly added items are placed there at full
    /// scale.
    /// </summary>
    private string _pageType = "Page0";
    
    private SB_Button _assetMenuButton;

    private Transform _titleHolder;


    private SB_Keyboard _keyboard;
    private Text _currentTextField;

    private Transform _keyboardInputBox;
    private Text _keyboardInputTextField;

    
    /// <summary>
    /// Cell currently being edited. It is set by ZoomToCell and is null while zooming out or
    /// picking a cell.
    /// </summary>
    private StoryPageCell _chosenCell;

    /// <summary>
    /// Read once in Start and then removed from the scene config, so a later load of this scene is
    /// not treated as a new story again.
    /// </summary>
    private bool _creatingANewStory = false;

    private bool _mouseDown = false;
    
    private StoryCreatorEditorButtons _storyCreatorEditorButtons;
    private TransformTool _transformTool;
    private ArrayList _preloadCellItemXMLNodes;
    /// <summary>
    /// Queue of per-cell lists of item XML nodes waiting to load. The chosen cell's list sits at
    /// the front.
    /// </summary>
    private ArrayList _loadingList = new ArrayList();
    private XmlNode _currentCellItemXML;
    /// <summary>
    /// True until Update sees CellsLoaded succeed. While it is true, Update only waits for loading
    /// and handles no input.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// Subtracted from the screen width and height before a cell is fitted, leaving a margin around
    /// the zoomed cell.
    /// </summary>
    private float _borderX = 44f;
    private float _borderY = 44f;

    /// <summary>
    /// Set when the zoom-out tween completes, so LateUpdate saves the story with a thumbnail after
    /// that frame's updates have run.
    /// </summary>
    private bool _saveStoryOnLateUpdate = false;

    private SB_Button _tickBtn;

    /// <summary>
    /// Copy of the speech bubble being edited, shown above the keyboard while typing. HideKeyboard
    /// destroys it.
    /// </summary>
    private GameObject _textDisplay;

    /// <summary>
    /// Reads the new-story flag, finds the child objects, arranges scene history for a new story
    /// and builds the page through SetupStory. The Loader stays visible until Update finds every
    /// cell's sprites loaded.
    /// </summary>
    protected override void Start()
    {
        warn("************* StoryEditor Start()");

        base.Start();

        if(SB_BaseScene.SCENE_CONFIG_OBJECT != null && SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("CreatingNewStory") != null)
        {
            _creatingANewStory = (bool)SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("CreatingNewStory");
            SB_BaseScene.SCENE_CONFIG_OBJECT.RemoveKey("CreatingNewStory");
        }


        _gameHelpPopupVO = new SB_PopupVO(SB_Popup.HELP,
                                                   "Games/StoryCreator/StoryCreator_GameHelp_Prefab",
                                                   string.Empty,
                                                   string.Empty,
                                                   null);

        
        error("_creatingANewStory: " + _creatingANewStory);

        _pageType = GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageLayoutType;

        warn("_creatingANewStory: " + _creatingANewStory + ", _pageType: " + _pageType + ", NumberOfPages: " + GameConfig.STORY_EDITOR_SETTINGS.NumberOfPages);

        _tools = transform.Find("Tools").gameObject;
        _assetMenuButton = transform.Find("asset_menu_btn").GetComponent<SB_Button>();
        _titleHolder = transform.Find("title");
        _tickBtn = transform.Find("tick_btn").gameObject.GetComponent<SB_Button>();

        

        // A new story starts in cell 0, so SetupStory zooms straight into it without a tween and
        // the editor enters EDIT_CELL. The pick-a-cell state is skipped.
        if(_creatingANewStory)
        {
            GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.ChosenCell = 0; //Cell0

            // Replaces the last history entry with the page menu followed by this scene, so going
            // back from a new story returns to the page menu.
            SB_SceneHistory.instance.RemoveLastItem();
            SB_SceneHistory.instance.AddScene("StoryCreator_PickPageMenu");
            SB_SceneHistory.instance.AddScene(Application.loadedLevelName);
        }
        else
        {
            // An existing story starts in the pick-a-cell view. SetupStory may still move it to
            // EDIT_CELL when a chosen cell is already stored, for example after returning from the
            // asset list.
            SetEditorState(EDITOR_STATE_PICK_A_CELL);
        }

        error("Start() GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageNum: " + GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageNum);
        OutputEditorSettings();


        SetupStory();


        Transform loader = transform.Find("Loader");
        loader.gameObject.SetActive(true);
    }

    /// <summary>
    /// Callback of the cover title asset request. It takes the first asset, gives it the
    /// placeholder title from the config copy, a white font sized 20 to 100, places it at (0, -580)
    /// at 1.5 scale in the chosen cell and hooks the cell so the text is selected once created. An
    /// empty list adds nothing. _chosenCell is already set here because a new story forces cell 0
    /// in Start and SetupStory zooms to it.
    /// </summary>
    private void OnFrontCoverTextAssetCreated(List<MelmeVioPackAsset> contentList)
    {
        if(contentList.Count > 0)
        {
            MelmeVioPackAsset packAsset = contentList[0];
            packAsset.bodyText = SB_Utils.SanitizeString(SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/editor/text", "your_comic_title", "id"));
            packAsset.BodyFontSize = 100;
            packAsset.BodyFontMinSize = 20;
            packAsset.BodyFontMaxSize = 100;
            packAsset.BodyFontColourHex = "FFFFFF";

            CALVOZOCanvasSprite spr = AddAssetToCell(packAsset, _chosenCell.CellName);
            spr.Position = new Vector2(0, -580);
            spr.Scale = new Vector2(1.5f, 1.5f);
            _chosenCell.OnTextAssetCreated = OnTitleTextAssetCreated;
        }
    }

    /// <summary>
    /// Selects the new title at the page's current x scale, so the transform tool's rectangle
    /// matches the on-screen size. Selecting the title also opens the keyboard. The hook is removed
    /// so later text assets in this cell are not selected automatically.
    /// </summary>
    private void OnTitleTextAssetCreated(CALVOZOCanvasSprite spr)
    {
        float storyScale = _storyPage.transform.localScale.x;
        SetSelectedItem(spr, storyScale);

        _chosenCell.OnTextAssetCreated = null;
    }

    private void OutputEditorSettings()
    {
        warn("*************************************");
        warn(GameConfig.STORY_EDITOR_SETTINGS.ToString());
        warn("*************************************");
    }

    /// <summary>
    /// Wires the keyboard, the editor buttons and the transform tool callbacks, then loads the
    /// saved items. SetupCells runs before AddNewAsset, so a newly picked asset is added after the
    /// saved items of its cell have been queued. A new story also requests the cover title asset.
    /// </summary>
    protected override void Init()
    {
        warn("************* StoryEditor Init()");

        Text titleText = _titleHolder.Find("label").GetComponent<Text>();
        string label = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/pick_a_cell/text", "title", "id");
        titleText.text = SB_Utils.SanitizeString(label); 


        _keyboard = transform.Find("KeyboardContainer/Keyboard").GetComponent<SB_Keyboard>();
        _keyboard.OnKeyPressed = HandleOnKeyboardPressed;
        
        _keyboardInputBox = _keyboard.transform.Find("InputBox");
        _keyboardInputTextField = _keyboardInputBox.transform.Find("text").GetComponent<Text>();
        
        _storyCreatorEditorButtons = transform.Find("SpriteEditorBtnsContainer/SpriteEditorBtns").GetComponent<StoryCreatorEditorButtons>();
        _storyCreatorEditorButtons.OnEditorButton = HandleEditorButtonPressed;
        
        _transformTool = transform.Find("TransformTool").GetComponent<TransformTool>();
        _transformTool.OnTargetSelected = HandleTransformToolTargetSelected;
        _transformTool.OnTargetSingleTap = HandleTransformToolTargetTapped;

        SetupCells(GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData);

        AddNewAsset();



        if(_creatingANewStory)
        {
            MelmeVioPackManager.instance.GetPackAsset(MelmeVioAssetType.SpeechBubble, COVER_PAGE_TITLE_TEXT_ID, OnFrontCoverTextAssetCreated);
        }

    }
    /// <summary>
    /// When the previous scene left an "AssetData" value in the scene config, adds that asset to
    /// the cell stored in ChosenCell. Backgrounds keep the placement the cell gives them. Other
    /// assets get a random position in the cell and are selected once created, through
    /// HandleOnDuplicateItemCreated.
    /// </summary>
    private void AddNewAsset()
    {
        if(SB_BaseScene.SCENE_CONFIG_OBJECT != null && SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("AssetData") != null)
        {
            StoryPageCell cell = _storyPage.GetCell(GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.ChosenCell);
            
            MelmeVioPackAsset assetData = (MelmeVioPackAsset)SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("AssetData");
            
            CALVOZOCanvasSprite spr = AddAssetToCell(assetData, cell.CellName);
            
            if(assetData.type != MelmeVioAssetType.Background)
            {
                PositionSpriteRandomly(spr, cell);
            
                // Speech bubbles keep the scale they were created with, and every other
                // non-background type is scaled here. The scale is 0.5, or 1 on the cover layout
                // or in a cell taller than 40% of the page; for example, page height 1000 and cell
                // height 500 is over 400, so 1.
                if(assetData.type != MelmeVioAssetType.SpeechBubble || assetData.type == MelmeVioAssetType.SoundEffect)
                {
                    float chosenScale = 0.5f;

                    if(_pageType == "Page0" || cell.Height > _storyPage.Height * 0.4f)
                    {
                        chosenScale = 1;
                    }
                    
                    spr.Scale = new Vector2(chosenScale, chosenScale);
                }
                
                spr.OnCanvasSpriteCreated = HandleOnDuplicateItemCreated;
            }
        }
    }


    /// <summary>
    /// Hides and disables the tick button together, so a hidden tick can also not be pressed.
    /// </summary>
    private void EnableTick(bool val)
    {
        _tickBtn.gameObject.SetActive(val);
        _tickBtn.enabled = val;

    }



    /// <summary>
    /// Jumps the tools animator straight to its "Off" state without the closing animation.
    /// </summary>
    private void ToolsOff()
    {
        Animator animator = _tools.GetComponent<Animator>();
        animator.Play("Off");
    }

    /// <summary>
    /// Moves the editor to a new state and runs that state's entry actions once; asking for the
    /// current state does nothing. The keyboard states and TOOLS_ON only record the state, since
    /// tween callbacks and Update drive them.
    /// </summary>
    private void SetEditorState(int n)
    {
        if(_editorState == n)
            return;

        _editorState = n;

        switch (_editorState)
        {
            // The tick is shown only when at least one cell on the page holds an item, so an empty
            // page has no tick in this view. The PickCell tutorial appears only on layouts other
            // than the cover.
            case EDITOR_STATE_PICK_A_CELL:
            {

                if(TutorialScene.IsCurrentTutorial("PickCell") && GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageLayoutType != "Page0")
                    ShowTutorial();

                Animator animator = _tools.GetComponent<Animator>();
                ToolsOff();

                ShowTitleText(true);
                bool itemsAdded = false;
                if(_storyPage != null)
                {
                    for (int i = 0; i < _storyPage.NumberOfCells; i++) 
                    {
                        if(_storyPage.GetCell(i).Items.Count > 0)
                        {
                            itemsAdded = true;
                        }
                    }
                }
                
                EnableTick(itemsAdded);
                
            }
            break;
            // Zooming into a cell: the tick, the tools and the title are all hidden until
            // OnTweenComplete enters EDIT_CELL.
            case EDITOR_STATE_ZOOMING_IN:

                EnableTick(false);
                ToolsOff();
                
                ShowTitleText(false);
                
            break;
            // The chosen cell is cleared to -1 in the settings and set to null here before the
            // page tweens back, so a later load of this scene opens in the pick view.
            // OnTweenComplete decides where to go after the tween.
            case EDITOR_STATE_ZOOMING_OUT:
                
                ToolsOff();
                EnableTick(false);
                
                GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.ChosenCell = -1;

                
                ShowTitleText(false);
                
                _chosenCell = null;
                ResizePage(_pageZoomedOutScale, _pageZoomedOutVector, true);

            break;
            
            // Enables tutorials so ShowTutorial can display. The AddBackground step is shown only
            // for an existing story, not during new-story setup.
            case EDITOR_STATE_EDIT_CELL:
                _tutorialEnabled = true;
                Debug.LogError("STATE EDIT CELL");
                if(TutorialScene.IsCurrentTutorial("AddBackground") && !_creatingANewStory)
                ShowTutorial();

                if(TutorialScene.IsCurrentTutorial("AddCharacter") || TutorialScene.IsCurrentTutorial("AddCharacter6"))
                ShowTutorial();


                if(TutorialScene.IsCurrentTutorial("Complete"))
                ShowTutorial();



                ShowTitleText(false);
                EnableTick(true);

            break;
            
            case EDITOR_STATE_KEYBOARD_ANIM_IN:
                
            break;
            
            case EDITOR_STATE_KEYBOARD_ANIM_OUT:
                
            break;
            
            case EDITOR_STATE_KEYBOARD_SHOWING:
            break;


            case EDITOR_STATE_TOOLS_ON:
            
            break;
            
            // Starts the opening clip; Update moves to TOOLS_ON once the clip has played through.
            // The closing clip below returns to EDIT_CELL the same way.
            case EDITOR_STATE_TOOLS_ANIM_ON:
            
            Animator animatorOn = _tools.GetComponent<Animator>();
            animatorOn.Play("AnimOn");
            break;

            case EDITOR_STATE_TOOLS_ANIM_OFF:
            
            Animator animatorOff = _tools.GetComponent<Animator>();
            animatorOff.Play("AnimOff");
            
            break;
        }
    }



    /// <summary>
    /// The title and the frame back button show together, and the editor back button and asset menu
    /// show in the opposite case. Each view therefore has exactly one back button.
    /// </summary>
    private void ShowTitleText(bool val)
    {
        _titleHolder.gameObject.SetActive(val);
        _uiFrameBackButton.gameObject.SetActive(val);

        _editorBackButton.gameObject.SetActive(!val);
        _assetMenuButton.gameObject.SetActive(!val);

    }


    /// <summary>
    /// Opens the keyboard for _currentTextField, which callers set first. It enters
    /// KEYBOARD_ANIM_IN, hides the editing UI and tweens the keyboard up over 0.15 s.
    /// OnTweenComplete then moves to KEYBOARD_SHOWING.
    /// </summary>
    private void ShowKeyboard()
    {
        SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndPopup1", 0.5f, -1);

        EnableTick(false);
        
        SetEditorState(EDITOR_STATE_KEYBOARD_ANIM_IN);
        
        ShowUIFrameBackButton(false);


        if(GetAssetId(_currentTextField) == COVER_PAGE_TITLE_TEXT_ID)
            _keyboardInputBox.gameObject.SetActive(true);
        
        _assetMenuButton.gameObject.SetActive(false);
        _storyCreatorEditorButtons.gameObject.SetActive(false);
        _transformTool.gameObject.SetActive(false);
        
        if(_currentTextField != null)
        {
            // Typed text is limited to 120 characters.
            _keyboard.config = new SB_KeyboardStyleConfig(){
                maxLength = 120
            };

            string sanitizedTitlePlaceholder = SB_Utils.SanitizeString(SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/editor/text", "your_comic_title", "id"));
            _keyboardInputTextField.text = _currentTextField.text;

            // If the field still holds the placeholder title, the keyboard starts empty, so typing
            // replaces the placeholder instead of adding to it.
            if(_currentTextField.text == sanitizedTitlePlaceholder)
                _keyboard.SetString(string.Empty);
            else
                _keyboard.SetString(_currentTextField.text);

            
            GameObject inputDisplay = transform.Find("KeyboardContainer/InputDisplay").gameObject;
            inputDisplay.SetActive(true);

            
            // For any text other than the title, the bubble holding the field is cloned under
            // InputDisplay at (0, 90) with no rotation. Its scale is 1 on each axis, but a
            // negative original scale is kept as -1, so a flipped bubble looks the same in the
            // preview. A multiline field gets the page scale.
            if(GetAssetId(_currentTextField) != COVER_PAGE_TITLE_TEXT_ID)
            {
                _textDisplay = (GameObject)Instantiate(_currentTextField.gameObject.transform.parent.gameObject);
                _textDisplay.transform.SetParent(inputDisplay.gameObject.transform);
                _textDisplay.transform.position = new Vector2(0,90);
                _textDisplay.transform.rotation = Quaternion.Euler(new Vector3(0,0,0));
                
                float xScale = 1;
                float yScale = 1;
                
                if(_currentTextField.gameObject.transform.localScale.x < 0)
                {
                    xScale = -1;
                }
                
                if(_currentTextField.gameObject.transform.localScale.y < 0)
                {
                    yScale = -1;
                }
                
                _textDisplay.transform.localScale = new Vector3(xScale, yScale, 1);
                
                SB_TextFieldMultiline multilineTextfield = _textDisplay.GetComponent<SB_TextFieldMultiline>(); 
                
                if(multilineTextfield != null)
                {
                    float storyScale = _storyPage.transform.localScale.x;
                    multilineTextfield.scale = storyScale;
                }
            }
        }


        
        // The keyboard is raised to y 100, or to y 80 on 3:2 and 4:3 screens.
        Vector2 pos = new Vector2(0, 100);

        if(SB_GameCamera.Ratio == SB_GameCamera.RATIO_3x2 || SB_GameCamera.Ratio == SB_GameCamera.RATIO_4x3)
        {
            pos.y = 80;
        }

        SB_Tweener.TweenPosition(_keyboard.gameObject, 0.15f, pos, OnTweenComplete);
    }
    
    /// <summary>
    /// Closes the keyboard and writes the edited text and its colour, as hex, back into the
    /// selected sprite's asset data. This has to happen before _currentTextField is cleared below.
    /// The keyboard tweens down to y -190 and the caller's callback runs when it arrives;
    /// OnTweenComplete turns KEYBOARD_ANIM_OUT back into EDIT_CELL.
    /// </summary>
    private void HideKeyboard(Action<SB_TweenedItem> callback = null)
    {
        ShowUIFrameBackButton(true);
        
        GameObject inputDisplay = transform.Find("KeyboardContainer/InputDisplay").gameObject;
        inputDisplay.SetActive(false);
        
        if(_textDisplay != null)
        {
            Destroy(_textDisplay);
            _textDisplay = null;
        }

        if(_transformTool.CurrentTarget != null)
        {
            CALVOZOCanvasSprite spr = (CALVOZOCanvasSprite)_transformTool.CurrentTarget;
            MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;
            assetData.bodyText = _currentTextField.text;

            assetData.BodyFontColourHex = SB_Utils.ColourToHex(_currentTextField.color);
        }

        _currentTextField = null;
        _keyboardInputBox.gameObject.SetActive(false);
        
        _transformTool.gameObject.SetActive(true);
        SetEditorState(EDITOR_STATE_KEYBOARD_ANIM_OUT);
        _assetMenuButton.gameObject.SetActive(true);
        
        if(_transformTool.CurrentTarget != null)
        {
            _storyCreatorEditorButtons.gameObject.SetActive(true);
        }
        
        Vector2 pos = new Vector2(0, -190);
        SB_Tweener.TweenPosition(_keyboard.gameObject, 0.15f, pos, callback);

        SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndPopup1", 0.5f, -1);
    }
    
    /// <summary>
    /// Takes the screen size, puts the chosen layout in place as the page, sets the page number,
    /// and places the page either zoomed into the stored chosen cell without a tween or zoomed out.
    /// </summary>
    private void SetupStory()
    {
       
        warn("SetupStory() _pageType: " + _pageType);
        _screenWidth = SB_Utils.ZoomPoint(tk2dCamera.Instance.ScreenExtents.size.x);
        _screenHeight = SB_Utils.ZoomPoint(tk2dCamera.Instance.ScreenExtents.size.y);


        Transform story = transform.Find("StoryPage");
        _storyPageLayoutPrefab = transform.Find("PageLayouts/" + _pageType);
        // The layout is moved under StoryPage first, because destroying PageLayouts also destroys
        // every layout still under it.
        _storyPageLayoutPrefab.transform.SetParent(story);


        _storyPage = _storyPageLayoutPrefab.GetComponent<StoryPage>();
        Destroy(transform.Find("PageLayouts").gameObject);
        
        _storyPage.PageNumber = GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageNum;
        error("SetupStory() GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageNum: " + GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageNum);
        error("SetupStory() _storyPage.PageNumber: " + _storyPage.PageNumber);
        // On the cover layout the logo and the first cell's gradient stay only on page 0; other
        // pages destroy them.
        if(_pageType == "Page0")
        {
            Transform logo = _storyPage.transform.Find("DWLogo");
            Transform gradient = _storyPage.GetCell(0).transform.Find("Gradient");

            if(_storyPage.PageNumber == 0)
            {
                logo.gameObject.SetActive(true);
                gradient.gameObject.SetActive(true);
            }
            else
            {
                Destroy(logo.gameObject);
                
                Destroy(gradient.gameObject);

            }
        }

        
        // Fits the page's width and height into 75% of the screen. The page is zoomed out at this
        // scale, 20 units below centre.
        _pageZoomedOutScale = SB_Utils.Resize(new Vector2(_storyPage.Width, _storyPage.Height), new Vector2(_screenWidth * _zoomedOutScale, _screenHeight * _zoomedOutScale));
        _pageZoomedOutVector = new Vector2(0, -20);

        _pageZoomedInVector = new Vector2(_screenWidth * _zoomedInScale, _screenHeight * _zoomedInScale);

        
        
        // A page with one cell has nothing to pick, so cell 0 is always chosen.
        if (_storyPage.NumberOfCells == 1)
        {
            GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.ChosenCell = 0; //Cell0
        }

        // A stored chosen cell reopens that cell at once, for example when returning from the
        // asset list. Otherwise the page starts zoomed out.
        if(GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.ChosenCell > -1)
        {
            ZoomToCell(GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.ChosenCell, false);
        }
        else
        {
            ResizePage(_pageZoomedOutScale, _pageZoomedOutVector, false);
        }
    }


    /// <summary>
    /// Walks the cell elements of the page XML, collects each cell's item nodes and queues them,
    /// with the chosen cell first, then starts LoadCells. A page with no XML finishes loading at
    /// once. When the incoming asset is a background, the first saved background of the chosen cell
    /// is left out, so the new one replaces it instead of stacking.
    /// </summary>
    private void SetupCells(StoryPageData storyPageData)
    {
        bool backgroundTutorial = false;
        bool backgroundLoading = false;

        if(SB_BaseScene.SCENE_CONFIG_OBJECT != null && SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("AssetData") != null)
        {
            MelmeVioPackAsset assetData = (MelmeVioPackAsset)SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("AssetData");
            if(assetData.type == MelmeVioAssetType.Background)
            {
                backgroundTutorial = true;
            }
        }

        if(storyPageData.PageXML == null)
        {
            LoadingComplete();
            return;
        }

        _preloadCellItemXMLNodes = new ArrayList();
        ArrayList backgroundList = new ArrayList();
        ArrayList frontList = new ArrayList();

        // Every cell element must carry a "name" attribute; it is compared with "Cell" plus the
        // chosen index, for example "Cell2".
        foreach (XmlNode cellElement in storyPageData.PageXML) 
        {
            string cellName = cellElement.Attributes.GetNamedItem("name").Value;
            

            String chosenCellName = "Cell" + GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.ChosenCell;

            error("cellName: " + cellName + ", chosenCellName: " + chosenCellName);

            
            XmlNodeList items = cellElement.ChildNodes;
            
            ArrayList cellItems = new ArrayList();
            bool chosenCell = false; 
            foreach (XmlNode item in items) 
            {

                // The flag is reset for each item, so only the one matched background is dropped.
                // Clearing backgroundTutorial afterwards stops any further backgrounds from being
                // dropped.
                backgroundLoading = false;
                if(cellName == chosenCellName)
                {
                    chosenCell = true;
                    if(backgroundTutorial)
                    {
                        
                        string type = item.SelectSingleNode("type").InnerText;
                        MelmeVioAssetType assetType = (MelmeVioAssetType)Enum.Parse(typeof(MelmeVioAssetType), type);
                        
                        if(assetType == MelmeVioAssetType.Background)
                        {
                            backgroundLoading = true;
                            backgroundTutorial = false;
                        }
                    }

                }

                if(backgroundLoading == false)
                    cellItems.Add(item);
                
            }
            
            // A cell with no items left is not queued. The chosen cell is inserted at the front
            // and every other cell is appended.
            if(cellItems.Count > 0)
            {
                if(chosenCell)
                {
                    _loadingList.Insert(0, cellItems);
                }
                else
                {
                    _loadingList.Add(cellItems);
                }
            }
        }
        
        LoadCells();
    }


    /// <summary>
    /// Loads every item of the front cell in one call, removes that cell from the queue, then
    /// schedules the next cell through LoadNextCell. For chosen cell 2 of cells 0, 1 and 2, the
    /// order is 2, 0, 1: cell 2 loads in the call from SetupCells and the others in later frames.
    /// An empty queue ends in LoadingComplete.
    /// </summary>
    private void LoadCells()
    {
        
        if(_loadingList.Count > 0)
        {
            ArrayList itemList = (ArrayList)_loadingList[0];
            
            
            while(itemList.Count > 0)
            {
                XmlNode nextItem = (XmlNode)itemList[0];
                LoadCellContent(nextItem);
                
                itemList.RemoveAt(0);
            }
            
            _loadingList.RemoveAt(0);
        }
        
        if(_loadingList.Count > 0)
        {
            StartCoroutine(LoadNextCell());                        
        }
        else
        {
            LoadingComplete();
        }
        
    }

    /// <summary>
    /// The tiny wait resumes on a later frame, so each remaining cell loads in a separate frame.
    /// </summary>
    public IEnumerator LoadNextCell()
    {
        yield return new WaitForSeconds(0.00001f);
        LoadCells();
    }


    /// <summary>
    /// Set only when the queue is empty or there was no XML. Until then CellsLoaded returns false,
    /// which keeps the Loader up and blocks every button in OnBtnHandler.
    /// </summary>
    bool _spriteLoadingStarted = false;
    private void LoadingComplete()
    {
        _spriteLoadingStarted = true;
    }

    /// <summary>
    /// Reads an item's type, asset file and cell. Enum.Parse throws on a type name the enum does
    /// not define. Monster maker creations are looked up on disk; every other type comes from the
    /// pack manager by type and file.
    /// </summary>
    private void LoadCellContent(XmlNode cellContent)
    {
        string type = cellContent.SelectSingleNode("type").InnerText;
        string file = cellContent.SelectSingleNode("asset").Attributes.GetNamedItem("file").Value;
        string cell = cellContent.SelectSingleNode("cell").InnerText;
        
        
        MelmeVioAssetType assetType = (MelmeVioAssetType)Enum.Parse(typeof(MelmeVioAssetType), type);
        
        if(assetType == MelmeVioAssetType.MonsterMakerCreations)
        {
            LoadMonsterMakerCreationItem(file, cellContent);
        }
        else
        {
            SetupPackAssets(MelmeVioPackManager.instance.GetPackAssetList(assetType, file), cellContent);
        }            
    }


    public IEnumerator WaitThenLoadNextCellContent(float delay)
    {
        yield return new WaitForSeconds(delay);
    }

    void AllCellsContentLoaded()
    {
        
        error("-------------------------------------");
        error("ALL CELL CONTENT LOADED");
        error("-------------------------------------");
    }
    
    /// <summary>
    /// Uses the first asset matching type and file. With no match, the error is logged and the item
    /// is left out.
    /// </summary>
    private void SetupPackAssets(List<MelmeVioPackAsset> contentList, XmlNode content)
    {
        warn("OnGetPackAsset() contentList.Count: " + contentList.Count); 

        if(contentList.Count > 0)
        {
            MelmeVioPackAsset packAsset = contentList[0];
            warn("OnGetPackAsset " + contentList.Count + ", " + contentList[0].ToString());
            
            AddSprite(packAsset, content);
        }
        else
        {
            error("Could not find asset in MelmeVioPackManager!");
        }
    }


    /// <summary>
    /// Looks through every monster content folder, checking only the first PNG of each. A folder
    /// matches when that PNG's full path, with forward slashes, contains the saved file string. The
    /// first match builds an asset with that folder's monster ID and stops the search; with no
    /// match nothing is added.
    /// </summary>
    private void LoadMonsterMakerCreationItem(string file, XmlNode content)
    {
        warn("LoadMonsterMakerCreationItem file: " + file);

        MonsterManager.instance.SanitizeFolders();
        

        foreach (string monsterContentFolder in MonsterManager.instance.MonstersContentFolders)
        {
            
            string monsterID = MonsterManager.instance.GetMonsterID(monsterContentFolder);

            ArrayList pngList = MonsterManager.instance.GetMonsterPNGs(monsterContentFolder);

            if(pngList.Count > 0)
            {
                FileInfo pngFile = (FileInfo)pngList[0];
                
                string pngPath = pngFile.FullName.Replace("\\", "/");
                
                if(pngPath.IndexOf(file) > -1)
                {
                    warn("\t\tFOUND MONSTER CREATION PNG!!! pngFile.FullName: " + pngFile.FullName);
                    
                    
                    
                    MelmeVioPackAsset packAsset = new MelmeVioPackAsset{
                        id = monsterID,
                        type = MelmeVioAssetType.MonsterMakerCreations,
                        assetName = file,
                    };
                    
                    AddSprite(packAsset, content);
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Creates one saved item in its cell and restores its saved width, height, position, rotation
    /// and scale. These are set after AddAsset, so they take the place of whatever the cell gave
    /// the new sprite. A missing node or attribute throws.
    /// </summary>
    private void AddSprite(MelmeVioPackAsset packAsset, XmlNode content)
    {
        string cell = content.SelectSingleNode("cell").InnerText;
        
        // Speech bubbles also restore their text and the font size, minimum size, maximum size and
        // colour stored as attributes of the text node.
        if(packAsset.type == MelmeVioAssetType.SpeechBubble)
        {
            packAsset.bodyText = content.SelectSingleNode("text").InnerText;
            packAsset.BodyFontSize = int.Parse(content.SelectSingleNode("text").Attributes.GetNamedItem("size").Value);
            packAsset.BodyFontMinSize = int.Parse(content.SelectSingleNode("text").Attributes.GetNamedItem("sizeMin").Value);
            packAsset.BodyFontMaxSize = int.Parse(content.SelectSingleNode("text").Attributes.GetNamedItem("sizeMax").Value);
            packAsset.BodyFontColourHex = content.SelectSingleNode("text").Attributes.GetNamedItem("colour").Value;
            error("FOUND TEXT!!! " + packAsset.bodyText);
        }
        
        
        
        CALVOZOCanvasSprite spr = AddAssetToCell(packAsset, cell);
        
        string type = content.SelectSingleNode("type").InnerText;
        string file = content.SelectSingleNode("asset").Attributes.GetNamedItem("file").Value;
        // Parsing uses the invariant culture so a saved "1.5" reads the same whatever the device's
        // locale, where a comma might otherwise be the decimal separator.
        float width = float.Parse(content.SelectSingleNode("size").Attributes.GetNamedItem("width").Value, CultureInfo.InvariantCulture);
        float height = float.Parse(content.SelectSingleNode("size").Attributes.GetNamedItem("height").Value, CultureInfo.InvariantCulture);
        float x = float.Parse(content.SelectSingleNode("position").Attributes.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
        float y = float.Parse(content.SelectSingleNode("position").Attributes.GetNamedItem("y").Value, CultureInfo.InvariantCulture);
        float rotation = float.Parse(content.SelectSingleNode("rotation").Attributes.GetNamedItem("z").Value, CultureInfo.InvariantCulture);
        float scaleX = float.Parse(content.SelectSingleNode("scale").Attributes.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
        float scaleY = float.Parse(content.SelectSingleNode("scale").Attributes.GetNamedItem("y").Value, CultureInfo.InvariantCulture);
        
        
        spr.Width = width;
        spr.Height = height;
        spr.Position = new Vector2(x,y);
        spr.Rotation = rotation;
        spr.Scale = new Vector2(scaleX,scaleY);
    }
    
    /// <summary>
    /// Unity can call OnGUI several times per frame. Each time, the selected sprite is moved to the
    /// last sibling and the cell refreshes its item order, so the item being edited stays drawn on
    /// top.
    /// </summary>
    void OnGUI()
    {
        
        if(_transformTool != null)
        {
            if(_transformTool.CurrentTarget != null)
            {
               
                _transformTool.CurrentTarget.transform.SetAsLastSibling();
                if(_chosenCell != null)
                _chosenCell.UpdateItemOrdering();
            }
        }
       
    }


    /// <summary>
    /// True when the current tutorial step is any of the eight steps named below.
    /// </summary>
    private bool AvailableTutorials()
    {
        if(TutorialScene.IsCurrentTutorial("AddCharacter"))
            return true;

        if(TutorialScene.IsCurrentTutorial("AddCharacter2"))
            return true;


 
        if(TutorialScene.IsCurrentTutorial("AddBackground"))
            return true;

        if(TutorialScene.IsCurrentTutorial("AddBackground2"))
            return true;


        if(TutorialScene.IsCurrentTutorial("AddCharacter5"))
            return true;
  
        if(TutorialScene.IsCurrentTutorial("AddCharacter6"))
            return true;


        if(TutorialScene.IsCurrentTutorial("AddMore"))
            return true;



        if(TutorialScene.IsCurrentTutorial("PressTick"))
            return true;




        return false;
    }
    /// <summary>
    /// Does nothing while paused or while a popup is open, not even base.Update. During loading it
    /// only waits for CellsLoaded and then hides the Loader. After that, it handles input for the
    /// current state.
    /// </summary>
    protected override void Update()
    {
        if(_userPausedGame || _popupManager.CurrentPopupObject != null)
            return;


        if(_loading)
        {
            if(CellsLoaded())
            {
                Transform loader = transform.Find("Loader");
                loader.gameObject.SetActive(false);
                _loading = false;
            }
        }
        else
        {
            if(Input.GetMouseButtonDown(0))
            {

                // Any press while the PickCell tutorial is showing completes that step.
                if(tut != null && tut.IsShowing())
                {
                    if(TutorialScene.IsCurrentTutorial("PickCell"))
                        tut.CompleteTutorialStep();
                   
                }
                    
            }



            if(_editorState == EDITOR_STATE_PICK_A_CELL)
            {
                CheckForCellPressed();
            }
            else if(_editorState == EDITOR_STATE_ZOOMING_IN)
            {
                
            }
            else if(_editorState == EDITOR_STATE_ZOOMING_OUT)
            {
                
            }
            else if(_editorState == EDITOR_STATE_EDIT_CELL)
            {

                // Items are tested only while the transform tool reports no press in progress.
                if(_transformTool != null && _transformTool.IsMouseDown == false)
                {
                    CheckForItemPressed();    
                }


                if(Input.GetMouseButtonDown(0))
                {

                    if(tut != null && tut.IsShowing())
                    {
                        // A press while the AddCharacter5, AddCharacter6 or AddMore step is
                        // showing moves to the next step and shows it. A press during PressTick or
                        // Complete closes the step.
                        if(TutorialScene.IsCurrentTutorial("AddCharacter5") ||
                           TutorialScene.IsCurrentTutorial("AddCharacter6") ||
                           TutorialScene.IsCurrentTutorial("AddMore"))
                            
                        {
                            tut.IncrementTutorial();
                            ShowTutorial();

                        }
                        else if(TutorialScene.IsCurrentTutorial("PressTick") ||
                                TutorialScene.IsCurrentTutorial("Complete"))
                        {
                            tut.CompleteTutorialStep();

                        }

                    }
                }

                // The AddCharacter6 step moves on as soon as the transform tool has no target, or
                // there is no tool, so deselecting the item advances the tutorial.
                if(TutorialScene.IsCurrentTutorial("AddCharacter6"))
                {
                    if(_transformTool != null)
                    {
                        if(_transformTool.HasTarget == false)
                        {
                            tut.IncrementTutorial();
                            ShowTutorial();
                        }

                    }
                    else
                    {
                        tut.IncrementTutorial();
                        ShowTutorial();

                    }
                }





            }
            else if(_editorState == EDITOR_STATE_KEYBOARD_ANIM_IN)
            {
                
            }
            else if(_editorState == EDITOR_STATE_KEYBOARD_ANIM_IN)
            {
                
            }
            else if(_editorState == EDITOR_STATE_KEYBOARD_SHOWING)
            {
                
            }
            else if(_editorState == EDITOR_STATE_KEYBOARD_ANIM_OUT)
            {
                
            }
            else if(_editorState == EDITOR_STATE_TOOLS_ANIM_ON)
            {
                // A normalized time of 1 or more on layer 0 means the clip has played once
                // through.
                Animator animatorOn = _tools.GetComponent<Animator>();
                if(animatorOn.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                {
                    SetEditorState(EDITOR_STATE_TOOLS_ON);
                }
            }
            else if(_editorState == EDITOR_STATE_TOOLS_ANIM_OFF)
            {
                Animator animatorOff = _tools.GetComponent<Animator>();
                if(animatorOff.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                {
                    SetEditorState(EDITOR_STATE_EDIT_CELL);
                }
            }
            else if(_editorState == EDITOR_STATE_TOOLS_ON)
            {
                CheckTools();
            }

            base.Update();
        }
    }


    /// <summary>
    /// On release, tests the pointer in world space against each tool child's PolygonCollider2D. A
    /// hit passes the child's index to SelectTool, so the order of the children under
    /// ToolHolder/Tools has to match SelectTool's branches. While a tutorial is showing, only its
    /// own button works. A release outside every tool with no tutorial showing closes the tools.
    /// </summary>
    private void CheckTools()
    {
        if(Input.GetMouseButtonUp(0))
        {
            bool anItemTapped = false;
            Vector3 mouseWorldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);

            GameObject tools = _tools.transform.Find("ToolHolder/Tools").gameObject;
            for (int i = 0; i < tools.transform.childCount; i++)
            {
                PolygonCollider2D col = tools.transform.GetChild(i).gameObject.GetComponent<PolygonCollider2D>();
                
                if(col.OverlapPoint(new Vector2(mouseWorldPoint.x, mouseWorldPoint.y)) == true)
                {
                    anItemTapped = true;
                    
                    string btnName = tools.transform.GetChild(i).gameObject.name;
                    error("btnName: " + btnName);
                    if(TutorialIsShowing() == false || (TutorialIsShowing() == true && IsTutorialButton(btnName) == true))
                    {
                        SelectTool(i);
                    }
                }
            }


            if(anItemTapped == false && TutorialIsShowing() == false)
            {
                SetEditorState(EDITOR_STATE_TOOLS_ANIM_OFF);
            }

        }
    }
    
    /// <summary>
    /// Saves with a thumbnail once after the zoom-out tween, then clears the flag so the save is
    /// not repeated.
    /// </summary>
    void LateUpdate()
    {
        if(_saveStoryOnLateUpdate)
        {
            SaveStory(true);
            _saveStoryOnLateUpdate = false;
        }
    }

    /// <summary>
    /// On release, checks the pointer against a box around each cell: centred on the cell's world
    /// position and sized by its width and height times the zoomed-out scale. A 400 × 300 cell at
    /// scale 0.5 gives a 200 × 150 box. A hit calls SetChosenCell, and the loop carries on through
    /// the remaining cells.
    /// </summary>
    private void CheckForCellPressed()
    {
        Vector3 mouseWorldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        
        if(Input.GetMouseButtonDown(0))
        {
            _mouseDown = true;
        }
        
        if(Input.GetMouseButtonUp(0))
        {
            _mouseDown = false;
            
            for (int i = 0; i < _storyPage.NumberOfCells; i++)
            {
                StoryPageCell cell = _storyPage.GetCell(i);
                float cScale = _pageZoomedOutScale.x;
                
                
                Vector3 center = cell.transform.position;
                Vector3 size = new Vector3(cell.Width * cScale, cell.Height * cScale, 0);
                
                Bounds b = new Bounds(center, size);
                
                if(mouseWorldPoint.x >= b.min.x)
                {
                    if(mouseWorldPoint.x <= b.max.x)
                    {
                        if(mouseWorldPoint.y >= b.min.y)
                        {
                            if(mouseWorldPoint.y <= b.max.y)
                            {
                                SetChosenCell(i);
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// On a release away from the editor buttons and the asset menu, walks the chosen cell's
    /// children from last to first, so the topmost sprite is tested first. The first non-background
    /// sprite hit is brought to the front and selected. While the transform tool already has a
    /// target, the walk is skipped and this tap selects nothing.
    /// </summary>
    private void CheckForItemPressed()
    {
        Vector3 mouseWorldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        
        if(Input.GetMouseButtonDown(0))
        {
            _mouseDown = true;
        }
        
        
        if(Input.GetMouseButtonUp(0))
        {
            
            if(UserPressingUIItem() == false)
            {
                _mouseDown = false;
                
                float cScale = _pageZoomedOutScale.x;
                
                warn("...CheckForItemPressed() _chosenCell.Items.Count: " + _chosenCell.Items.Count);
                
                float storyScale = _storyPage.transform.localScale.x;

                int childrenCount = _chosenCell.transform.childCount;
                if(_transformTool.HasTarget == true)
                {
                    childrenCount = 0;
                }
                
                for (int i = childrenCount-1; i >= 0; i--)
                {
                    CALVOZOCanvasSprite spr = _chosenCell.transform.GetChild(i).GetComponent<CALVOZOCanvasSprite>();
                    
                    if(spr != null)
                    {
                        MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;
                        
                        bool hit = false;
                        
                        // The title text and sound effects use a rectangle hit test. Every other
                        // sprite uses a per-pixel test, so a tap on a transparent part reaches the
                        // items below it.
                        if(assetData.id == COVER_PAGE_TITLE_TEXT_ID)
                        {
                            hit = spr.HitTestPoint(mouseWorldPoint, storyScale);
                        }
                        else
                        if(assetData.type == MelmeVioAssetType.SoundEffect)
                        {
                            hit = spr.HitTestPoint(mouseWorldPoint, storyScale);
                        }
                        else
                        {
                            hit = spr.PixelHitTestPoint(mouseWorldPoint, storyScale);
                        }
                        
                        warn("Sprite " + spr.name + " hit " + hit);
                        
                        if(hit && assetData.type != MelmeVioAssetType.Background)
                        {
                            warn("--------------------- " + assetData.assetName);
                            warn("spr.RectTransform.position " + spr.RectTransform.position);
                            spr.transform.SetAsLastSibling();
                            
                            SetSelectedItem(spr, storyScale);
                            _chosenCell.UpdateItemOrdering();
                            
                            return;
                        }
                    }
                }
            }
        }
    }



    /// <summary>
    /// True when the pointer is over the editor buttons or within 50 world units of the asset menu
    /// button.
    /// </summary>
    private bool UserPressingUIItem()
    {
        Vector3 mouseWorldPoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        
        if(_storyCreatorEditorButtons.MouseWithinButtons())
        {
            return true;
        }


        if(SB_Utils.GetDistance(_assetMenuButton.transform.position, mouseWorldPoint) < 50)
        {
            return true;
        }


        return false;

    }



    /// <summary>
    /// Does nothing while a tutorial is showing. Otherwise it copies the asset's scale, rotate,
    /// drag and aspect permissions into the transform tool and targets the sprite with its
    /// rectangle at the given scale. Selecting the cover title opens the keyboard straight away.
    /// </summary>
    private void SetSelectedItem(CALVOZOCanvasSprite spr, float scale = 1)
    {
        if(TutorialIsShowing() == true)
            return;


        MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;
        _transformTool.CanScaleX = assetData.scaleX;
        _transformTool.CanScaleY = assetData.scaleY;
        _transformTool.CanRotate = assetData.rotate;
        _transformTool.CanDrag = assetData.draggable;
        _transformTool.MaintainAspectRatio = assetData.maintainAspectRatio;
        
        warn("SetSelectedItem() assetData: " + assetData.ToString());
        
        
        _transformTool.SetTarget(spr, spr.GetRect(scale));
        
        if(assetData.id == COVER_PAGE_TITLE_TEXT_ID)
        {
            _currentTextField = spr.transform.GetChild(0).GetComponent<Text>();
            ShowKeyboard();
        }
    }
    
    /// <summary>
    /// The index is stored in the settings, so it survives the move to the asset list and back, and
    /// the zoom is tweened.
    /// </summary>
    private void SetChosenCell(int n)
    {

        SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndPopup1", 0.5f, -1);
        
        GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.ChosenCell = n;
        ZoomToCell(GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.ChosenCell, true);
    }
    
    /// <summary>
    /// Fits the cell into the screen size minus the borders, using its RectTransform size when it
    /// has one and its Width and Height otherwise. The page is scaled by that fit and moved by the
    /// cell's scaled local position, negated, which centres the cell. A cell at (200, 100) with
    /// scale 2 moves the page to (-400, -200). An index with no cell sets _chosenCell to null and
    /// changes nothing else.
    /// </summary>
    private void ZoomToCell(int n, bool useTween = true)
    {
        warn("ZoomToCell: " + n);
        _chosenCell = _storyPage.GetCell(n);
        
        if(_chosenCell != null)
        {
            Vector2 scale = SB_Utils.Resize(new Vector2(_chosenCell.Width, _chosenCell.Height), new Vector2(_pageZoomedInVector.x - _borderX, _pageZoomedInVector.y - _borderY));
            
            
            RectTransform rt = _chosenCell.GetComponent<RectTransform>();

            if(rt != null)
            {
                scale = SB_Utils.Resize(new Vector2(rt.rect.width, rt.rect.height), new Vector2(_pageZoomedInVector.x - _borderX, _pageZoomedInVector.y - _borderY));
            }
            
            
            Vector2 cellPos = new Vector2(_chosenCell.transform.localPosition.x * scale.x, _chosenCell.transform.localPosition.y * scale.y);
            
            ResizePage(scale, -cellPos, useTween);
            
            
            // A tweened zoom waits in ZOOMING_IN until OnTweenComplete; an instant zoom goes
            // straight to EDIT_CELL.
            if(useTween)
            {
                SetEditorState(EDITOR_STATE_ZOOMING_IN);
            }
            else
            {
                SetEditorState(EDITOR_STATE_EDIT_CELL);
            }
        }
    }
    
    
    
    /// <summary>
    /// True only after the load queue is empty and every cell reports its sprites loaded.
    /// </summary>
    private bool CellsLoaded()
    {
        if(_spriteLoadingStarted == false)
            return false;

        for (int i = 0; i < _storyPage.NumberOfCells; i++)
        {
            StoryPageCell cell = _storyPage.GetCell(i);

            if(cell.SpritesLoaded() == false)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds an asset to a cell chosen by name; the overload below chooses the cell by index. Both
    /// return the new canvas sprite.
    /// </summary>
    private CALVOZOCanvasSprite AddAssetToCell(MelmeVioPackAsset assetData, string cellId)
    {
        StoryPageCell cell = _storyPage.GetCell(cellId);
        return cell.AddAsset(assetData, true);
    }

    private CALVOZOCanvasSprite AddAssetToCell(MelmeVioPackAsset assetData, int n)
    {
        StoryPageCell cell = _storyPage.GetCell(n);
        return cell.AddAsset(assetData, true);
    }
    
    /// <summary>
    /// Places the sprite at random within the middle 40% of the cell. A 500-wide cell gives x from
    /// -100 to 100, and the height is handled the same way.
    /// </summary>
    private Vector2 PositionSpriteRandomly(CALVOZOCanvasSprite spr, StoryPageCell cell)
    {
        float wid = cell.Width * 0.4f;
        float hei = cell.Height * 0.4f;
        
        float x = UnityEngine.Random.Range(-(wid * 0.5f), wid * 0.5f);
        float y = UnityEngine.Random.Range(-(hei * 0.5f), hei * 0.5f);
        
        spr.Position = new Vector2(x,y);
        
        return spr.Position;
    }
    
    /// <summary>
    /// Either tweens the page's scale and position over PAGE_TWEEN_DURATION or sets them at once.
    /// </summary>
    private void ResizePage(Vector2 scale, Vector2 position, bool useTween)
    {
        if(useTween)
        {
            SB_Tweener.TweenScale(_storyPage.gameObject, PAGE_TWEEN_DURATION, scale, OnTweenComplete);
            SB_Tweener.TweenPosition(_storyPage.gameObject, PAGE_TWEEN_DURATION, position, null);
            
        }
        else
        {
            _storyPage.transform.localScale = scale;
            _storyPage.transform.position = position;
        }
    }
    
    /// <summary>
    /// Shared completion callback for the page scale tween and the keyboard tweens. What it does
    /// depends on the state at completion; in any other state it only logs the settings.
    /// </summary>
    void OnTweenComplete(SB_TweenedItem obj)
    {
        warn("OnTweenComplete() _editorState: " + _editorState);
        switch(_editorState)
        {
            case EDITOR_STATE_ZOOMING_IN:
                
                SetEditorState(EDITOR_STATE_EDIT_CELL);
                break;
                
            // Finishing a zoom out requests the thumbnail save for LateUpdate. A page with one
            // cell has no pick view, so it saves and returns to the page menu; otherwise the pick
            // view returns.
            case EDITOR_STATE_ZOOMING_OUT:
                
                _saveStoryOnLateUpdate = true;

                if(_storyPage.NumberOfCells <= 1)
                {
                    SaveStory(true);
                    LoadScene("StoryCreator_PickPageMenu", null, true);
                }
                else
                {
                    SetEditorState(EDITOR_STATE_PICK_A_CELL);
                }

                break;
                
            case EDITOR_STATE_KEYBOARD_ANIM_IN:
                SetEditorState(EDITOR_STATE_KEYBOARD_SHOWING);
                break;
                
            case EDITOR_STATE_KEYBOARD_ANIM_OUT:
                
                SetEditorState(EDITOR_STATE_EDIT_CELL);

                // After the keyboard closes, the AddBackground tutorial step is shown again if it
                // is current.
                if(TutorialScene.IsCurrentTutorial("AddBackground"))
                    ShowTutorial();
                break;
        }


        OutputEditorSettings();
    }
    
    /// <summary>
    /// Ignores every button until all cells have loaded. While a tutorial is showing, only that
    /// tutorial's buttons and UI buttons get through, because of how the condition groups; with no
    /// tutorial every button passes. The base handler runs before the checks below.
    /// </summary>
    protected override void OnBtnHandler(SB_Button btn, string eventType)
    {

        if(CellsLoaded() == false)
        {
            return;
        }



        if(TutorialIsShowing() == false || (TutorialIsShowing() == true && IsTutorialButton(btn.name) == true || IsUIButton(btn.name)))
        {


            base.OnBtnHandler(btn, eventType);
            
            if(eventType == "MouseUp") 
            {
                warn("btn: " + btn.name);
                // The frame back button saves with a thumbnail; pause saves without one.
                if(btn.name == "ui_back_btn")
                {
                    warn("<-- UI BACK BUTTON");
                    SaveStory(true);
                }
                else
                if(btn.name == "ui_pause_btn")
                {
                    SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndButton1", 0.7f, -1);
                    SaveStory(false);
                }
                
                if(btn == _editorBackButton)
                {
                    warn("<-- BACK BUTTON");
                    // While the keyboard is showing, the editor back button only closes it.
                    // Otherwise it leaves the cell through GoBack.
                    if(_editorState == EDITOR_STATE_KEYBOARD_SHOWING)
                    {
                        HideKeyboard(OnTweenComplete);
                    }
                    else
                    {
                        GoBack();
                    }
                }
                else
                    if(btn == _assetMenuButton)
                {
                    LogButtonEvent("AssetMenu", null, false);
                    // The tool menu opens only in EDIT_CELL and while the cell is under its item
                    // limit. An AddCharacter or AddBackground step then moves to its next step; a
                    // missing overlay is created first through ShowTutorial.
                    if(CellItemsLimitReached() == false)
                    {
                        if(_editorState == EDITOR_STATE_EDIT_CELL)
                        {
                            SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndButton1", 0.7f, -1);
                            SetEditorState(EDITOR_STATE_TOOLS_ANIM_ON);


                            if(TutorialScene.IsCurrentTutorial("AddCharacter") || TutorialScene.IsCurrentTutorial("AddBackground"))
                            {
                                if(tut == null)
                                {
                                    ShowTutorial();
                                }
                                tut.IncrementTutorial();
                                ShowTutorial();
                            }



                            
                        }
                    }
                }
                else
                    if(btn == _tickBtn)
                {
                    LogButtonEvent("Tick", null, false);
                    // In the pick view the tick saves and loads the previous scene in history. In
                    // a cell it works like back.
                    if(_editorState == EDITOR_STATE_PICK_A_CELL)
                    {
                        SaveStory(true);
                        LoadScene(SB_SceneHistory.instance.GetPreviousItem(true), null, true);
                    }
                    else
                    {
                        GoBack();
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Leaves the cell: removes the tutorial overlay after moving PressTick on, fixes up tutorial
    /// progress, disables tutorials, closes an open keyboard, saves without a thumbnail and zooms
    /// out. The thumbnail is saved later, in LateUpdate, after the zoom-out tween.
    /// </summary>
    private void GoBack()
    {
        if(tut != null)
        {

            if(TutorialScene.IsCurrentTutorial("PressTick"))
            {
                tut.IncrementTutorial();
            }



            Destroy(tut.gameObject);
        }
        


        ResetTutorials();
        _tutorialEnabled = false; 
        if(_editorState == EDITOR_STATE_KEYBOARD_SHOWING)
        {
            HideKeyboard();
        }
        
        
        SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndPopup1", 0.5f, -1);
        
        
        SaveStory(false);
        
        SetEditorState(EDITOR_STATE_ZOOMING_OUT);
    }

    /// <summary>
    /// Sets tutorial progress in the user profile for leaving the editor. A half-done second step
    /// (AddCharacter2 or AddBackground2) goes back to its first step, so it restarts next time. Any
    /// step from AddCharacter5 to PressTick moves past PressTick. If those were 10 and 13, profile
    /// values 10 to 13 would become 14, and 9 or 15 would stay.
    /// </summary>
    private void ResetTutorials()
    {

        if(TutorialScene.IsCurrentTutorial("AddCharacter2"))
        {
            SB_UserProfileManager.instance.CurrentProfile.tutorialNum = TutorialScene.GetTutorialNum("AddCharacter");
            SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);
        }

        if(TutorialScene.IsCurrentTutorial("AddBackground2"))
        {
            SB_UserProfileManager.instance.CurrentProfile.tutorialNum = TutorialScene.GetTutorialNum("AddBackground");
            SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);
        }



        int tutNum = TutorialScene.GetTutorialNum("PressTick");
        if(SB_UserProfileManager.instance.CurrentProfile.tutorialNum <= tutNum)
        {
            if(SB_UserProfileManager.instance.CurrentProfile.tutorialNum >= TutorialScene.GetTutorialNum("AddCharacter5"))
            {
                SB_UserProfileManager.instance.CurrentProfile.tutorialNum = tutNum + 1;
                SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);
            }
        }

    }
    
    /// <summary>
    /// Saves without a thumbnail and opens the asset list scene with the chosen "AssetType" in the
    /// scene config. Indexes 0 to 5 are backgrounds, characters, monster creations, props, speech
    /// bubbles and sounds, and sounds use their own scene. Any other index opens the asset list
    /// with no type set.
    /// </summary>
    private void SelectTool(int toolIndex)
    {
        
        SaveStory(false);
        KeyValueObject kvo = new KeyValueObject();
        string sceneName = "StoryCreator_AssetList";
        
        SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndButton2", 0.5f, -1);
        if(toolIndex == 0)
        {
            LogButtonEvent("AssetBtn_Backgrounds", null, false);
            kvo.SetKeyValue("AssetType", MelmeVioAssetType.Background);

            if(TutorialScene.IsCurrentTutorial("AddBackground2"))
                if(tut != null) tut.CompleteTutorialStep();

        }
        else
            if(toolIndex == 1)
        {
            LogButtonEvent("AssetBtn_Characters", null, false);
            kvo.SetKeyValue("AssetType", MelmeVioAssetType.AllCharacters);
            if(TutorialScene.IsCurrentTutorial("AddCharacter2"))
                if(tut != null) tut.CompleteTutorialStep();

        }
        else
            if(toolIndex == 2)
        {
            LogButtonEvent("AssetBtn_MonsterCreations", null, false);
            kvo.SetKeyValue("AssetType", MelmeVioAssetType.MonsterMakerCreations);
        }
        else
            if(toolIndex == 3)
        {
            LogButtonEvent("AssetBtn_Props", null, false);
            kvo.SetKeyValue("AssetType", MelmeVioAssetType.Prop);
        }
        else
            if(toolIndex == 4)
        {
            LogButtonEvent("AssetBtn_Speech", null, false);
            kvo.SetKeyValue("AssetType", MelmeVioAssetType.SpeechBubble);
        }
        else
            if(toolIndex == 5)
        {
            LogButtonEvent("AssetBtn_Sounds", null, false);
            sceneName = "StoryCreator_SoundAssetList";
            kvo.SetKeyValue("AssetType", MelmeVioAssetType.SoundEffect);
        }
        
        LoadScene(sceneName, kvo, true);
    }
    
    /// <summary>
    /// Saves without a thumbnail and opens the asset menu scene.
    /// </summary>
    private void AssetBtnPress()
    {
        SaveStory(false);
        LoadScene("StoryCreator_AssetMenu", null, true);
    }

    /// <summary>
    /// Needs a chosen cell. At the limit it logs a warning, shows an alert popup with id 8 using
    /// the config copy, and returns true.
    /// </summary>
    private bool CellItemsLimitReached()
    {
        if(_chosenCell.Items.Count >= MAX_ITEMS_PER_CELL)
        {
            warn("*********************************");
            warn("Max items per cell reached! " + MAX_ITEMS_PER_CELL);
            warn("Remove some items from the cell, before continuing");
            warn("*********************************");

            string copy = SB_Utils.SanitizeString(SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/editor/text", "error_max_items", "id"));
            SB_AlertPopupVO apvo = new SB_AlertPopupVO(8,
                                                            "Prefabs/SB_AlertPopup_Prefab",
                                                            copy, 
                                                            string.Empty,
                                                            false);
            
            ShowPopup(8, apvo);

            return true;
        }

        return false;
    }

    
    /// <summary>
    /// Key 1 closes the keyboard, and the tween then returns the editor to EDIT_CELL. Every other
    /// key copies the keyboard's string into the input box, the text field being edited and the
    /// preview copy.
    /// </summary>
    private void HandleOnKeyboardPressed(int key)
    {


        switch(key)
        {
            
            case 1:
                HideKeyboard(OnTweenComplete);
                break;
                
            default:
                
                warn("keyboard: " + _keyboard.GetString());
                _keyboardInputTextField.text = _keyboard.GetString();
                
                if(_currentTextField != null)
                {
                    _currentTextField.text = _keyboard.GetString();

                    // A title emptied by typing goes back to the placeholder, so the cover is
                    // never left without a title. ShowKeyboard clears the placeholder again the
                    // next time it opens.
                    if(_currentTextField.text.Length == 0 && GetAssetId(_currentTextField) == COVER_PAGE_TITLE_TEXT_ID)
                    {
                        string sanitizedPlaceholderTitle = SB_Utils.SanitizeString(SB_Utils.GetNodeValueFromConfigXML("config/copy/story_creator/editor/text", "your_comic_title", "id"));
                        _currentTextField.text = sanitizedPlaceholderTitle;
                    }
                }
                
                if(_textDisplay != null)
                {
                    _textDisplay.transform.GetChild(0).gameObject.GetComponent<Text>().text = _keyboardInputTextField.text;
                }
                
                break;
        }
    }

    /// <summary>
    /// Tutorial progress is fixed up before leaving for the parents area.
    /// </summary>
    protected override void LoadParentsArea()
    {
        ResetTutorials();
        base.LoadParentsArea();
    }   
    
    
    /// <summary>
    /// Looks on the text field and its parents for the canvas sprite and returns its asset id, or
    /// an empty string when there is none.
    /// </summary>
    private string GetAssetId(Text textField)
    {
        CALVOZOCanvasSprite spr = textField.transform.GetComponentInParent<CALVOZOCanvasSprite>();
        
        if(spr != null)
        {
            MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;
            return assetData.id;
        }
        
        return string.Empty;
        
    }
    
    /// <summary>
    /// Acts on the transform tool's current target for the editor button pressed. KeepItemSelected
    /// is set first and cleared only on delete. Sound effects show only the delete button, so they
    /// reach only that branch.
    /// </summary>
    private void HandleEditorButtonPressed(string evt)
    {       
        
        _transformTool.KeepItemSelected = true;
        
        CALVOZOCanvasSprite spr = (CALVOZOCanvasSprite)_transformTool.CurrentTarget;
        MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;
        Vector2 scale = _transformTool.CurrentTarget.transform.localScale;
        
        SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndButton1", 0.5f, -1);
        
        
        
        warn("HandleEditorButtonPressed() evt: " + evt);
        
        switch(evt)
        {
            case "StoryCreatorEditorButtons_ItemDelete":
                
                LogButtonEvent("ItemDelete", null, false);
                _chosenCell.RemoveAsset(spr);
                _transformTool.KeepItemSelected = false;
                _transformTool.DeselectTarget();
                
                break;
                
            // Negates the sprite's x scale. For a speech bubble, the text child's x scale and x
            // position are negated too: the doubled flip keeps the text readable, and the flipped
            // offset stays at the same place on screen. The y flip below works the same way.
            case "StoryCreatorEditorButtons_ItemFlipX":

                LogButtonEvent("ItemFlipX", null, false);
                scale.x = scale.x * -1;
                _transformTool.CurrentTarget.transform.localScale = scale;
                
                
                if(assetData.type == MelmeVioAssetType.SpeechBubble)
                {
                    RectTransform rt = spr.transform.GetChild(0).GetComponent<RectTransform>();
                
                Vector2 textScale = rt.localScale;
                textScale.x = textScale.x * -1;
                rt.localScale = textScale;
                
                Vector3 pos = rt.localPosition;
                pos.x = pos.x * -1;
                rt.localPosition = pos;
                }
                break;
            
            case "StoryCreatorEditorButtons_ItemFlipY":

                LogButtonEvent("ItemFlipY", null, false);
                scale.y = scale.y * -1;
                _transformTool.CurrentTarget.transform.localScale = scale;
                
                if(assetData.type == MelmeVioAssetType.SpeechBubble)
                {
                    RectTransform rt = spr.transform.GetChild(0).GetComponent<RectTransform>();
                
                Vector2 textScale = rt.localScale;
                textScale.y = textScale.y * -1;
                rt.localScale = textScale;
                
                Vector3 pos = rt.localPosition;
                pos.y = pos.y * -1;
                rt.localPosition = pos;
                }
                break;
            
            // Opens the keyboard on the bubble's first child, which must hold the Text.
            case "StoryCreatorEditorButtons_ItemText":


                LogButtonEvent("ItemText", null, false);
                
                _currentTextField = spr.transform.GetChild(0).GetComponent<Text>();
                ShowKeyboard();
                break;
            
            // The duplicate is made from a copy of the asset data, then given the original's size,
            // scale and rotation at a new random position. The cell item limit applies to it.
            case "StoryCreatorEditorButtons_ItemDuplicate":

                LogButtonEvent("ItemDuplicate", null, false);
                if(CellItemsLimitReached() == false)
                {
                
                    CALVOZOCanvasSprite clone = AddAssetToCell((MelmeVioPackAsset)Instantiate(assetData), _chosenCell.CellName);
                    // Once the cell has created the copy, it becomes the selected item.
                    clone.OnCanvasSpriteCreated = HandleOnDuplicateItemCreated;
                    
                    PositionSpriteRandomly(clone, _chosenCell);
                    
                    clone.Width = spr.Width;
                    clone.Height = spr.Height;
                    clone.Scale = spr.Scale;
                    clone.Rotation = spr.Rotation;
                }
                
                
                break;
        }
    }

    /// <summary>
    /// Removes its own hook first so it runs once, then selects the sprite at the page's scale. New
    /// assets and duplicates both use it.
    /// </summary>
    private void HandleOnDuplicateItemCreated(CALVOZOCanvasSprite spr)
    {
        spr.OnCanvasSpriteCreated = null;
        float storyScale = _storyPage.transform.localScale.x;
        SetSelectedItem(spr, storyScale);
    }
    
    /// <summary>
    /// A single tap on the tool's target opens the keyboard when that target is a speech bubble.
    /// </summary>
    private void HandleTransformToolTargetTapped(bool targetSelected)
    {
        if(targetSelected)
        {
            CALVOZOCanvasSprite spr = (CALVOZOCanvasSprite)_transformTool.CurrentTarget;
            MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;
            
            if(assetData.type == MelmeVioAssetType.SpeechBubble)
            {
                _currentTextField = spr.transform.GetChild(0).GetComponent<Text>();
                ShowKeyboard();
            }
        }
    }
    
    /// <summary>
    /// Any change of selection stops the cell's sound effect. On select, the button list is built
    /// from the asset's flags: delete always, flips when allowed, text for bubbles and duplicate
    /// when cloneable. A sound effect shows only delete and plays its sound. On deselect, the
    /// buttons are hidden after 0.1 s.
    /// </summary>
    private void HandleTransformToolTargetSelected(bool targetSelected)
    {

        if(TutorialScene.IsCurrentTutorial("AddCharacter5"))
        {
           ShowTutorial();
        }


        if(_chosenCell != null)
        {
            _chosenCell.StopSoundEffect();
        }

        if(targetSelected)
        {
            CALVOZOCanvasSprite spr = (CALVOZOCanvasSprite)_transformTool.CurrentTarget;
            MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;
            
            ArrayList buttonList = new ArrayList();
            
            buttonList.Add("StoryCreatorEditorButtons_ItemDelete");
            
            if(assetData.flipX)
            {
                buttonList.Add("StoryCreatorEditorButtons_ItemFlipX");
            }
            if(assetData.flipY)
            {
                buttonList.Add("StoryCreatorEditorButtons_ItemFlipY");
            }
            
            if(assetData.type == MelmeVioAssetType.SpeechBubble)
            {
                buttonList.Add("StoryCreatorEditorButtons_ItemText");
            }
            
            if(assetData.cloneable)
            {
                buttonList.Add("StoryCreatorEditorButtons_ItemDuplicate");
            }

            if(assetData.type == MelmeVioAssetType.SoundEffect)
            {
                buttonList.Clear();
                buttonList.Add("StoryCreatorEditorButtons_ItemDelete");
                _chosenCell.PlaySoundEffect();
            }
            
            _storyCreatorEditorButtons.gameObject.SetActive(true);
            _storyCreatorEditorButtons.ShowButtons(buttonList);
        }
        else
        {
            StartCoroutine(WaitThenHideEditorButtons(0.1f));
        }
    }
    
    /// <summary>
    /// Uses real time, so the delay runs even when Time.timeScale is 0.
    /// </summary>
    public IEnumerator WaitThenHideEditorButtons(float delay)
    {
        float pauseTarget = Time.realtimeSinceStartup + delay;
        
        while(Time.realtimeSinceStartup < pauseTarget)
        {
            yield return null;
        }
        
        _storyCreatorEditorButtons.HideButtons();
    } 
    
    /// <summary>
    /// Deselects and hides the editor buttons, then rebuilds the story XML. Saved pages are copied
    /// in order, and the current page's saved entry is replaced in place by _storyPage.ToXML(). A
    /// current page with no saved entry is added at the end. The document is stored in the
    /// settings, and the current page's PageXML is refreshed, so reloading this scene rebuilds from
    /// the latest save.
    /// </summary>
    private void SaveStory(bool updateThumbnailPic = true)
    {
        if(_transformTool != null)
        {
            _transformTool.DeselectTarget();
        }
        
        if(_storyCreatorEditorButtons != null)
        {
            _storyCreatorEditorButtons.HideButtons();
        }

        string storyXML = "<story>\n";


        if(GameConfig.STORY_EDITOR_SETTINGS.StoryXML != null)
        {
            bool found = false;
            XmlNodeList storyPages = GameConfig.STORY_EDITOR_SETTINGS.StoryXML.SelectNodes("story/page");
            foreach(XmlElement page in storyPages)
            {
                // Every saved page needs a numeric "number" attribute; int.Parse throws otherwise.
                int pageNumber = int.Parse(page.GetAttribute("number"));
                if(pageNumber != GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageNum)
                {
                    storyXML += page.OuterXml;
                }
                else
                {
                    storyXML += _storyPage.ToXML();
                    found = true;
                }
            }
            
            
            if(found == false)
            {
                storyXML += _storyPage.ToXML();
                found = true;
            }
        }
        else
        {
            
            // With no saved story XML, this is the first save, so a new story ID is generated and
            // the story holds only this page.
            GameConfig.STORY_EDITOR_SETTINGS.StoryID = StoryManager.instance.GenerateUniqueName();
            storyXML += _storyPage.ToXML();
            
        }
        
        storyXML += "\n</story>";
        
        
        XmlDocument storyDocument = new XmlDocument();
        storyDocument.LoadXml(storyXML);
        
        string beautifiedXML = SB_Utils.BeautifyXML(storyDocument);
        

        string filename = StoryManager.instance.SaveStory(beautifiedXML, GameConfig.STORY_EDITOR_SETTINGS.StoryID);


        GameConfig.STORY_EDITOR_SETTINGS.StoryFile = filename;
        GameConfig.STORY_EDITOR_SETTINGS.StoryXML = storyDocument;
        
        
        XmlDocument singlePageXML = new XmlDocument();
        singlePageXML.LoadXml(_storyPage.ToXML());
        
        GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageXML = (XmlElement)singlePageXML.SelectNodes("page")[0];
        
        
        if(updateThumbnailPic)
        {
            // Thumbnail path is the stories root, the story ID, then "c_page" plus the page number
            // with a .jpg extension.
            string thumbnailPath = StoryManager.instance.StoriesRootFolder + "/" + GameConfig.STORY_EDITOR_SETTINGS.StoryID + "/c_page" + GameConfig.STORY_EDITOR_SETTINGS.CurrentPageData.PageNum + ".jpg";
            warn("---_storyPage.Rect: " + _storyPage.Rect);
            
            warn("filename: " + thumbnailPath);

            float thumbnailScale = 1f;


            // The thumbnail is 206 × 292 times a platform factor: 1 for "2x", 2 for "4x" and 0.5
            // otherwise. On "4x" that gives 412 × 584.
            switch(tk2dSystem.CurrentPlatform)
            {
                case "2x":
                    thumbnailScale = 1f;
                    break;
                case "4x":
                    thumbnailScale = 2f;
                    break;
                default:
                    thumbnailScale = 0.5f;
                    break;
            }


            // Sound effect icons are hidden during the capture and shown again at the end of the
            // frame.
            _storyPage.SoundFXIconsVisible(false);
            SaveScreenArea(_storyPage.Rect, thumbnailPath, new Vector2(206 * thumbnailScale, 292 * thumbnailScale));
            StartCoroutine(WaitThenShowSoundFXIcons());
        }
    }

    public IEnumerator WaitThenShowSoundFXIcons()
    {
        yield return new WaitForEndOfFrame();

        _storyPage.SoundFXIconsVisible(true);
    }





    /// <summary>
    /// Does nothing unless tutorials are enabled. The overlay is created on first use. The tap
    /// point and the text position depend on the current step and are placed relative to the asset
    /// menu button, the editor buttons or the tick. Steps not listed use (0, 0) for both.
    /// </summary>
    private void ShowTutorial()
    {
        if(_tutorialEnabled)
        {
        if(tut == null)
        {
            tut = TutorialScene.CreateTutorial();
        }   

        Vector2 tutPos = new Vector2(0,0);
        Vector2 tapPos = new Vector2(0,0);


        if(TutorialScene.IsCurrentTutorial("AddBackground"))
        {
            tapPos = new Vector2(_assetMenuButton.transform.position.x + 25, _assetMenuButton.transform.position.y + 25);
            tutPos = new Vector2(tapPos.x + 95, tapPos.y + 75);
        }
        else

        if(TutorialScene.IsCurrentTutorial("AddBackground2"))
        {
            tapPos = new Vector2(_assetMenuButton.transform.position.x + 70, _assetMenuButton.transform.position.y + 30);
            tutPos = new Vector2(tapPos.x, tapPos.y + 75);

        }
        else

        if(TutorialScene.IsCurrentTutorial("AddCharacter"))
        {
            tapPos = new Vector2(_assetMenuButton.transform.position.x + 25, _assetMenuButton.transform.position.y + 25);
            tutPos = new Vector2(tapPos.x + 95, tapPos.y + 75);
        }
        else

        if(TutorialScene.IsCurrentTutorial("AddCharacter2"))
        {
            tapPos = new Vector2(_assetMenuButton.transform.position.x + 125, _assetMenuButton.transform.position.y + 30);
            tutPos = new Vector2(tapPos.x, tapPos.y + 75);

        }
        else

        if(TutorialScene.IsCurrentTutorial("AddCharacter6"))
        {
            tapPos = new Vector2(_storyCreatorEditorButtons.transform.position.x - 40, _storyCreatorEditorButtons.transform.position.y + 60);
            tutPos = new Vector2(tapPos.x - 95, tapPos.y + 75);

        }
        else

        if(TutorialScene.IsCurrentTutorial("AddMore"))
        {
            tapPos = new Vector2(_assetMenuButton.transform.position.x + 25, _assetMenuButton.transform.position.y + 25);
            tutPos = new Vector2(tapPos.x + 95, tapPos.y + 75);
        }
        else

        if(TutorialScene.IsCurrentTutorial("PressTick"))
        {
            tapPos = new Vector2(_tickBtn.transform.position.x - 25, _tickBtn.transform.position.y + 25);
            tutPos = new Vector2(tapPos.x - 95, tapPos.y + 75);

        }


        Debug.LogError("SHOWING TUTORIAL");
        tut.ShowTutorial(tutPos, tapPos);
        }
    }

    /// <summary>
    /// Drops references and removes the callbacks given to the keyboard, the editor buttons and the
    /// transform tool. The queued item lists are cleared before base.OnDestroy runs.
    /// </summary>
    protected override void OnDestroy()
    {
        if(_tools != null)
        {
            _tools = null;
        }

        if(_storyPage != null)
        {
            _storyPage = null;
        }

        if(_uiFrameBackButton != null)
        {
            _uiFrameBackButton = null;
        }

        if(_editorBackButton != null)
        {
            _editorBackButton = null;
        }

        if(_assetMenuButton != null)
        {
            _assetMenuButton = null;
        }

        if(_titleHolder != null)
        {
            _titleHolder = null;
        }

        if(_storyPageLayoutPrefab != null)
        {
            _storyPageLayoutPrefab = null;
        }
        
        if(_keyboard != null)
        {
            _keyboard.OnKeyPressed = null;
            _keyboard = null;
        }
        
        if(_currentTextField != null)
        {
            _currentTextField = null;
        }
        
        if(_keyboardInputBox != null)
        {
            _keyboardInputBox = null;
        }
        
        if(_keyboardInputTextField != null)
        {
            _keyboardInputTextField = null;
        }
        
        if(_chosenCell != null)
        {
            _chosenCell = null;
        }
        
        if(_storyCreatorEditorButtons != null)
        {
            _storyCreatorEditorButtons.OnEditorButton = null;
            _storyCreatorEditorButtons = null;
        }
        
        if(_transformTool != null)
        {
            _transformTool.OnTargetSelected = null;
            _transformTool.OnTargetSingleTap = null;
            _transformTool = null;
        }
        
        if(_preloadCellItemXMLNodes != null)
        {
            _preloadCellItemXMLNodes.Clear();
            _preloadCellItemXMLNodes = null;
        }
        if(_currentCellItemXML != null)
        {
            _currentCellItemXML = null;
        }



        if(_tickBtn != null)
        {
            _tickBtn = null;
        }

        if(_textDisplay != null)
        {
            _textDisplay = null;
        }


        if(_loadingList != null)
        {
            _loadingList.Clear();
            _loadingList = null;
        }

        base.OnDestroy();
    }
}
