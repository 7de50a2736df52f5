/*
 * Runs the title menu as a state machine that Update steps once per frame. It waits for the
 * default pack install, pauses, then plays the Tardis animation, a stream of spinning page
 * sprites, the title animation and a button-by-button reveal before reaching the ready state. In
 * the ready state, a mouse release is hit-tested against each button's collider. A pick plays the
 * exit animations and, once every button animator has finished, loads the matching scene; the shop
 * and parents area go through a gating popup first. The skip button and a non-first load jump
 * straight to MenuReady. A version check may store update info that MenuReady turns into a popup,
 * and a PlayerPrefs number drives the shop's new-items indicator.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using ValnoNor.Base;
using ValnoNor.Popups;
using ValnoNor.Controls;
using ValnoNor.User;
using ValnoNor.Utils;
using ValnoNor.Data;
using ValnoNor.Sound;
using ValnoNor.InAppPurchasing.Shop;

namespace ValnoNor.Scenes
{
    public class TitleMenuScene : SB_BaseScene
    {
        /// <summary>
        /// PlayerPrefs key holding the shop NewItemsVersion the user last saw;
        /// CheckIfNewShopItemsSeen compares against it and MarkNewShopItemsAsSeen writes it.
        /// </summary>
        private const string SHOP_LAST_SEEN_NEW_ITEMS_VERSION_KEY = "LastSeenNewItemsVersion";
        
        /// <summary>
        /// States in the order Update normally walks them: INSTALLING_DEFAULT_PACK, PAUSE, TARDIS,
        /// PAGES, TITLE, BUTTONS, READY, SELECTED, COMPLETE. COMPLETE has no branch in Update, so
        /// nothing further is handled once the scene load starts.
        /// </summary>
        private const int MENU_STATE_INSTALLING_DEFAULT_PACK = 0;
        private const int MENU_STATE_PAUSE = 1;
        private const int MENU_STATE_TARDIS = 2;
        private const int MENU_STATE_PAGES = 3;
        private const int MENU_STATE_TITLE = 4;
        private const int MENU_STATE_BUTTONS = 5;
        private const int MENU_STATE_READY = 6;
        private const int MENU_STATE_SELECTED = 7;
        private const int MENU_STATE_COMPLETE = 8;

        private int _menuState = MENU_STATE_INSTALLING_DEFAULT_PACK;

        /// <summary>
        /// _currentPage counts spinners created so far, up to _maxPages; _currentButton is the
        /// index of the next button ShowButton will reveal.
        /// </summary>
        private int _currentPage = 0;
        private int _currentButton = 0;

        /// <summary>
        /// Seconds left before the idle timer refills; UpdateReady counts it down, and any button
        /// event refills it from _idleMax.
        /// </summary>
        private float _idleCounter = 15;
        private float _idleMax = 15;

        private SB_Button _skipBtn;

        /// <summary>
        /// Spinner clones alive during the PAGES state. _nextSpin counts down to the next spinner,
        /// and _spinGap is the interval after the first one, so spinners start 0.5 s into the state
        /// and then come every 0.2 s.
        /// </summary>
        private ArrayList _spinners = new ArrayList();
        private float _nextSpin = 0.5f;
        private float _spinGap = 0.2f;

        //---------------------------------//

        private int _maxPages = 30;
        /// <summary>
        /// Sprite names cycle through 0 to _maxSprites-1 while up to _maxPages spinners are made;
        /// page 15, for example, uses sprite "1" because 15 % 14 = 1.
        /// </summary>
        private int _maxSprites = 14;

        /// <summary>
        /// World position where the Tardis, the title, the Buttons holder and each spinner are
        /// placed when shown.
        /// </summary>
        private Vector2 _centerPoint = new Vector2(0,0);

        /// <summary>
        /// A countdown shared by several states: it sets the pack poll interval, the pause before
        /// the Tardis and the gap between button reveals.
        /// </summary>
        private float _delayTime=0.3f;

        /// <summary>
        /// _buttons holds the button GameObjects in child order, and that index is what
        /// MenuSelected maps to a scene. _buttonsLeft holds the indexes of buttons whose reveal
        /// animation is still playing.
        /// </summary>
        private ArrayList _buttons = new ArrayList();
        private ArrayList _buttonsLeft = new ArrayList();

        /// <summary>
        /// Index of the picked button and the scene it will load; closing a popup clears
        /// _nextScene.
        /// </summary>
        private int _selected = -1;
        private string _nextScene = string.Empty;

        /// <summary>
        /// Set only by an "updateRequired" version event; MenuReady opens the update popup when it
        /// is non-null.
        /// </summary>
        private VersionInfoVO _versionInfoVO;

        //---------------------------------//

        protected override void Start()
        {
            // Any non-null "first" value in the scene config, as the splash scene sets, marks a
            // first load; a first load keeps the intro sequence instead of jumping to the ready
            // menu.
            bool firstLoad = false;

            if (SCENE_CONFIG_OBJECT != null)
            {
                if (SCENE_CONFIG_OBJECT.GetValue("first") != null)
                {
                    firstLoad = true;
                }
            }

            Text titleText = transform.Find("Title/Sprite/Text").GetComponent<Text>();
            string titleString = SB_Utils.GetNodeValueFromConfigXML("config/copy/title/text", "story_creator");
            titleText.text = SB_Utils.SanitizeString(titleString);

            _skipBtn = transform.Find("skip_btn").gameObject.GetComponent<SB_Button>();

            _idleCounter = _idleMax;

            base.Start();

            // Each entry into this scene makes profile 1 current and saves it.
            SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(1);
            SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);

            // The skip button is hidden while the default pack is not installed; Update shows it
            // again once installation is detected.
            bool packInstalled = MelmeVioPackManager.instance.CheckDefaultPackInstalled(this);

            if(!packInstalled)
            {
                _skipBtn.gameObject.SetActive(false);
            }

            _uiControls.ShowButtons(new System.Collections.Generic.List<string>(new string[] { "SB_SoundToggleControls", "ui_parents_area_btn" }));

            GameObject buttons = transform.Find ("Buttons").gameObject;
            // Child order fixes each button's label and its meaning in MenuSelected: 0 reader, 1
            // creator, 2 fact files, 3 monster maker, 4 shop. Children past index 4 keep their
            // existing text.
            for(int i=0; i<buttons.transform.childCount; ++i)
            {
                GameObject button = buttons.transform.GetChild(i).gameObject;
                button.SetActive(true);

                Text buttonText = button.transform.Find ("Button/Sprite/TextHolder/Text").gameObject.GetComponent<Text>();
                if(i==0)
                {
                    buttonText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "story_reader");
                }
                else if(i==1)
                {
                    buttonText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "story_creator");
                }
                else if(i==2)
                {
                    buttonText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "fact_files");
                }
                else if(i==3)
                {
                    buttonText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "monster_maker");
                }
                else if(i==4)
                {
                    buttonText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "shop");
                    
                    // Only the shop button, at index 4, has its new-items indicator checked here.
                    GameObject newItemIndicator = button.transform.Find("Button/NewItemIndicator").gameObject;
                    CheckIfNewShopItemsSeen(newItemIndicator);
                }

                _buttons.Add(button);

                Animator buttonAnimator = button.GetComponent<Animator>();
                // Every button starts active in its Off state; StartButtons or MenuReady later
                // decides how they appear.
                buttonAnimator.Play("Off");
            }

            // On a non-first load, MenuReady moves the state straight to READY, so Update never
            // runs the install wait or the intro animations.
            if(!firstLoad)
            {
                MenuReady();
            }

            // The handler removes itself on its first event, so only one version result is taken.
            VersionChecker.instance.OnEvent += new VersionChecker.EventDelegate(HandleOnVersionCheckerEvent);
            VersionChecker.instance.CheckIfBuildUpToDate();

            Debug.LogError("-----------------------------");
            if (SB_IAPManager.instance.ShopConfig != null)
                Debug.LogError("ShopConfig: " + SB_IAPManager.instance.ShopConfig.ToString());

            Debug.LogError("SB_IAPManager IAPItemCount: " + SB_IAPManager.instance.IAPItemCount());
            Debug.LogError("SB_PackManager PackItemCount: " + SB_PackManager.instance.PackItemCount());
            Debug.LogError("-----------------------------");

            // The badge number is reset on the iOS and GooglePlay platforms only.
            if (SB_Globals.PLATFORM_ID == SB_BuildPlatforms.iOS
                || SB_Globals.PLATFORM_ID == SB_BuildPlatforms.GooglePlay)
                Pushwoosh.Instance.SetBadgeNumber(0);
        }

        private void HandleOnVersionCheckerEvent(VersionChecker versionChecker, string eventType, VersionInfoVO versionInfo = null)
        {
            // Unsubscribes at once so the handler runs for a single event; OnDestroy also
            // unsubscribes in case no event arrives.
            VersionChecker.instance.OnEvent -= HandleOnVersionCheckerEvent;

            if (eventType == "updateRequired")
            {
                // MenuReady reads this value; if it arrives after MenuReady has already run, the
                // popup appears only if MenuReady runs again.
                _versionInfoVO = versionInfo;
            }
        }

        public override void IntroComplete()
        {
            base.IntroComplete();
        }

        /// <summary>
        /// Centers the Tardis and starts its animation; Update's TARDIS branch calls StopTardis
        /// once that animation has played through.
        /// </summary>
        public void StartTardis()
        {
            GameObject tardis = transform.Find("Tardis").gameObject;
            tardis.transform.position = _centerPoint;

            Animator tardisAnimator = tardis.GetComponent<Animator>();
            tardisAnimator.Play("TardisOn");

            _menuState = MENU_STATE_TARDIS;
        }

        /// <summary>
        /// Moves the Tardis to (0,1000) and hands over to the PAGES state, where spinners begin.
        /// </summary>
        private void StopTardis()
        {
            GameObject tardis = transform.Find("Tardis").gameObject;
            tardis.transform.position = new Vector2(0,1000);

            Animator tardisAnimator = tardis.GetComponent<Animator>();
            tardisAnimator.Play("TardisIdle");

            _menuState = MENU_STATE_PAGES;
        }

        /// <summary>
        /// Reached from the PAGES state once all _maxPages spinners have been made and have
        /// finished.
        /// </summary>
        public void StartTitle()
        {
            GameObject title = transform.Find("Title").gameObject;
            title.transform.position = _centerPoint;

            Animator titleAnimator = title.GetComponent<Animator>();
            titleAnimator.Play("TardisOn");

            _menuState = MENU_STATE_TITLE;
        }

        /// <summary>
        /// Moves the title to (0,1000) and goes straight into the button reveal.
        /// </summary>
        private void StopTitle()
        {
            GameObject title = transform.Find("Title").gameObject;
            title.transform.position = new Vector2(0,1000);

            Animator titleAnimator = title.GetComponent<Animator>();
            titleAnimator.Play("TardisIdle");

            StartButtons();
        }

        /// <summary>
        /// Resets every button to Off and deactivates it so ShowButton can reveal them one at a
        /// time; the Buttons holder is centered now while its children stay inactive.
        /// </summary>
        private void StartButtons()
        {
            for(int i=0; i<_buttons.Count; ++i)
            {
                Animator buttonAnimator = ((GameObject)_buttons[i]).GetComponent<Animator>();
                buttonAnimator.Play("Off");
                ((GameObject)_buttons[i]).SetActive(false);
            }

            GameObject buttons = transform.Find ("Buttons").gameObject;
            buttons.transform.position = _centerPoint;

            _menuState = MENU_STATE_BUTTONS;
        }

        /// <summary>
        /// Reveals the next button, keeps its index in _buttonsLeft until its AnimOn play finishes,
        /// and restarts the 0.3 s gap; with five buttons, the last appears about 1.2 s after the
        /// first. Past the last button it does nothing, and Update waits for _buttonsLeft to empty.
        /// </summary>
        private void ShowButton()
        {
            if (_currentButton < _buttons.Count)
            {
                    GameObject button = ((GameObject)_buttons[_currentButton]);
                    button.SetActive(true);
                    Animator buttonAnimator = button.GetComponent<Animator>();
                    // Playing from normalized time 0 restarts AnimOn from the beginning even if
                    // the animator is already in that state.
                    buttonAnimator.Play("AnimOn", -1, 0);
                    _buttonsLeft.Add(_currentButton);
                    _currentButton++;

                    _delayTime = 0.3f;
            }
        }

        private void PlayBackgroundAnim()
        {
            Animator bgNumbersImageAnimation = transform.Find ("BackgroundHolder").GetComponent<Animator>();
            bgNumbersImageAnimation.Play("BackgroundRotate");
        }

        /// <summary>
        /// Shared end point for the normal sequence, the skip button and a non-first load. It shows
        /// every button in its On state, centers the Buttons holder and moves the Tardis and title
        /// to (0,1000). It also destroys any remaining spinners and opens the update popup if
        /// version info was stored. Because it hides the skip button, that button can only be
        /// pressed before this point.
        /// </summary>
        private void MenuReady()
        {
            PlayBackgroundAnim();

            _menuState = MENU_STATE_READY;
            _skipBtn.gameObject.SetActive(false);

            for (int i=0; i<_buttons.Count; ++i)
            {
                GameObject button = ((GameObject)_buttons[i]);
                Animator buttonAnimator = button.GetComponent<Animator>();
                button.SetActive(true);
                buttonAnimator.Play("On", -1, 0);
            }

            GameObject buttons = transform.Find ("Buttons").gameObject;
            buttons.transform.position = _centerPoint;

            GameObject tardis = transform.Find("Tardis").gameObject;
            tardis.transform.position = new Vector2(0,1000);

            while(_spinners.Count>0)
            {
                GameObject spinner = ((GameObject)_spinners[0]);
                _spinners.RemoveAt(0);
                Destroy(spinner);
            }

            GameObject title = transform.Find("Title").gameObject;
            title.transform.position = new Vector2(0,1000);

            if (_versionInfoVO != null)
            {
                LogSceneEvent("AppUpdatePopup_Open");

                error(_versionInfoVO.ToString());

                SB_AlertPopupVO updatePopupVO = new SB_AlertPopupVO(popupType: (int)PopupTypes.APP_UPDATE, prefabType: "Prefabs/SB_AlertPopup_Prefab", body: _versionInfoVO.Message, title: string.Empty, showCancelBtn: true);
                ShowPopup((int)PopupTypes.APP_UPDATE, updatePopupVO);
            }
        }

        public void Update()
        {
            // While the game is paused or any popup is open, no state advances, and base.Update()
            // is skipped for that frame.
            if(_userPausedGame || _popupManager.CurrentPopupObject != null)
            {
                return;
            }

            // Polls the install after an initial 0.3 s and then every 0.5 s. Once the pack is
            // installed, it starts the theme music, shows the skip button and sets a 1 s pause
            // before the Tardis.
            if(_menuState == MENU_STATE_INSTALLING_DEFAULT_PACK)
            {
                transform.Find ("Loader").gameObject.SetActive(true);

                _delayTime-=Time.deltaTime;
                if(_delayTime<=0)
                {
                    if(MelmeVioPackManager.instance.DefaultPackInstalled())
                    {
                        transform.Find ("Loader").gameObject.SetActive(false);

                        _delayTime = 1;

                        SB_SoundManager.instance.PlayNewMusic("Audio/Music/MusThemeMusic", 0.5f);

                        _skipBtn.gameObject.SetActive(true);

                        _menuState = MENU_STATE_PAUSE;

                        PlayBackgroundAnim();
                    }
                    else
                    {
                        _delayTime = 0.5f;
                    }
                }
            }
            else if(_menuState == MENU_STATE_PAUSE)
            {
                _delayTime-=Time.deltaTime;
                if(_delayTime<=0)
                {
                    transform.Find ("Loader").gameObject.SetActive(false);
                    StartTardis();
                }
            }
            else if(_menuState == MENU_STATE_TITLE)
            {
                GameObject title = transform.Find("Title").gameObject;
                Animator titleAnimator = title.GetComponent<Animator>();

                // normalizedTime reaches 1 once the current animator state has played through;
                // this is the finish test used for the title, the Tardis, the spinners and the
                // buttons.
                if (titleAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    StopTitle();
                }
            }   
            else if(_menuState == MENU_STATE_TARDIS)
            {
                GameObject tardis = transform.Find("Tardis").gameObject;
                Animator tardisAnimator = tardis.GetComponent<Animator>();

                if (tardisAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                {
                    StopTardis();
                }
            }  
            else if(_menuState == MENU_STATE_PAGES)
            {
                _nextSpin-=Time.deltaTime;

                if(_nextSpin<0)
                {
                    AddSpinner();
                    _nextSpin = _spinGap;
                }

                // Finished spinners are destroyed; i is stepped back after RemoveAt so the element
                // that shifts into slot i is still checked.
                for (int i=0; i<_spinners.Count; i++)
                {
                    GameObject spinner = (GameObject)_spinners[i];
                    Animator spinnerAnimator = spinner.GetComponent<Animator>();

                    if (spinnerAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                    {
                        _spinners.RemoveAt(i);
                        Destroy(spinner);
                        spinner = null;

                        i--;
                    }
                }

                // Moves on only after all _maxPages spinners exist and every one has finished; at
                // 0.5 s and then 0.2 s apart, the thirtieth spinner is created about 6.3 s into
                // the state.
                if (_currentPage >= _maxPages && _spinners.Count <= 0)
                {
                    StartTitle();
                }
            } 
            else if (_menuState == MENU_STATE_BUTTONS)
            {
                _delayTime -= Time.deltaTime;
                if (_delayTime < 0)
                {
                    ShowButton();
                }

                // A button leaves _buttonsLeft once its reveal has played through, and is then
                // switched to its On state.
                for (int i = 0; i < _buttonsLeft.Count; i++)
                {
                    GameObject button = ((GameObject)_buttons[(int)_buttonsLeft[i]]);
                    Animator buttonAnimator = button.GetComponent<Animator>();

                    if (buttonAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1)
                    {
                        buttonAnimator.Play("On");
                        _buttonsLeft.RemoveAt(i);
                        i--;
                    }
                }

                // The reveal ends when every button has been shown and none is still animating.
                if (_currentButton >= _buttons.Count && _buttonsLeft.Count <= 0)
                {
                    MenuReady();
                }
            }
            else if(_menuState == MENU_STATE_READY)
            {
                if (Input.GetMouseButtonUp(0))
                {
                    // Converts the release point to world space for the 2D collider test in
                    // TestMenuPress.
                    Vector3 pos3 = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                     TestMenuPress(new Vector2(pos3.x, pos3.y));
                }
            }
            else if(_menuState == MENU_STATE_SELECTED)
            {
                // Waits until every button's exit animation, Selected or AnimOff, has played
                // through before loading the scene.
                bool allComplete = true;
                for (int i=0; i<_buttons.Count; ++i)
                {
                    GameObject button = ((GameObject)_buttons[i]);
                    Animator buttonAnimator = button.GetComponent<Animator>();
                    if (buttonAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1)
                        allComplete = false;
                }

                if (allComplete)
                    LoadNextPage();
            }

            base.Update();
        }

        /// <summary>
        /// The first button whose Button/Sprite collider contains the point wins; a miss leaves the
        /// state unchanged.
        /// </summary>
        private void TestMenuPress(Vector2 pos)
        {
            for(int i=0; i<_buttons.Count; ++i)
            {
                GameObject button = ((GameObject)_buttons[i]);
                BoxCollider2D collider = button.transform.Find("Button/Sprite").gameObject.GetComponent<BoxCollider2D>();

                if (collider.OverlapPoint(pos))
                {
                    MenuSelected(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Maps the button index to the target scene and the logged button id; an index above 4
        /// leaves _nextScene as it was and logs an empty id.
        /// </summary>
        private void MenuSelected(int mnum){
            _selected = mnum;

            string buttonId = string.Empty;

            if (_selected == 0)//reader
            {
                _nextScene = "StoryReader_PickStoryMenu";
                buttonId = "StoryReader";
            }
            else if (_selected == 1)//creator
            {
                _nextScene = "StoryCreator_PickStoryMenu";
                buttonId = "StoryChooser";
            }
            else if (_selected == 2)//facts
            {
                _nextScene = "FactFiles_Menu";
                buttonId = "FactFiles";
            }
            else if (_selected == 3)//monsters
            {
                _nextScene = "MonsterMaker_CreationsMenu";
                buttonId = "MonsterMaker";
            }
            else if (_selected == 4)//shop
            {
                _nextScene = "ShopScene_Menu";
                buttonId = "Shop";
            }

            LogButtonEvent(buttonId);

            SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndButton1", 0.7f, -1);
            SB_SoundManager.instance.PlaySoundDelayed("Audio/SFX/UI/SndPopup1", 0.5f, 0.7f, -1);

            // The shop is gated: the popup carries "ShopScene_Menu" as its data, and
            // HandleOnPopupEvent starts the menu exit only after gatingSuccess. Other picks start
            // the exit at once.
            if (_nextScene == "ShopScene_Menu") //do a gating popup
            {
                string gatingTitle = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/parents/text", "title_shop");
                string gatingBody = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/parents/text", "body");

                SB_PopupVO gatingPopupVO = new SB_PopupVO(popupType: (int)PopupTypes.GATING, prefabName: "Prefabs/SB_GatingPopup_Prefab", title: gatingTitle, message: gatingBody, data: "ShopScene_Menu");
                ShowPopup((int)PopupTypes.GATING, gatingPopupVO);
            }
            else
            {
                HideMenuItems();
            }
        }

        /// <summary>
        /// Plays Selected on the picked button and AnimOff on the rest, then enters SELECTED, where
        /// Update waits for these animations before calling LoadNextPage.
        /// </summary>
        private void HideMenuItems()
        {
            for(int i=0; i<_buttons.Count; ++i)
            {
                GameObject button = ((GameObject)_buttons[i]);
                Animator buttonAnimator = button.GetComponent<Animator>();

                if (i == _selected)
                {
                    buttonAnimator.Play("Selected");
                    tk2dBaseSprite bsprite = button.transform.Find ("Button/Sprite").gameObject.GetComponent<tk2dBaseSprite>();
                    // Raised sorting orders draw the selected sprite over the other buttons during
                    // the exit, with its text canvas one layer above the sprite.
                    bsprite.SortingOrder = 50;

                    Canvas canvas = button.transform.Find ("Button/Sprite/TextHolder").gameObject.GetComponent<Canvas>();
                    canvas.sortingOrder = 51;
                }
                else
                {
                    buttonAnimator.Play("AnimOff");
                } 
            }

            _menuState = MENU_STATE_SELECTED;
        }

        private void LoadNextPage()
        {
            SB_SoundManager.instance.PlayNewMusic("Audio/Music/SndTardisAtmos", 0.2f);
		
            transform.Find ("Loader").gameObject.SetActive(true);

            _menuState = MENU_STATE_COMPLETE;
            LoadScene(_nextScene);
        }

        private void AddSpinner()
        {
            // No more than _maxPages spinners are made; further calls do nothing.
            if(_currentPage < _maxPages)
            {
                GameObject spinner = (GameObject)Instantiate(transform.Find ("Spinner").gameObject);
                spinner.transform.position = _centerPoint;
                // Each spinner's content starts at a random angle between 0 and 360 degrees.
                spinner.transform.Find ("Content").gameObject.transform.rotation = Quaternion.Euler(new Vector3(0,0,UnityEngine.Random.Range(0f,360f)));

                tk2dBaseSprite bsprite = spinner.transform.Find ("Content/Sprite").gameObject.GetComponent<tk2dBaseSprite>();
                bsprite.SetSprite(""+(_currentPage%_maxSprites));
                // Later pages get lower sorting orders and draw behind earlier ones: page 0 uses
                // 100 and page 29 uses 71.
                bsprite.SortingOrder = 100-_currentPage;

                Animator spinnerAnimator = spinner.GetComponent<Animator>();
                spinnerAnimator.Play("SpinAnim");

                _spinners.Add(spinner);

                ++_currentPage;
            }
        }

        public void PlayMenuItemSound()
        {
        }

        protected override void OnBtnHandler(SB_Button btn, string eventType)
        {
            base.OnBtnHandler(btn, eventType);

            // Any button event refills the idle timer.
            resetIdle();

            if(eventType == "MouseUp")
            {
                SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndButton1", 0.7f, -1);

                switch (btn.name)
                {
                    case "ui_parents_area_btn":
                        LogButtonEvent("Parents");
                        OnParentsButton();

                        break;
                }

                // The skip button ends the intro sequence at whatever state it has reached.
                if (btn == _skipBtn)
                {
                    LogButtonEvent(_skipBtn.name);

                    MenuReady();
                }
            }
        }

        protected virtual void OnParentsButton()
        {
            // The parents area is reached only through the gating popup; its "ParentsArea" data
            // sends gatingSuccess to the LoadScene branch.
            SB_PopupVO gatingPopupVO = new SB_PopupVO(popupType: (int)PopupTypes.GATING, prefabName: "Prefabs/SB_GatingPopup_Prefab", title: string.Empty, message: string.Empty, data: "ParentsArea");
            ShowPopup((int)PopupTypes.GATING, gatingPopupVO);
        }

        private void resetIdle()
        {
            _idleCounter = _idleMax;
        }

        protected override void UpdateReady()
        {
            base.UpdateReady();

            // Counts down from _idleMax and refills at zero, so with 15 s it cycles every 15 s
            // unless a button event refills it first.
            _idleCounter-=Time.deltaTime;
            if(_idleCounter<=0)
            {
                resetIdle();
            }
        }

        protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
        {
            base.HandleOnPopupEvent(popup, eventType);

            switch (eventType)
            {
                case "gatingSuccess":

                    // The target comes from the current popup's data: "ShopScene_Menu" starts the
                    // menu exit and records the shop items as seen, while any other value loads
                    // ParentsArea.
                    string data = _popupManager.CurrentPopupScript.vo.data as string;
                    if (data == "ShopScene_Menu")
                    {
                        HideMenuItems();

                        MarkNewShopItemsAsSeen();
                    }
                    else
                    {
                        LoadScene("ParentsArea");
                    }

                    break;
                case "optionClose":
                    // Closing a popup cancels the pending pick; the menu stays in its current
                    // state.
                    _nextScene = string.Empty;

                    // The close is logged as an update-popup close only when the popup's title
                    // equals the configured update popup title.
                    if (popup.vo.popupType == (int)PopupTypes.APP_UPDATE)
                    {
                        string title = SB_Utils.GetNodeValueFromConfigXML("config/copy/app_update_popup/text", "title");
                        if(popup.vo.title == title)
                        {
                            LogSceneEvent("AppUpdatePopup_Close_pressed");
                        }
                    }

                    break;

                case "optionOK":
                    // Any optionOK event is handled as confirming the update popup and opens the
                    // store link.
                    LogSceneEvent("AppUpdatePopup_OK_pressed");
                    DoAppUpdate();

                    break;            
            }
        }

        private void DoAppUpdate()
        {
            LogSceneEvent("AppUpdate_ClickthroughToStore");

            string id = string.Empty;

            // Picks the config link key for the platform; any other platform leaves the key empty.
            switch(SB_Globals.PLATFORM_ID)
            {
                case SB_BuildPlatforms.iOS:
                    id = "app_build_ios";
                    break;

                case SB_BuildPlatforms.GooglePlay:
                    id = "app_build_android";
                    break;

                case SB_BuildPlatforms.Amazon:
                    id = "app_build_android_amazon";
                    break;
            }

            string url = SB_Utils.GetNodeValueFromConfigXML("config/links/link", id);

            log("--------------------------------------------------------------------------------------------------");
            log("About to download an updated version of this app.  Platform id: " + SB_Globals.PLATFORM_ID + ", url: " + url);
            log("--------------------------------------------------------------------------------------------------");

            OpenExternalLink(url);
        }

        protected override void StartLoadingNextScene()
        {
            // Clears queued voice-over and shows the loader before the base class loads the next
            // scene.
            SB_SoundManager.instance.ClearVOQueue();
            transform.Find ("Loader").gameObject.SetActive(true);
            base.StartLoadingNextScene();
        }

        /// <summary>
        /// The indicator is hidden by default and shown only when a shop config exists and its
        /// NewItemsVersion is above the stored value, which defaults to 0. For example, a stored 2
        /// and a config value of 3 show it. After the shop is entered, MarkNewShopItemsAsSeen
        /// stores 3, so the indicator stays hidden until the config version rises again.
        /// </summary>
        private void CheckIfNewShopItemsSeen(GameObject newItemsIndicator)
        {
            newItemsIndicator.SetActive(false);

            int lastSeenNewItemsVersion = PlayerPrefs.GetInt(SHOP_LAST_SEEN_NEW_ITEMS_VERSION_KEY, 0);

            if (SB_IAPManager.instance.ShopConfig != null)
            {
                error("----> lastSeenNewItemsVersion: " + lastSeenNewItemsVersion + ", ShopConfig.NewItemsVersion: " + SB_IAPManager.instance.ShopConfig.NewItemsVersion);

                if (SB_IAPManager.instance.ShopConfig.NewItemsVersion > lastSeenNewItemsVersion)
                {
                    newItemsIndicator.SetActive(true);
                }
            }
        }

        private void MarkNewShopItemsAsSeen()
        {
            // Without a shop config nothing is stored, so the stored version stays as it was.
            if (SB_IAPManager.instance.ShopConfig != null)
            {
                PlayerPrefs.SetInt(SHOP_LAST_SEEN_NEW_ITEMS_VERSION_KEY, SB_IAPManager.instance.ShopConfig.NewItemsVersion);
            }
        }

        protected override void OnDestroy()
        {
            // Destroys the loader, empties and drops the lists, and removes the version handler in
            // case no event ever arrived.
            Destroy(transform.Find("Loader").gameObject);

            if (_spinners != null)
            {
                _spinners.Clear();
                _spinners = null;
            }

            if (_buttons != null)
            {
                _buttons.Clear();
                _buttons = null;
            }

            if (_buttonsLeft != null)
            {
                _buttonsLeft.Clear();
                _buttonsLeft = null;
            }

            _skipBtn = null;
            _versionInfoVO = null;
            VersionChecker.instance.OnEvent -= HandleOnVersionCheckerEvent;

            base.OnDestroy();
        }
    }
}
