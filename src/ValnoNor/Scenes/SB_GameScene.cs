/*
 * Base behaviour for a playable game scene. Start shows the standard UI buttons and reads this
 * game's id, name, level lock and sticker list from _gameXML. It then finds the matching
 * GameDataVO in the current profile and hooks up an optional skip button; when data is found, it
 * marks the game played and calls InitGame. Update accumulates play time into the session, and
 * OnDestroy adds that time to the total and saves the profile. Button and popup handlers route to
 * the menu, pause, help, shop gating and the next game. A difficulty-select view is wired through
 * delegates that are removed when its outro completes and it is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using ValnoNor;
using ValnoNor.Base;
using ValnoNor.Sound;
using ValnoNor.Controls;
using ValnoNor.User;
using ValnoNor.Utils;
using ValnoNor.Popups;
using ValnoNor.Games.Common;
using ValnoNor.Games.Common.VO;

namespace ValnoNor.Scenes
{
	public class SB_GameScene : SB_BaseScene
	{
		// Game states
		public const string STATE_GAME_OVER 		= "stateGameOver";
		
		protected List<string> 		_uiButtons 		= new List<string>(){	"ui_menu_btn",
																			"ui_pause_btn" };
		
		// Local properties
		protected int				_skillLevel;
		protected int				_gameScore;
		
		protected SB_PopupVO		_gameHelpPopupVO;
		
		protected GameObject 		_difficultySelect;
		protected DifficultySelect	_difficultySelectScript;
		
		protected string			_gameName		= string.Empty;
		protected GameObject		_skipButtonGameObject;
		
		protected XmlNode			_gameXML;
		
		protected int				_gameId;
		
		protected bool				_levelslocked;
		
		/// <summary>
		/// Sticker ids parsed from the game XML, kept in the order the end screen checks them.
		/// </summary>
		protected int[]				_stickerIDs;
		
		protected GameDataVO		_gameDataVO;
		
		protected float				_gameTimePlayed;
		
		protected bool				_isGameEndScreen;
		
		protected int				_voiceIdleCount;
		protected int				_maxVoiceIdleCount;
		
		protected float				_idleCount 	= 10;
		protected float				_maxIdle	= 10;

		public SB_GameScene () {}
		
		protected override void Start()
		{		
			base.Start();
			
			_uiControls.ShowButtons(_uiButtons);
			
			// _gameXML must already be assigned when this runs, or ParseGameXML throws.
			ParseGameXML();
			
			// Must follow ParseGameXML, because the lookup uses the parsed _gameId.
			_gameDataVO = GetGameDataVO();
			
			// Add skip button here
			_skipButtonGameObject = GameObject.Find("btn_skip");
			// The skip button is optional: without it, only a warning is logged and IntroComplete
			// has nothing to hide.
			if (_skipButtonGameObject != null)
			{	
				SB_Button button = _skipButtonGameObject.GetComponent<SB_Button>();
				button.isActive = true;
				_controls.Add(button);
			}
			else
			{
				warn("btn_skip not found in this scene!");
			}

			if (_gameDataVO == null)
			{
				error("_gameDataVO is null!!!!");
			}
			else
			{
				// InitGame runs only when profile data exists, since it writes to _gameDataVO.
				_gameDataVO.hasBeenPlayed = true;
				InitGame();
			}
			
			warn("_isGameEndScreen: " + _isGameEndScreen);
		}
		
		private void OnApplicationPause(bool val)
		{
			error("OnApplicationPause " + val);
			// Unity sends this with true when the app goes to the background and with false on
			// resume. Only going to the background opens the pause popup, and not when the scene
			// is already paused.
			if (val && State() != STATE_PAUSED) ShowPausePopup();
		}
		
		protected void ParseGameXML()
		{	
			if (_gameXML == null) throw new System.NullReferenceException	("SB_GameScene.ParseGameXML() :: Error - game xml is null!");
			
			// All four attributes are required, because GetNamedItem gives null for a missing one
			// and .Value then throws. bool.Parse accepts only true or false, in any letter case.
			_gameId = int.Parse(_gameXML.Attributes.GetNamedItem("id").Value);
			_gameName = _gameXML.Attributes.GetNamedItem("name").Value;
			_levelslocked = bool.Parse(_gameXML.Attributes.GetNamedItem("levelslocked").Value);
			
			string stickersKey = _gameXML.Attributes.GetNamedItem("stickers").Value;
			
			char[] splitChar = {','};
			// For example, "3,7,12" gives [3, 7, 12]. An empty attribute splits into one empty
			// piece, so the array has one slot that stays 0 because the loop below is skipped.
			string[] stickerStrs = stickersKey.Split(splitChar);
			
			_stickerIDs = new int[stickerStrs.Length];
			
			if (stickersKey.Length > 0)
			{
				int count = 0;
				foreach (string str in stickerStrs)
				{
					_stickerIDs[count] = int.Parse(str);
					
					warn("STICKER " + _stickerIDs[count]);
					
					count++;
				}
			}
			
			warn("----------------------");
			warn("_gameId: " + _gameId);
			warn("_gameName: " + _gameName);
			warn("_levelslocked: " + _levelslocked);
			warn("_stickerIDs: " + stickersKey);
			warn("----------------------");
		}
		
		protected GameDataVO GetGameDataVO(int gameId = -1)
		{
			// -1 selects this scene's own game id. The search is linear over the profile's game
			// list and returns null when no entry matches.
			if(gameId == -1 ) gameId = _gameId;	

			// get profiledata of current profile
			SB_ProfileVO profileVO = 	SB_UserProfileManager.instance.CurrentProfile;
			
			foreach(GameDataVO game in profileVO.gameData)
			{
				// the found game
				if(game.id == gameId)
				{
					return game;
				}
			}
			
			// this should never happen
			return null;
		}
		
		protected virtual void InitGame()
		{
			warn("InitGame");
			// The end screen skips this, so finishing a game does not count a second play or reset
			// the session time.
			if (!_isGameEndScreen)
			{
				_gameTimePlayed = 0.0f;
				_gameDataVO.sessionSecsPlayed = 0;
				
				_gameDataVO.numberOfPlays += 1;
			}
		}
		
		protected virtual void ShowDifficultySelect(string resourceName, string animationClipName)
		{
			_difficultySelect = CreatePrefabGameObject(resourceName);
			_difficultySelectScript = _difficultySelect.GetComponent<DifficultySelect>();
			AddViewDelegates(_difficultySelectScript);
			
			if (_levelslocked)
			{
				// The stored unlockRequired flag is passed once and then cleared, so an unlock is
				// presented only on the first difficulty screen after GameOver set it.
				_difficultySelectScript.LockButtons(_gameDataVO.skillLevel, _gameDataVO.unlockRequired);
				_gameDataVO.unlockRequired = false;
			}
			
			// Play animation
			_animationController.PlayAnimation(animationClipName, -1);
		}
		
		protected virtual void UpdateGameDataVO()
		{
			if (_isGameEndScreen) return;
			
			// get profiledata of current profile
			SB_ProfileVO profileVO = 	SB_UserProfileManager.instance.CurrentProfile;
			int count = 0;
			foreach(GameDataVO game in profileVO.gameData)
			{
				// found game data VO
				if(game.id == _gameId)
				{
					// Session time is truncated to whole seconds before it is added (95.8 s adds
					// 95). It is then written back at the matched index of the profile's list, and
					// the profile is saved.
					_gameDataVO.totalSecsPlayed = _gameDataVO.totalSecsPlayed + (int)_gameTimePlayed;
					
					warn("UPDATING GAME DATA VO " + _gameDataVO);
					
					// updated gameData vo
					profileVO.gameData[count] = _gameDataVO;
					
					// save the game data
					SB_UserProfileManager.instance.SaveProfileData(profileVO);
					
					break;
				}
				
				count++;
			}
		}
		
		/*
		 * INTERCEPT - POPUP
		 * 
		 * I needed a way to disable any buttons that might be on the main stage. The popup would normally
		 * sit on top of these and you might be able to quit the game, etc. Bad.
		 * 
		 * this override of ShowPopup will disable ellements that are part of this game if a popup is triggered
		 */
		public override void ShowPopup(int popupType, SB_PopupVO popupVO = null)
		{
			base.ShowPopup(popupType, popupVO);
			
			// This applies to every popup shown through this scene, including the menu, pause and
			// gating popups.
			if (_difficultySelectScript != null) _difficultySelectScript.ButtonsEnabled(false);
		}
		
		
		protected override void PopupClosed()
		{
			base.PopupClosed();
			
			// The buttons come back only once the last popup has closed, so closing one of several
			// stacked popups keeps them disabled.
			if (!_popupManager.PopupIsShowing)
			{
				if (_difficultySelectScript != null) _difficultySelectScript.ButtonsEnabled(true);
			}
		}
		
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			
			if (eventType == "MouseUp")
			{
				switch (btn.name)
				{
					case "ui_menu_btn":
						LogButtonEvent("menu");
						ShowPopup(6);
						break;
				
					case "ui_pause_btn":
						LogButtonEvent("pause");
						_userPausedGame = true;	// Important that this go before the popup shows
						ShowPopup(3);
						break;
					
					case "ui_parents_area_btn":
						LogButtonEvent("shop");
						ShowPopup((int)PopupTypes.GATING);
						break;
					
					case "btn_skip":
						LogButtonEvent("skipintro");
						// Skipping runs the same IntroComplete as a finished intro, which also
						// hides the skip button.
						IntroComplete();
						break;
						
					case "btn_back":
						LogButtonEvent("backpress");
						ReturnToMenu();
						break;
				
					case "btn_next":
						LogButtonEvent("nextpress");
						MoveToNextGame();
						break;
				}
			}
		}
		
		/* PUBLIC */
		public override void IntroComplete()
		{
			base.IntroComplete();
			
			if (_skipButtonGameObject != null)
				_skipButtonGameObject.SetActive(false);
		}
		
		/* PROTECTED */
		protected virtual void ReturnToMenu()
		{
			LoadScene("TitleMenu");
		}
		
		protected virtual void MoveToNextGame()
		{
			// Loads the next game directly, without playing an outro first.
			LoadScene(GetNextGame());
		}
		
		private string GetNextGame()
		{
			int startIndex = 0;
			int endIndex = Application.loadedLevelName.IndexOf("Game");
			
			if (endIndex < 0) endIndex = Application.loadedLevelName.Length - 1;
			
			// Takes the scene name up to "Game" and returns the order entry after the first entry
			// that contains it. The last entry, and names that match nothing, fall back to the
			// current scene.
			for (int i=0, n=SB_Globals.GAME_ORDER.Length - 1; i<n; i++)
			{
				string gameNameSubStr = Application.loadedLevelName.Substring(startIndex, endIndex);
				
				log("SB_Globals.GAME_ORDER[" + i + "]: " + SB_Globals.GAME_ORDER[i] + ", Application.loadedLevelName: " + Application.loadedLevelName + ", gameNameSubStr: " + gameNameSubStr);
			
				if (SB_Globals.GAME_ORDER[i].IndexOf(gameNameSubStr) > -1)
				{
					return SB_Globals.GAME_ORDER[i+1];
				}
			}
			
			return Application.loadedLevelName;
		}
		
		protected virtual void OnViewButton(SB_BaseView view, SB_Button btn, string eventType)
		{
			if (eventType == "MouseUp")
			{
				if (view == _difficultySelectScript)
				{
					switch(btn.name)
					{
						// Button names map to zero-based skill levels (level1_btn gives 0,
						// level10_btn gives 9); any other name leaves _skillLevel as it was.
						case "level1_btn":	_skillLevel = 0;		break;
						case "level2_btn":	_skillLevel = 1;		break;
						case "level3_btn":	_skillLevel = 2;		break;
						case "level4_btn":	_skillLevel = 3;		break;
						case "level5_btn":	_skillLevel = 4;		break;
						case "level6_btn":	_skillLevel = 5;		break;
						case "level7_btn":	_skillLevel = 6;		break;
						case "level8_btn":	_skillLevel = 7;		break;
						case "level9_btn":	_skillLevel = 8;		break;
						case "level10_btn":	_skillLevel = 9;		break;
					}
				}
				
				// This is logged for every MouseUp from any view, using whatever _skillLevel
				// currently holds.
				LogButtonEvent("skilllevel_" + _skillLevel);
			}
		}
		
		protected virtual void OnViewStateChanged(SB_BaseView view, string state)
		{
			switch (state)
			{
				case STATE_OUTRO_COMPLETE:
					
					// Delegates are removed before destroying the view, so the scene keeps no
					// handlers on it. For the difficulty view, this also clears the scene's
					// references to it.
					RemoveViewDelegates(view);
					Destroy(view.gameObject);
					
					break;
			}
		}
		
		protected void AddViewDelegates(SB_BaseView view)
		{
			if (view != null)
			{
				view.OnButton		+= OnViewButton;
				view.OnStateChanged	+= OnViewStateChanged;
			}
		}
		
		protected void RemoveViewDelegates(SB_BaseView view)
		{	
			if (view != null)
			{
				view.OnButton		-= OnViewButton;
				view.OnStateChanged	-= OnViewStateChanged;
				
				if (_difficultySelectScript != null && view == _difficultySelectScript) OnDifficultyViewDestroyed();
			}
		}
		
		protected virtual void OnDifficultyViewDestroyed()
		{
			// Called from RemoveViewDelegates once the difficulty view is unhooked, so later
			// popups no longer toggle its buttons.
			_difficultySelect = null;
			_difficultySelectScript = null;
		}
		
		protected virtual void QuitGame()
		{
			LoadScene("TitleMenu");
		}
		
		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
			base.HandleOnPopupEvent(popup, eventType);
			
			log("GAME - OnPopupHandler - eventType: " + eventType);
			
			int popupType = _popupManager.CurrentPopupType;
			
			switch (eventType)
			{
				case "optionOk":
					
					// Popup 6 is the one opened by ui_menu_btn, so confirming it quits to the
					// title menu.
					if (popupType == 6)
					{
						QuitGame();
					}
					
					break;
				
				case "optionClose":
					
					// Closing gating or help while the player had paused reopens popup 3, the one
					// ui_pause_btn opens. Closing popup 3 itself ends the player pause.
					if (popupType == (int)PopupTypes.GATING ||
						popupType == SB_Popup.HELP)
					{
						if (_userPausedGame) ShowPopup(3);
					}
					else if (popupType == 3)
					{
						_userPausedGame = false;
					}
					
					log("A popup was closed.. _userPausedGame: " + _userPausedGame);
					
					break;
				
				case "optionParentsArea":
					
					ShowShopGating();
					
					break;
					
				case "optionHowToPlay":
				
					ShowPopup(SB_Popup.HELP, _gameHelpPopupVO);
					
					break;
					
				case "optionMenu":
				
					// The pause is over: game scenes skip their update while _userPausedGame is set,
					// and the outro completes in the update.
					_userPausedGame = false;
					PlayOutroAndLoad("TitleMenu");
					
					break;
					
				case "gatingSuccess":
					
					// ShowShopGating stores "ShopScene_Menu" as the popup data. Any other data,
					// including none, leads to the parents area.
					string action = _popupManager.CurrentPopupScript.vo.data as string;
					
					if (action == "ShopScene_Menu")		LoadShop();
					else								LoadParentsArea();
					
					break;
			}
		}
		
		protected virtual void LoadParentsArea()
		{
			LogSceneEvent("Parents");
			LoadScene("ParentsArea");
		}
		
		protected virtual void LoadShop()
		{
			LogSceneEvent("Shop");
			LoadScene("ShopScene_Menu");
		}
		
		protected virtual GameObject CreatePrefabGameObject(string prefabName)
		{
			// A missing prefab makes Resources.Load return null and Instantiate fail, so the name
			// must match a prefab under a Resources folder.
			GameObject prefabGameObject = (GameObject)Resources.Load(prefabName, typeof(GameObject));
			GameObject newObject = (GameObject)Instantiate(prefabGameObject);
			
			return newObject;
		}
		
		protected virtual SB_PopupVO GameHelpPopupVO
		{
			get { return _gameHelpPopupVO; }
		}
		
		protected override void Update()
		{
			base.Update();
			
			if (!_isGameEndScreen)
			{
				// The end screen does not time itself, so sessionSecsPlayed keeps the value from
				// the finished game.
				_gameTimePlayed += Time.deltaTime;
				_gameDataVO.sessionSecsPlayed = (int)_gameTimePlayed;
			}
		}
		
		protected bool GameObjectIsActive(string name)
		{
			// Find looks up a child path under this scene object, and activeSelf ignores whether a
			// parent is inactive.
			if (transform.Find(name) != null && transform.Find(name).gameObject.activeSelf) return true;
			
			return false;
		}
		
		protected void UpdateVoiceIdle()
		{
			// With _idleCount and _maxIdle both at 10 and one call per frame, PlayIdleVO runs
			// every 10 seconds.
			_idleCount -= Time.deltaTime;
			
			if (_idleCount <= 0)
			{
				_idleCount = _maxIdle;
				
				PlayIdleVO();
			}
		}
		
		protected virtual void PlayIdleVO(int startFrom = 0)
		{
			// _maxVoiceIdleCount becomes startFrom plus one for each visible back or next button,
			// and _voiceIdleCount wraps to 0 once past it. For example, from 0 with both buttons
			// the max is 2 and the count runs 1, 2, 0, 1.
			_maxVoiceIdleCount = startFrom;
			
			bool hasBackBtn = GameObjectIsActive("btn_back");
			bool hasNextBtn = GameObjectIsActive("btn_next");
			
			if (hasBackBtn)
			{
				_maxVoiceIdleCount++;
				transform.Find("btn_back").GetComponent<SB_Button>().PlayAnimation("Idle");
			}
			
			if (hasNextBtn)
			{
				_maxVoiceIdleCount++;
				transform.Find("btn_next").GetComponent<SB_Button>().PlayAnimation("Idle");
			}
				
			_voiceIdleCount++;
			
			if (_voiceIdleCount > _maxVoiceIdleCount) _voiceIdleCount = 0;
		}
		
		/* PROTECTED */
		protected virtual void GameOver()
		{
			log("GAME OVER!!!!!!!");
			SetState(STATE_GAME_OVER);
			
			log("_levelslocked: " + _levelslocked + ", _gameDataVO.skillLevel: " + _gameDataVO.skillLevel + ", _skillLevel: " + _skillLevel);
			
			// set gameData skill level if we're above what already exists in profile
			if (_levelslocked && _skillLevel + 1 > _gameDataVO.skillLevel)
			{
				// Levels are zero-based, but the stored skillLevel is one higher. Finishing level
				// index 2 with 2 stored sets it to 3 and flags an unlock, while finishing a lower
				// level changes nothing.
				warn("*** User has unlocked a new level!");
				_gameDataVO.unlockRequired = true;
				
				_gameDataVO.skillLevel = _skillLevel + 1;
			}
		}
		
		protected virtual void ShowShopGating()
		{
			string title 	= SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/parents/text", "title_shop", "id");
			string body 	= SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/parents/text", "body", "id");

			// The "ShopScene_Menu" data is what the gatingSuccess handler checks before loading
			// the shop.
			SB_PopupVO vo = new SB_PopupVO((int)PopupTypes.GATING, "Prefabs/SB_GatingPopup_Prefab", title, body, "ShopScene_Menu");
			ShowPopup((int)PopupTypes.GATING, vo);
		}
		
		protected override void OnDestroy()
		{
			// Saving must come before _gameDataVO is cleared below, because UpdateGameDataVO reads
			// it.
			UpdateGameDataVO();
			
			_uiButtons = null;
			_gameHelpPopupVO = null;
			_gameXML = null;
			_gameDataVO = null;
			
			_skipButtonGameObject = null;
			
			_difficultySelectScript = null;
			
			if (_difficultySelect != null)
			{
				// The difficulty view is a separately instantiated object, so it is destroyed
				// along with the scene.
				Destroy(_difficultySelect);
				_difficultySelect = null;
			}
			
			base.OnDestroy();
		}
	}
}
