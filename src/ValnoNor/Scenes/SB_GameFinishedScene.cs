/*
 * End-of-game screen built on the game scene. Start reads the score and a score-count switch from
 * the scene config, then picks the first of this game's enabled stickers that the profile has not
 * yet collected. It collects that sticker at once and sizes it to the template star. When the
 * intro finishes, the score counter ticks up in timed steps and the sticker animates in with one
 * of two voice lines. A countdown replays an idle prompt until a button is released, and the
 * buttons lead to the menu, a replay of the game on top of the history, or the next game in the
 * global order.
 */
using UnityEngine;
using System.Collections.Generic;
using ValnoNor.Base;
using ValnoNor.Utils;
using ValnoNor.Sound;
using ValnoNor.Controls;
using ValnoNor.History;
using ValnoNor.Stickers;
using ValnoNor.User;

namespace ValnoNor.Scenes
{
	public class SB_GameFinishedScene : SB_GameScene
	{
		public const string STATE_SCORE_COUNT		= "stateScoreCount";
		
		protected int		_score;
		protected float		_scoreCount;
		protected int		_scoreInt;
		protected bool		_showScoreCount			= true;
		protected bool		_touchActivated;
		
		protected tk2dSprite		_stickerSprite;
		protected GameObject		_stickerHolder;
		protected int				_stickerId = -1;
		protected StickerDataVO		_stickerDataVO;
		
		protected int		_scoreDisplaySecs 		= 2;	// How many seconds we want the score to count up
		protected float		_scoreIncrementAmount	= 1.0f;
		private float updateInterval 				= 0.2f;
		private float accum;
		private int frames;
		private float timeleft;
		
		protected float		_idleCounter			= 7f;
		protected float		_idleMax				= 14f;

		public SB_GameFinishedScene () {}
		
		protected override void Start()
		{
			// Both flags are set before base.Start, whose InitGame checks _isGameEndScreen, so
			// this screen does not count another play or reset the session time.
			_addSceneToHistory = false;
			_isGameEndScreen = true;
			
			base.Start();
			
			if (SB_BaseScene.SCENE_CONFIG_OBJECT != null)
			{
				if (SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("showScoreCount") != null)
				{
					if (!(bool)SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("showScoreCount")) _showScoreCount = false;
				}
				
				if (SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("score") != null)
					_score = (int)(SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("score"));
			}
			
			// Runs after base.Start, which fills _stickerIDs from the game XML.
			_stickerId = GetNextSticker();
			
			// Find returns null when the path is absent, so the holder is left null and the
			// sticker is skipped.
			Transform stickerHolder = transform.Find("Panel/StickerHolder");
			_stickerHolder = stickerHolder != null ? stickerHolder.gameObject : null;
			if (_stickerHolder != null)
			{				
				_stickerHolder.SetActive(false);
			
				// -1 means every enabled sticker of this game is already collected, so the holder
				// stays hidden.
				if (_stickerId > -1)
				{
					GameObject templateStarObject = _stickerHolder.transform.Find("star").gameObject;
					tk2dSprite templateStar = templateStarObject.GetComponent<tk2dSprite>();
					
					GameObject stickerObject = _stickerHolder.transform.Find("sticker").gameObject;
					_stickerSprite = stickerObject.GetComponent<tk2dSprite>();
					
					StickerManager stickerManager = StickerManager.instance;
					
					_stickerDataVO = stickerManager.GetSticker(_stickerId);
					
					if (_stickerDataVO.enabled)
					{	
						warn("User has won sticker: " + _stickerDataVO.name);
						
						// The sticker is collected as soon as the screen starts, before
						// IntroComplete shows it.
						stickerManager.CollectSticker(_stickerId);
						
						_stickerSprite.SetSprite(_stickerDataVO.name);
						
						Vector2 maxSize = (Vector2)_stickerSprite.GetUntrimmedBounds().size;
						
						Vector2 stickerSize = (Vector2)templateStar.GetUntrimmedBounds().size;
						// The target box is 70% of the star template's untrimmed size; for
						// example, a 100 by 100 star gives a 70 by 70 box.
						stickerSize.x *= 0.7f;
						stickerSize.y *= 0.7f;
						
						Vector2 newScale = SB_Utils.Resize(maxSize, stickerSize);
						
						// The scale is applied only when its x is at most 1, so a sticker that
						// already fits keeps its natural size.
						if (newScale.x <= 1.0f) _stickerSprite.transform.localScale = newScale;
					}
				}
				
			}
			
			_animationStates = new List<string>(){	"Intro",
													"Outro" };
													
			_uiControls.ShowButtons(new List<string>(){	"ui_menu_btn",
														"ui_pause_btn" });
		}
		
		protected void resetIdle()
		{
			// Restarts the countdown at _idleMax (14 s), so the first prompt comes after the
			// initial 7 s and later ones after 14 s.
			_idleCounter = _idleMax;
			
			warn("RESET DONE");
		}
		
		private int GetNextSticker()
		{
			StickerManager stickerManager = StickerManager.instance;
			
			char[] splitChar = {','};
			// Empty entries are dropped, so an empty collected string gives no ids.
			string[] userStickerStrs = SB_UserProfileManager.instance.CurrentProfile.collectedStickers.Split(splitChar, System.StringSplitOptions.RemoveEmptyEntries);
			
			for (int i=0; i<_stickerIDs.Length; i++)
			{
				int id = _stickerIDs[i];
				StickerDataVO stickerDataVO = stickerManager.GetSticker(id);
				
				if (stickerDataVO.enabled)
				{
					bool found = false;
					
					for (int j=0; j<userStickerStrs.Length; j++)
					{
						// Every collected entry must be numeric, because int.Parse throws
						// otherwise.
						int sid = int.Parse(userStickerStrs[j]);
					
						if (sid == id)
						{
							found = true;
							break;
						}
					}
					
					// The order of _stickerIDs sets priority: the first enabled id that is not
					// found in the profile wins.
					if (!found) return id;
				}
			}
			
			return -1;
		}
		
		/* PUBLIC */
		public override void IntroComplete()
		{
			base.IntroComplete();
			
			SetState(STATE_SCORE_COUNT);
			
			// _stickerSprite is set only when Start found both the holder and a sticker id, so
			// this check also guards the holder.
			if (_stickerSprite != null && _stickerDataVO.enabled) 
			{
				_stickerHolder.SetActive(true);
				
				Animator animator = _stickerHolder.GetComponent<Animator>();
				animator.Play("Intro");
				
				// Random.Range with ints excludes its upper bound, so vo is 1 or 2 with equal
				// odds.
				int vo = 1 + Random.Range(0, 2);
				
				if (vo == 1)
					SB_SoundManager.instance.PlayVoiceQueued("Localised/VO/Narrator/vo_gen_sticker", 1.0f);
				
				if (vo == 2)
					SB_SoundManager.instance.PlayVoiceQueued("Localised/VO/Narrator/vo_gen_wonbuilder", 1.0f);
			}
		}
		
		/* PROTECTED */
		protected override void Init()
		{
			if (_showScoreCount)
			{
				// Counts in equal steps over the display time: 2 s / 0.2 s gives 10 steps, so a
				// score of 150 rises by 15 per interval.
				_scoreIncrementAmount 	= _score / (_scoreDisplaySecs / updateInterval);
				timeleft 				= updateInterval;
			}
		}
		
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);
			
			if (eventType == "MouseUp")
			{
				resetIdle();
				
				switch (btn.name)
				{	
					case "menu_btn":
						LogButtonEvent("menu");
						PlayOutroAndLoad("TitleMenu");
						break;
					
					case "playagain_btn":
						LogButtonEvent("playagain");
						// The end screen stays out of the history, so its top is the game just played.
						PlayOutroAndLoad(SB_SceneHistory.instance.GetCurrentItem());
						break;
					
					case "nextgame_btn":
						LogButtonEvent("nextgame");
						PlayOutroAndLoad(GetNextGame());
						break;
				}
			}
		}
		
		private string GetNextGame()
		{
			int startIndex = 0;
			int endIndex = Application.loadedLevelName.IndexOf("Game");
			
			// Without "Game" in the scene name, the prefix drops only the last character.
			if (endIndex < 0) endIndex = Application.loadedLevelName.Length - 1;
			
			// Stopping one short of the end keeps i+1 in range. The last game in the order has no
			// successor, so it falls back to reloading the current scene.
			for (int i=0, n=SB_Globals.GAME_ORDER.Length - 1; i<n; i++)
			{
				// For example, a scene named "PuzzleGame" gives "Puzzle", and the first order
				// entry containing it returns the entry after it.
				string gameNameSubStr = Application.loadedLevelName.Substring(startIndex, endIndex);
				
				log("SB_Globals.GAME_ORDER[" + i + "]: " + SB_Globals.GAME_ORDER[i] + ", Application.loadedLevelName: " + Application.loadedLevelName + ", gameNameSubStr: " + gameNameSubStr);
			
				if (SB_Globals.GAME_ORDER[i].IndexOf(gameNameSubStr) > -1)
				{
					return SB_Globals.GAME_ORDER[i+1];
				}
			}
			
			return Application.loadedLevelName;
		}
		
		protected virtual void PlayIdle()
		{
			SB_SoundManager.instance.PlayVoiceQueued("Localised/VO/Narrator/vo_gen_donow", 1.0f);
			
			resetIdle();
		}
		
		protected override void Update()
		{
			base.Update();
			
			_idleCounter -= Time.deltaTime;
			
			// While no button is released the prompt repeats every _idleMax seconds, because
			// PlayIdle resets the counter.
			if (_idleCounter <= 0) PlayIdle();
			
			switch (_state)
			{
				case STATE_SCORE_COUNT:
					
					UpdateScoreCount();
					
					break;
			}
		}
		
		protected virtual void UpdateScoreCount()
		{
			timeleft -= Time.deltaTime;
		    accum += Time.timeScale / Time.deltaTime;
		    ++frames;
		    
		    // Interval ended - update GUI text and start new interval
		    if(timeleft <= 0.0)
		    {
		        // Adds one step per interval and clamps at the score so the count never
		        // overshoots; _scoreInt holds the truncated value.
		        if (_scoreCount < _score)
		        {
		        	_scoreCount += _scoreIncrementAmount;
		        
		        	if (_scoreCount > _score) _scoreCount = _score;
		     	
		        	_scoreInt = (int)_scoreCount;
		        }
		        
		        // The timer restarts every interval, even after the count has reached the score.
		        timeleft 	= updateInterval;
		        accum 		= 0.0f;
		        frames 		= 0;
		    }
		}
		
		protected override void OnDestroy()
		{
			// The base teardown then runs UpdateGameDataVO, which returns at once for the end
			// screen.
			_stickerSprite = null;
		
			base.OnDestroy();
		}
	}
}
