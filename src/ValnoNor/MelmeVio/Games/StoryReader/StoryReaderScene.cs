/*
 * Plays a story as a paged comic: it reads the story XML file named in
 * GameConfig.STORY_READER_SETTINGS, builds one StoryPage prefab per page node, waits for every
 * page to finish loading, then shows each page zoomed out before zooming from cell to cell. Init
 * starts LoadStoryXML, which calls SetupStory, which starts LoadPages; Update polls the pages
 * while loading and then drives the idle, zooming and complete states held in _storyState. Swipes
 * and the next/previous buttons both go through OnNextCell and OnPreviousCell, which act only in
 * the idle state. Past the last cell a confirm popup offers reading again, returning to the
 * editor, or the next chapter through a local file or the shop.
 */
namespace ValnoNor.MelmeVio.Games.StoryReader
{
	using UnityEngine;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Xml;
	using ValnoNor.MelmeVio.Games.Story;
	using ValnoNor.MelmeVio.Games.StoryCreator;
	using ValnoNor.Base;
	using ValnoNor.History;
	using ValnoNor.Controls;
	using ValnoNor.Data;
	using ValnoNor.Utils;
	using ValnoNor.Tweening;
	using ValnoNor.Popups;
	using ValnoNor.InAppPurchasing.Shop;
	using System.IO;
	using UnityEngine.UI;

	public class StoryReaderScene:StoryReaderBase
	{
		// STATES..
		const int STATE_STORY_IDLE = 0;
		/// <summary>
		/// Loading is the starting state; Update leaves it only once every page reports
		/// FinishedLoading.
		/// </summary>
		const int STATE_STORY_LOADING = 1;
		/// <summary>
		/// While zooming, navigation is ignored until OnCellTweenComplete sets the state back to
		/// idle, so the cell index cannot change mid-tween.
		/// </summary>
		const int STATE_STORY_ZOOMING = 2;
		/// <summary>
		/// Set while the complete popup is open; because it is not idle, the next and previous cell
		/// buttons do nothing.
		/// </summary>
		const int STATE_STORY_COMPLETE = 3;

		// TWEEN
		const float PAGE_TWEEN_DURATION = 0.3f ;

		private XmlDocument _storyXML;

		/// <summary>
		/// Parallel lists filled together in SetupStory, so index n of each refers to the same page
		/// node.
		/// </summary>
		private ArrayList _storyPages;
		private ArrayList _storyPagesData;
		private StoryPage _currentStoryPage;
		private StoryPage _previousStoryPage;

		private Vector2 _pageZoomedOutScale;
		private Vector2 _pageZoomedOutVector;
		private Vector2 _pageZoomedInVector;

		private ArrayList _preloadCellItemXMLNodes;
		private XmlNode _currentCellItemXML;

		private int _storyState = STATE_STORY_LOADING;

		private float _screenWidth;
		private float _screenHeight;
		/// <summary>
		/// Cell index -1 means the page is shown zoomed out before its first cell; after a
		/// backwards page change it equals the page's NumberOfCells so the next previous step lands
		/// on the last cell.
		/// </summary>
		private int _currentStoryPageIndex = -1;
		private int _currentStoryCellIndex = -1;
		/// <summary>
		/// Fraction of the screen the whole page is fitted into when zoomed out.
		/// </summary>
		private float _zoomedOutScale = 0.75f;
		private float _zoomedInScale = 1.0f;
		/// <summary>
		/// Minimum horizontal travel, in screen pixels, for a touch to count as a swipe.
		/// </summary>
		private const int SWIPE_DIST = 50;

		private bool _mouseDown;
		private Vector2 _mouseDownVector;
		private Vector2 _mouseUpVector;
		/// <summary>
		/// Seconds left before the swipe hint animation plays; every navigation step refills it
		/// from _swipeMaxIdle.
		/// </summary>
		protected float _swipeIdleCount = 10;
		protected float _swipeMaxIdle = 10;

		private tk2dSpriteAnimator _swipeAnim;
		private GameObject _btnNextCell;
		private GameObject _btnPrevCell;
		private const float INITIAL_ZOOM_TIME = 1f;
		private bool _preview = false;
		int _loadCount = 0;
		private ArrayList _loadingList = new ArrayList();
		private ArrayList _loadingPageList = new ArrayList();
		/// <summary>
		/// Seconds a freshly shown page stays zoomed out before Update advances to its first cell;
		/// refilled by each ShowPage.
		/// </summary>
		private float _initialZoomPause = INITIAL_ZOOM_TIME;
		/// <summary>
		/// Margins subtracted from the screen size when fitting a cell, so a zoomed cell does not
		/// touch the screen edges.
		/// </summary>
		private float _borderX = 44;
		private float _borderY = 44;

		// POPUP
		private const int COMPLETE_POPUP_STATE_READ_AGAIN = 0;
		private const int COMPLETE_POPUP_STATE_NEXT_CHAPTER = 1;
		private const int COMPLETE_POPUP_STATE_BUY_NEXT_CHAPTER = 2;
		private const int COMPLETE_POPUP_STATE_DOWNLOAD_NEXT_CHAPTER = 3;
		private const int COMPLETE_POPUP_STATE_BACK_TO_EDITOR = 4;
		/// <summary>
		/// -1 means no complete popup choice is pending; CloseCompletePopup puts it back to -1.
		/// </summary>
		private int _completePopupState = -1;

		/// <summary>
		/// Passed to the shop scene as MenuDeeplinkToPage when the gating popup succeeds.
		/// </summary>
		private int _shopMenuDeeplinkToPage = 0;

		public StoryReaderScene()
		{
		}

		protected override void Start()
		{
			Debug.LogError("LAST SCENE "+SB_SceneHistory.instance.GetPreviousItem(false));

			// Preview mode is chosen from the scene history: arriving from the story creator's
			// pick menu changes the logged event names, the complete popup choice and where the
			// back button goes.
			if (SB_SceneHistory.instance.GetPreviousItem(false) == "StoryCreator_PickStoryMenu")
			{
				_preview = true;
				Debug.LogError("PREVIEW MODE");
			}
			
			base.Start();

			_gameHelpPopupVO = new ValnoNor.Popups.SB_PopupVO(SB_Popup.HELP,"Games/StoryReader/StoryReader_GameHelp_Prefab",string.Empty,string.Empty,null);

			_swipeAnim = transform.Find("SwipeAnim").GetComponent<tk2dSpriteAnimator>();
			_btnNextCell = transform.Find("btn_next_cell").gameObject;
			_btnPrevCell = transform.Find("btn_previous_cell").gameObject;
			SetupPaginationButtons();

			// Logs the start of the timed scene event; the matching end is logged by the LoadScene
			// override when leaving.
			TimedSceneEvent(true);

			StoryConfig conf = StoryManager.instance.GetStoryConfig(GameConfig.STORY_READER_SETTINGS.StoryID);

			error("-------------------------");
			error("storyConfig: "+conf);
			error("-------------------------");
		}

		/// <summary>
		/// Picks the event name by story kind (preview user story, user story, or built-in story
		/// with its ID), and hasStarted tells LogSceneEvent whether the timed event begins or ends.
		/// </summary>
		void TimedSceneEvent(bool hasStarted)
		{
			if (IsUserStory())
			{
				if (_preview)
				{
					LogSceneEvent("Preview_UserStoryStarted", null, hasStarted);
				}
				else
				{
					LogSceneEvent("UserStoryStarted", null, hasStarted);
				}
			}
			else
			{
				LogSceneEvent("SBStoryStarted_"+GetStoryID(), null, hasStarted);
			}
		}

		/// <summary>
		/// Strips every "/" from the configured ID, so "/abc" becomes "abc"; NextChapter adds the
		/// slash back before looking files up.
		/// </summary>
		private string GetStoryID()
		{
			string storyID = GameConfig.STORY_READER_SETTINGS.StoryID;

			// chapter id comes through with a "/" infront of it.. remove it.
			return storyID.Replace("/", string.Empty);
		}

		protected override void Init()
		{
			// Shows the error text without loading when no story file is configured, or when a
			// story document is already held but has no page nodes.
			if (GameConfig.STORY_READER_SETTINGS.StoryFile.Length == 0 || (_storyXML != null && StoryXMLNumberOfPages() == 0))
			{
				error("NO PAGES!!!!");
				HideLoader();
				ShowErrorMessage();
			}
			else
			{
				StartCoroutine(LoadStoryXML());
			}
		}

		private IEnumerator LoadStoryXML()
		{
			error(GameConfig.STORY_READER_SETTINGS.ToString());
			string url = "file:///" + GameConfig.STORY_READER_SETTINGS.StoryFile;
			Debug.LogError("----> LoadDataXML " + url);

			// The story is read from the local file system through WWW with a file URL; yield
			// waits until the read finishes.
			WWW www = new WWW(url);
			yield return www;

			if (www.error == null && www.text.Length > 16)
			{
				StringReader stringReader = new StringReader(www.text);
				// Discards the first character of the downloaded text before the rest is parsed as
				// XML.
				stringReader.Read();

				_storyXML = new XmlDocument();
				_storyXML.LoadXml(stringReader.ReadToEnd());
				// The parsed document is also stored on the shared reader settings so other code
				// can reach the loaded story.
				GameConfig.STORY_READER_SETTINGS.StoryXML = _storyXML;

				SetupStory();
			}
			else
			{
				Debug.LogError("----> ERROR: " + www.error);
				HideLoader();
				ShowErrorMessage();
			}

			www.Dispose();
			www = null;
			StopCoroutine(LoadStoryXML());
		}

		private void ShowErrorMessage()
		{
			Text errorMessageTextObject = transform.Find("Message").GetComponent<Text>();
			errorMessageTextObject.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_reader/text","error_story_load","id");
		}

		private int StoryXMLNumberOfPages()
		{
			if (_storyXML == null)
			{
				return 0;
			}

			return _storyXML.SelectNodes("story/page").Count;
		}

		private void SetupStory()
		{
			warn("SetupStory() StoryXMLNumberOfPages: "+StoryXMLNumberOfPages());

			// Screen size is taken from the tk2d camera and passed through SB_Utils.ZoomPoint;
			// page and cell fitting later uses these two values.
			Rect screen = tk2dCamera.Instance.ScreenExtents;
			_screenWidth = SB_Utils.ZoomPoint(screen.size.x);
			_screenHeight = SB_Utils.ZoomPoint(screen.size.y);

			_storyPages = new ArrayList();
			_storyPagesData = new ArrayList();

			Transform storyPagesHolder = transform.Find("StoryPages");

			StoryPage storyPageObject;
			int pageNum;
			string layoutType;
			string resourceItemPath;
			GameObject layoutPrefab;
			GameObject layoutObj;
			StoryPageData storyPageData;
			Transform dwLogoTrans;
			Transform gradientTrans;

			XmlNodeList pages = _storyXML.SelectNodes("story/page");

			int storyPageCount = 0;
			foreach (XmlElement pageXMLItem in pages)
			{
				// Int32.Parse throws if a page node lacks a numeric number attribute.
				pageNum = Int32.Parse(pageXMLItem.GetAttribute("number"));
				layoutType = pageXMLItem.GetAttribute("layoutType");

				warn("pageXMLItem found! pageNum: "+pageNum+", layoutType: "+layoutType);

				// The layoutType attribute names the prefab under Prefabs/StoryPageLayouts, so
				// each page node must match an existing layout prefab.
				resourceItemPath = "Prefabs/StoryPageLayouts/" + layoutType;
				layoutPrefab = (GameObject) Resources.Load(resourceItemPath, typeof(GameObject));
				layoutObj = (GameObject) Instantiate(layoutPrefab);
				layoutObj.transform.SetParent(storyPagesHolder);

				storyPageObject = layoutObj.GetComponent<StoryPage>();
				// PageNumber is the position in document order (starting at 0), not the number
				// attribute, which is kept only in StoryPageData.
				storyPageObject.PageNumber = storyPageCount;
				_storyPages.Add(storyPageObject);

				storyPageData = new StoryPageData();
				storyPageData.PageNum = pageNum;
				storyPageData.PageLayoutType = layoutType;
				storyPageData.PageXML = pageXMLItem; 

				_storyPagesData.Add(storyPageData);
				storyPageObject.SetStoryData(storyPageData);

				// Only a Page0 layout carries the logo and the first cell's gradient; they are
				// shown when that layout is the first page and destroyed on any later page.
				if (layoutType == "Page0")
				{
					dwLogoTrans = storyPageObject.transform.Find("DWLogo");
					gradientTrans = storyPageObject.GetCell(0).transform.Find("Gradient");

					// Don't show if its not the first page
					if (storyPageObject.PageNumber == 0)
					{
						dwLogoTrans.gameObject.SetActive(true);
						gradientTrans.gameObject.SetActive(true);
					}
					else
					{
						Destroy(dwLogoTrans.gameObject);
						Destroy(gradientTrans.gameObject);
					}
				}

				storyPageCount++;
			}

			// Restarting the hint timer keeps the swipe animation from playing while pages are
			// still loading.
			_swipeIdleCount = _swipeMaxIdle;
			StartCoroutine(LoadPages());
		}

		/// <summary>
		/// Starts the cell loading of each page in turn with short pauses between them and moves
		/// the loader bar by the share of pages started; with 4 pages it goes 0, 0.25, 0.5, 0.75,
		/// 1. Update, not this coroutine, decides when loading has finished.
		/// </summary>
		public IEnumerator LoadPages () {

			transform.Find("Loader").GetComponent<SB_Loader>().AnimatedPercentWait(0);
			yield return new WaitForSeconds(0.1f);
			for (int i = 0; i < _storyPages.Count; i++)
			{
				StoryPage spage = (StoryPage) _storyPages[i];
				spage.LoadAllCells ();
				yield return new WaitForSeconds(0.05f);
				Debug.LogError("LOAD PAGE ----------------------------------------------------------");
				_loadCount++;
				transform.Find("Loader").GetComponent<SB_Loader>().AnimatedPercentWait(_loadCount/(float)_storyPages.Count);
			}

			_swipeIdleCount = _swipeMaxIdle;
		}

		/// <summary>
		/// Deactivates every page so that ShowPage can activate only the incoming page and the one
		/// sliding out.
		/// </summary>
		private void ResetPages()
		{
			for (int i = 0; i < _storyPages.Count; i++)
			{
				StoryPage spage = (StoryPage) _storyPages[i];
				spage.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Shows page i zoomed out: it places the page off-screen at x = 1000 (forward) or -1000
		/// (backwards), tweens it to its zoomed-out scale and position, and slides the outgoing
		/// page off the other side. An index at or beyond the page count opens the complete popup
		/// instead.
		/// </summary>
		private void ShowPage(int i, bool backwards = false, bool restart = false)
		{
			Debug.LogWarning("*** (1) ShowPage "+i+", backwards: "+backwards+", restart: "+restart+", _currentStoryPageIndex: "+_currentStoryPageIndex+", _currentStoryCellIndex: "+_currentStoryCellIndex);

			_currentStoryPageIndex = i;
			// A negative index is clamped to the first page, but the bounds check below still uses
			// the unclamped i.
			if (_currentStoryPageIndex < 0)
			{
				_currentStoryPageIndex = 0;
			}

			Debug.LogWarning("*** (2) ShowPage "+i+", backwards: "+backwards+", restart: "+restart+", _currentStoryPageIndex: "+_currentStoryPageIndex+", _currentStoryCellIndex: "+_currentStoryCellIndex);
			if (i < _storyPages.Count)
			{
				_currentStoryPage = (StoryPage) _storyPages[_currentStoryPageIndex];

				_currentStoryCellIndex = -1;

				// Entering a page backwards sets the cell index to NumberOfCells; with 3 cells it
				// becomes 3, so the next OnPreviousCell lands on cell 2.
				if (backwards && !restart)
				{
					_currentStoryCellIndex = _currentStoryPage.NumberOfCells;
				}

				_initialZoomPause = INITIAL_ZOOM_TIME;
				ResetPages();

				_currentStoryPage.gameObject.SetActive(true);
				if (backwards)
				{
					_currentStoryPage.gameObject.transform.position = new Vector2(-1000, 0);
				}
				else
				{
					_currentStoryPage.gameObject.transform.position = new Vector2(1000, 0);
				}

				Debug.LogWarning("*** (3) ShowPage "+i+", backwards: "+backwards+", restart: "+restart+", _currentStoryPageIndex: "+_currentStoryPageIndex+", _currentStoryCellIndex: "+_currentStoryCellIndex);

				// On a restart the last page is the one on screen, so it is slid off to the right
				// while the first page comes in from the left.
				if (restart)
				{
					if (_storyPages.Count > 1)
					{
						_previousStoryPage = (StoryPage) _storyPages[_storyPages.Count - 1];
						_previousStoryPage.gameObject.SetActive(true);

						Vector3 targetPos = _previousStoryPage.transform.position;
						targetPos.x = 1000;

						SB_Tweener.TweenPosition(_previousStoryPage.gameObject, 0.8f, targetPos);
					}
				}
				else if (i > 0 && !backwards)
				{
					_previousStoryPage = (StoryPage) _storyPages[_currentStoryPageIndex - 1];
					_previousStoryPage.gameObject.SetActive(true);

					Vector3 targetPos = _previousStoryPage.transform.position;
					targetPos.x = -1000;
					SB_Tweener.TweenPosition(_previousStoryPage.gameObject, 0.8f, targetPos);
				}
				else if (backwards)
				{
					_previousStoryPage = (StoryPage) _storyPages[_currentStoryPageIndex + 1];
					_previousStoryPage.gameObject.SetActive(true);

					Vector3 targetPos = _previousStoryPage.transform.position;
					targetPos.x = 1000;
					SB_Tweener.TweenPosition(_previousStoryPage.gameObject, 0.8f, targetPos);
				}

				Debug.LogWarning("*** (4) ShowPage "+i+", backwards: "+backwards+", restart: "+restart+", _currentStoryPageIndex: "+_currentStoryPageIndex+", _currentStoryCellIndex: "+_currentStoryCellIndex);

				// The zoomed-out scale comes from SB_Utils.Resize fitted to 75% of the screen, and
				// the page is placed slightly below centre.
				_pageZoomedOutScale = SB_Utils.Resize(new Vector2(_currentStoryPage.Width, _currentStoryPage.Height), new Vector2(_screenWidth * _zoomedOutScale, _screenHeight * _zoomedOutScale));
				_pageZoomedOutVector = new Vector2(0, -20);

				_pageZoomedInVector = new Vector2(_screenWidth * _zoomedInScale, _screenHeight * _zoomedInScale);

				ResizePage(_pageZoomedOutScale, _pageZoomedOutVector, true);
			}
			else
			{
				ShowCompletePopup();
			}
			SetupPaginationButtons();
		}

		/// <summary>
		/// Plays the swipe hint animation again from frame 0.
		/// </summary>
		private void PlaySwipeAnim()
		{
			_swipeAnim.Play("anim");
			_swipeAnim.PlayFrom(0);
		}

		/// <summary>
		/// Either tweens the current page to the given scale and position over PAGE_TWEEN_DURATION
		/// or sets both at once.
		/// </summary>
		private void ResizePage(Vector2 scale, Vector2 position, bool useTween)
		{
			if (useTween)
			{
				SB_Tweener.TweenScale(_currentStoryPage.gameObject, PAGE_TWEEN_DURATION, scale);
				SB_Tweener.TweenPosition(_currentStoryPage.gameObject, PAGE_TWEEN_DURATION, position);
			}
			else
			{
				_currentStoryPage.transform.localScale = scale;
				_currentStoryPage.transform.position = position;
			}
		}

		/// <summary>
		/// Scales the current page so cell n fits the screen minus the borders, then moves the page
		/// so that cell sits at the origin. Example: a cell at local (100, 50) with a scale of (2,
		/// 2) moves the page to (-200, -100). The state stays zooming until the position tween
		/// completes.
		/// </summary>
		private void ZoomToCell(int n)
		{
			warn("ZoomToCell: "+n+", _currentStoryCellIndex: "+_currentStoryCellIndex+", _currentStoryPageIndex: "+_currentStoryPageIndex);

			_storyState = STATE_STORY_ZOOMING;

			StoryPageCell cell = _currentStoryPage.GetCell(n);

			if (cell != null)
			{
				Vector2 zoomScale = SB_Utils.Resize(new Vector2(cell.Width, cell.Height), new Vector2(_screenWidth - _borderX, _screenHeight - _borderY));

				// If this cell is masked, we need to use that areas rect's width/height instead as we're only wanting to zoom to the visible area..

				RectTransform rt = cell.GetComponent<RectTransform>();

				// Clipped/Masked?
				if (rt != null)
				{
					// When the cell has a RectTransform, its rect size is used instead of the
					// cell's Width and Height.
					zoomScale = SB_Utils.Resize(new Vector2(rt.rect.width, rt.rect.height), new Vector2(_screenWidth - _borderX, _screenHeight - _borderY));
				}
				SB_Tweener.TweenScale(_currentStoryPage.gameObject, PAGE_TWEEN_DURATION, zoomScale);

				Vector2 targetPos = new Vector2(cell.transform.localPosition.x * zoomScale.x, cell.transform.localPosition.y * zoomScale.y);
				warn("targetPos: "+targetPos);
				SB_Tweener.TweenPosition(_currentStoryPage.gameObject, PAGE_TWEEN_DURATION, new Vector2(-targetPos.x, -targetPos.y), OnCellTweenComplete);
			}
			else
			{
				error("ZoomToCell() - CELL WAS NULL!! Cell"+n);
			}

			warn("----------------------------------");
			// Writes the whole story as XML to the log after each zoom.
			warn (ToXML());
		}

		/// <summary>
		/// Runs when the zoom position tween ends: it stops the page sounds, plays the sound of the
		/// cell now shown and returns to idle so input is accepted again.
		/// </summary>
		private void OnCellTweenComplete(SB_TweenedItem obj)
		{
			_currentStoryPage.StopSounds();
			StoryPageCell cell = _currentStoryPage.GetCell(_currentStoryCellIndex);
			cell.PlaySoundEffect();
			_storyState = STATE_STORY_IDLE;
		}

		protected override void Update()
		{
			base.Update();

			// Nothing advances while the game is paused or a popup manager popup is open, so the
			// hint timer and the auto-advance pause both freeze.
			if (_userPausedGame || _popupManager.CurrentPopupObject != null)
				return;

			switch (_storyState)
			{
			case STATE_STORY_IDLE:

				UpdateIdle();

				bool skipUserInput = false;
				// While the page is zoomed out before its first cell, touch input is ignored and
				// the pause counts down; at or below zero, OnNextCell zooms to cell 0.
				if (_currentStoryCellIndex < 0)
				{
					skipUserInput = true;
					_initialZoomPause -= Time.deltaTime;
					if (_initialZoomPause < 0)
					{
						OnNextCell();
					}
				}

				if (!skipUserInput)
					CheckForUserInput();
				break;

			case STATE_STORY_ZOOMING:
				break;

			case STATE_STORY_LOADING:
				bool isDone = true;
				// _storyPages is null until SetupStory runs, so the loading state waits for the
				// XML. With an empty page list, isDone stays true and ShowPage(0) opens the
				// complete popup at once.
				if (_storyPages != null)
				{
					for (int i = 0; i < _storyPages.Count; i++)
					{
						StoryPage sp = (StoryPage) _storyPages [i];
						if (!sp.FinishedLoading ()) {
							isDone = false;
						}
					}

					if (isDone)
					{
						HideLoader();
						ShowPage (0, false, false);
						_swipeIdleCount = _swipeMaxIdle;
						_storyState = STATE_STORY_IDLE;
					}
				}
				break;
			}
		}

		private void HideLoader()
		{
			transform.Find ("Loader").gameObject.SetActive (false);
		}

		private void ResetIdle()
		{
			_swipeIdleCount = _swipeMaxIdle;
		}

		private void UpdateIdle()
		{
			_swipeIdleCount -= Time.deltaTime;
			if (_swipeIdleCount <= 0)
			{
				_swipeIdleCount = _swipeMaxIdle;
				PlaySwipeAnim();
			}
		}

		/// <summary>
		/// Only the horizontal distance between where a touch began and its last move decides the
		/// swipe; vertical motion is ignored.
		/// </summary>
		private void CheckForUserInput()
		{
			if (Input.touches.Length == 0)
				return;

			foreach (Touch t in Input.touches)
			{
				if (t.phase == TouchPhase.Began)
				{
					_mouseDownVector = t.position;
					_mouseUpVector = t.position;
				}

				if (t.phase == TouchPhase.Moved)
				{
					_mouseUpVector = t.position;
				}

				if (t.phase == TouchPhase.Ended)
				{
					// A finger moving right goes back a cell, and a finger moving left goes
					// forward; with down x = 300 and up x = 200 the difference is 100, which is
					// over 50, so it calls OnNextCell.
					if (_mouseDownVector.x - _mouseUpVector.x < -SWIPE_DIST)
					{
						LogButtonEvent("PreviousCellSwipe", null);
						OnPreviousCell();
					}
					else if (_mouseDownVector.x - _mouseUpVector.x > SWIPE_DIST)
					{
						LogButtonEvent("NextCellSwipe", null);
						OnNextCell();
					}
				}
			}
		}

		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);

			// The cell buttons do nothing while the page waits zoomed out before its first cell or
			// while a zoom or complete popup is in progress; the back button always works.
			bool noUserInput = false;
			if (_currentStoryCellIndex < 0)
			{
				noUserInput = true;
			}
			else if (_storyState != STATE_STORY_IDLE)
			{
				noUserInput = true;
			}

			if (eventType == "MouseUp")
			{
				switch (btn.name)
				{
				case "btn_next_cell":
					if (!noUserInput)
					{
						LogButtonEvent("NextCellButton", null);
						OnNextCell();
					}
					break;

				case "btn_previous_cell":
					if (!noUserInput)
					{
						LogButtonEvent("PreviousCellButton", null);
						OnPreviousCell();
					}
					break;

				case "ui_back_btn":
					LogButtonEvent("Back", null);
					BackPress();
					break;
				}

				// CONFIRM..
				if (btn.name == "ConfirmYesBtn")
				{
					// Back to editor and read again both restart at page 0 with restart set, so
					// the first page slides in from the left and the last page slides out to the
					// right.
					if (_completePopupState == COMPLETE_POPUP_STATE_BACK_TO_EDITOR)			// BACK TO EDITOR
					{
						_currentStoryCellIndex = -1;
						_currentStoryPageIndex = 0;
						ShowPage(_currentStoryPageIndex, true, true);
					}
					else if (_completePopupState == COMPLETE_POPUP_STATE_READ_AGAIN)		// READ AGAIN
					{
						_currentStoryCellIndex = -1;
						_currentStoryPageIndex = 0;
						ShowPage(_currentStoryPageIndex, true, true);
					}
					else if (_completePopupState == COMPLETE_POPUP_STATE_NEXT_CHAPTER)		// NEXT CHAPTER
					{
						NextChapter();
					}
					else if (_completePopupState == COMPLETE_POPUP_STATE_DOWNLOAD_NEXT_CHAPTER || _completePopupState == COMPLETE_POPUP_STATE_BUY_NEXT_CHAPTER)	// BUY NEXT PACK IN SHOP
					{
						ShowShopGating();
					}

					// Logged before CloseCompletePopup because closing resets _completePopupState
					// to -1, which would leave no option to log.
					LogStoryCompleteEvent(_completePopupState, true);
					CloseCompletePopup();
				}
				else if (btn.name == "ConfirmNoBtn")
				{
					LogStoryCompleteEvent(_completePopupState, false);
					CloseCompletePopup();
					BackPress();
				}
			}
		}

		/// <summary>
		/// Maps a complete popup state to an option name and logs it with a Yes or No choice under
		/// the event name for the story kind; an unknown state such as -1 logs nothing.
		/// </summary>
		private void LogStoryCompleteEvent(int popupState, bool choice)
		{
			string choiceValue = "No";
			if (choice)
			{
				choiceValue = "Yes";
			}

			string storyCompleteOption = string.Empty;
			switch (popupState)
			{
			case COMPLETE_POPUP_STATE_BACK_TO_EDITOR:
				storyCompleteOption = "BackToEditor";
				break;

			case COMPLETE_POPUP_STATE_READ_AGAIN:
				storyCompleteOption = "ReadAgain";
				break;

			case COMPLETE_POPUP_STATE_NEXT_CHAPTER:
				storyCompleteOption = "ReadNextChapter";
				break;

			case COMPLETE_POPUP_STATE_DOWNLOAD_NEXT_CHAPTER:
				storyCompleteOption = "DownloadNextChapter";
				break;

			case COMPLETE_POPUP_STATE_BUY_NEXT_CHAPTER:
				storyCompleteOption = "BuyNextChapter";
				break;
			}

			if (storyCompleteOption.Length > 0)
			{
				Dictionary<string, string> parms = new Dictionary<string, string>{{"Option", storyCompleteOption}, {"Choice", choiceValue}};
				if (IsUserStory())
				{
					if (_preview)
					{
						LogSceneEvent("Preview_Popup_UserStoryComplete", parms);
					}
					else
					{
						LogSceneEvent("Popup_UserStoryComplete", parms);
					}
				}
				else
				{
					LogSceneEvent("Popup_SBStoryComplete_"+GetStoryID(), parms);
				}
			}
		}

		/// <summary>
		/// In preview the reader returns to the creator's page menu at once; otherwise it plays the
		/// outro before loading the story pick menu.
		/// </summary>
		private void BackPress()
		{
			if (_preview)
			{
				LoadScene("StoryCreator_PickPageMenu", null, true);
			}
			else
			{
				PlayOutroAndLoad("StoryReader_PickStoryMenu", "Outro", null);
			}
		}

		private void NextChapter()
		{
			// GetStoryID strips the slash, and the next ID gets one back before the file lookup,
			// matching the form stored in StoryID.
			string storyID = "/"+StoryManager.instance.GetNextStoryID(GetStoryID());

			FileInfo xmlFile = StoryManager.instance.GetStoryXMLByID(storyID);
			// The reader settings are reset and filled with the next chapter, then this same scene
			// is reloaded to read it from the start.
			GameConfig.STORY_READER_SETTINGS.Reset();
			GameConfig.STORY_READER_SETTINGS.StoryID = storyID;
			GameConfig.STORY_READER_SETTINGS.StoryFile = xmlFile.FullName;

			error("NextChapter() nextStoryID: "+storyID+", xmlFile: "+xmlFile);
			LoadScene("StoryReader", null, true);

		}

		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
			base.HandleOnPopupEvent (popup, eventType);

			switch (eventType)
			{
			// On gating success the popup's data names the destination; for the shop, the current
			// scene is removed from history before loading, and any other destination opens the
			// parents area.
			case "gatingSuccess":

				string destinationType = _popupManager.CurrentPopupScript.vo.data as string;

				if (destinationType == "ShopScene_Menu")
				{
					LogSceneEvent("Shop");

					KeyValueObject kvo = new KeyValueObject();
					kvo.SetKeyValue("MenuDeeplinkToPage", _shopMenuDeeplinkToPage);

					SB_SceneHistory.instance.RemoveLastItem();
					LoadScene("ShopScene_Menu", kvo, true);
				}
				else
				{
					LoadParentsArea();
				}
				break;
			}
		}

		private void SetupPaginationButtons()
		{
			_btnNextCell.SetActive(false);
			_btnPrevCell.SetActive(false);

			// Previous is offered from the second page on; next is shown in every case by the
			// final line, whatever the check above decides.
			if (_currentStoryPageIndex >= 1)
			{
				_btnPrevCell.SetActive(true);
			}

			if ( (_currentStoryPageIndex < this.StoryXMLNumberOfPages() -1) || (_currentStoryPage != null && _currentStoryCellIndex < _currentStoryPage.NumberOfCells - 1))
			{
				_btnNextCell.SetActive(true);
			}

			// Always show..
			_btnNextCell.SetActive(true);
		}

		/// <summary>
		/// Steps forward: the next cell on this page if there is one, otherwise the next page
		/// zoomed out, otherwise the complete popup. Example: with 3 cells and the index at 2, the
		/// increment gives 3, which is not below 3, so the next page is shown if one exists.
		/// </summary>
		private void OnNextCell()
		{
			Debug.LogWarning("******* OnNextCell()");
			ResetIdle();
			if (_currentStoryPage == null)
			{
				return;
			}
			if (_storyState != STATE_STORY_IDLE)
			{
				return;
			}
			_currentStoryPage.StopSounds();

			_currentStoryCellIndex++;

			Debug.LogWarning("OnNextCell() _currentStoryCellIndex: "+_currentStoryCellIndex+", _currentStoryPage.NumberOfCells: "+_currentStoryPage.NumberOfCells+", _currentStoryPageIndex: "+_currentStoryPageIndex);
			if (_currentStoryCellIndex < _currentStoryPage.NumberOfCells)
			{
				warn("..ZoomToCell("+_currentStoryCellIndex+")");
				ZoomToCell(_currentStoryCellIndex);
			}
			else if (_currentStoryPageIndex < _storyPages.Count - 1)
			{
				_currentStoryPageIndex++;

				Debug.LogError("NEXT");

				warn("..ShowPage("+_currentStoryPageIndex+")");
				ShowPage(_currentStoryPageIndex);
			}
			else
			{
				warn("FINISHED???!?!");
				Debug.LogError("END");


				// DONT ALLOW ANY FURTHER FORWARD MOTION
				_currentStoryCellIndex = _currentStoryPage.NumberOfCells-1;

				ShowCompletePopup();
			}

			SetupPaginationButtons();
		}

		/// <summary>
		/// Steps back one cell; leaving cell 0 shows the previous page entered backwards. On the
		/// first page the index stays at -1, and since the auto-advance pause has already run below
		/// zero, the next idle Update calls OnNextCell and zooms back to cell 0.
		/// </summary>
		private void OnPreviousCell()
		{
			ResetIdle();
			if (_currentStoryPage == null)
			{
				return;
			}
			if (_storyState != STATE_STORY_IDLE)
			{
				return;
			}
			_currentStoryPage.StopSounds();

			_currentStoryCellIndex--;

			warn("OnPreviousCell() _currentStoryCellIndex: "+_currentStoryCellIndex);

			if (_currentStoryCellIndex >= 0)
			{
				ZoomToCell(_currentStoryCellIndex);
			}
			else if (_currentStoryCellIndex == -1)
			{
				if (_currentStoryPageIndex > 0)
				{
					_currentStoryPageIndex--;
					ShowPage(_currentStoryPageIndex, true);
				}
			}
			else if (_currentStoryPageIndex > 0)
			{
				_currentStoryPageIndex--;
				ShowPage(_currentStoryPageIndex, true);
			}

			SetupPaginationButtons();
		}

		protected virtual void OnParentsButton()
		{
			ShowPopup(SB_Popups.PopupID.STORY_READER_PARENTS);
		}

		/// <summary>
		/// Builds the story XML by joining each page's data XML inside a story element, in page
		/// order.
		/// </summary>
		public string ToXML()
		{
			string xmlStringValue = "\n\t\t\t<story>";

			foreach (StoryPage storyPage in _storyPages)
			{
				xmlStringValue += storyPage.Data().ToXML();
			}

			xmlStringValue += "\n\t\t\t</story>";

			return xmlStringValue;
		}

		private bool IsUserStory()
		{
			warn("GameConfig.STORY_READER_SETTINGS: "+GameConfig.STORY_READER_SETTINGS);
			string storyID = GameConfig.STORY_READER_SETTINGS.StoryID;
			return StoryManager.instance.IsUserStory(storyID);
		}

		/// <summary>
		/// Treats the story as the final chapter when its ID contains the configured final chapter
		/// name; without a config it returns false.
		/// </summary>
		private bool IsFinalChapter()
		{
			string storyID = GameConfig.STORY_READER_SETTINGS.StoryID;
			StoryConfig conf = StoryManager.instance.GetStoryConfig(storyID);
			if (conf == null)
			{
				return false;
			}

			error("-----------------------");
			error("storyID: "+storyID);
			error("storyConfig: "+conf);
			error("previous story id: "+StoryManager.instance.GetPreviousStoryID(GetStoryID()));
			error("next story id: "+StoryManager.instance.GetNextStoryID(GetStoryID()));
			error("-----------------------");

			if (storyID.IndexOf(conf.FinalChapterName) > -1)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Opens the confirm popup with a text and a pending choice: read again by default, back to
		/// editor in preview, and for a built-in story that is not the final chapter, next chapter
		/// when its file exists, download when the next pack is purchased, or buy when it is only
		/// enabled.
		/// </summary>
		private void ShowCompletePopup()
		{
			if (IsUserStory())
			{
				if (_preview)
				{
					LogSceneEvent("Preview_UserStoryComplete");
				}
				else
				{
					LogSceneEvent("UserStoryComplete");
				}
			}
			else
			{
				LogSceneEvent("SBStoryComplete_"+GetStoryID());
			}
			_storyState = STATE_STORY_COMPLETE;

			_completePopupState = COMPLETE_POPUP_STATE_READ_AGAIN;
			string completePopupText =  SB_Utils.GetNodeValueFromConfigXML("config/copy/story_reader/text","read_again","id");
			if (!IsUserStory())
			{
				completePopupText =  SB_Utils.GetNodeValueFromConfigXML("config/copy/story_reader/text","read_again_premade_comics","id");
			}

			completePopupText = SB_Utils.SanitizeString(completePopupText);

			// If in Comic editor, show the back to editor option.
			if (_preview)
			{
				_completePopupState = COMPLETE_POPUP_STATE_BACK_TO_EDITOR;
			}
			else if (!IsUserStory())
			{
				error("ShowCompletePopup() IsFinalChapter: "+IsFinalChapter());

				// Only show next chapter or buy/download if not final chapter
				if (!IsFinalChapter())
				{
					string storyID = GameConfig.STORY_READER_SETTINGS.StoryID;
					error("storyID: "+storyID);
					int underscoreIndex = storyID.IndexOf("_");
					// The chapter number is read from the ID after the first underscore, so
					// "/story_2" gives 2; Int32.Parse throws if no number follows it.
					int currentChapterNum = Int32.Parse(storyID.Substring(underscoreIndex+1));
					error("currentChapterNum: "+currentChapterNum);

					string nextStoryId = StoryManager.instance.GetNextStoryID(storyID.Replace("/",string.Empty));
					error("nextStoryId: "+nextStoryId);

					FileInfo xmlFile = StoryManager.instance.GetStoryXMLByID(nextStoryId);
					bool scenePackHasAvailability = false;
					// The next chapter's pack SKU is "pack" plus the next number, so chapter 2
					// checks "pack3".
					string scenePackSku = "pack"+(currentChapterNum+1);
					error("**** Checking for availability of "+scenePackSku);

					SB_IAPItem iap = SB_IAPManager.instance.GetIAPItemWithSku(scenePackSku);
					if (iap != null)
					{
						error("**** IAP found for pack '"+scenePackSku+"', iap.availableInStore: "+iap.availableInStore+", enabled: "+iap.enabled+", iap.purchased: "+iap.purchased);
						if (iap.purchased || iap.enabled)
						{
							scenePackHasAvailability = true;
						}
					}
					else
					{
						error("**** IAP not found for pack '"+scenePackSku+"'");
					}

					// A local file for the next chapter wins over any store state; without it, the
					// store item decides between download and buy, and if it is missing or neither
					// purchased nor enabled the choice stays read again.
					if (xmlFile != null)
					{
						error("------END 1");
						completePopupText =  SB_Utils.GetNodeValueFromConfigXML("config/copy/story_reader/text","next_chapter","id");
						_completePopupState = COMPLETE_POPUP_STATE_NEXT_CHAPTER;
					}
					else if (xmlFile == null && scenePackHasAvailability)
					{
						if (iap.purchased)
						{
							error("------END 2a");
                            completePopupText = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_reader/text","download_next_chapter","id");
							_completePopupState = COMPLETE_POPUP_STATE_DOWNLOAD_NEXT_CHAPTER;
							_shopMenuDeeplinkToPage = 0; // Comics pack is on first page of the Creator Packs
						}
						else
						{
							error("------END 2b");
							completePopupText = SB_Utils.GetNodeValueFromConfigXML("config/copy/story_reader/text","buy_next_chapter","id");
							_completePopupState = COMPLETE_POPUP_STATE_BUY_NEXT_CHAPTER;
							_shopMenuDeeplinkToPage = 0; // Comics pack is on first page of the Creator Packs
						}
					}
					else
					{
						error("------END 3");
					}
				}
			}

			Text confirmPopupText = transform.Find ("ConfirmPopup/PopupHolder/Text").GetComponent<Text>();
			confirmPopupText.text = completePopupText;

			// Other scene buttons are disabled while the popup is open, and the popup's own yes
			// and no buttons are turned on explicitly.
			PopupIsOpen(true);

			Animator anim = transform.Find("ConfirmPopup").gameObject.GetComponent<Animator>();

			SB_Button yesBtn = transform.Find("ConfirmPopup/PopupHolder/ConfirmYesBtn").gameObject.GetComponent<SB_Button>();
			SB_Button noBtn = transform.Find("ConfirmPopup/PopupHolder/ConfirmNoBtn").gameObject.GetComponent<SB_Button>();

			yesBtn.enabled = true;
			yesBtn.isActive = true;

			noBtn.enabled = true;
			noBtn.isActive = true;

			anim.Play("AnimOn");
		}

		/// <summary>
		/// Returns the state to idle, hides the popup, clears the pending choice and turns the
		/// scene buttons back on.
		/// </summary>
		private void CloseCompletePopup()
		{
			_storyState = STATE_STORY_IDLE;

			Animator anim = transform.Find("ConfirmPopup").gameObject.GetComponent<Animator>();
			anim.Play("AnimOff");
			_completePopupState = -1;
			PopupIsOpen(false);
		}

		private void PopupIsOpen( bool isOpen )
		{
			ButtonsEnabled(!isOpen);
			if (_uiControls != null)
				_uiControls.ButtonsEnabled(!isOpen);
		}

		/// <summary>
		/// Every scene change through this method first ends the timed scene event started in
		/// Start.
		/// </summary>
		public override void LoadScene(string nextSceneToLoad, KeyValueObject nextSceneConfig = null, bool immediate = false)
		{
			TimedSceneEvent(false);

			base.LoadScene(nextSceneToLoad, nextSceneConfig, immediate);
		}

		/// <summary>
		/// Destroys the page objects this scene created and drops its references to them before the
		/// base cleanup.
		/// </summary>
		protected override void OnDestroy()
		{
			_storyXML = null;

			if (_storyPages != null)
			{
				for (int i = 0; i < _storyPages.Count; i++)
				{
					StoryPage page = (StoryPage) _storyPages[i];
					Destroy (page.gameObject);
					_storyPages[i] = null;
				}
				_storyPages.Clear();
				_storyPages = null;
			}

			if (_storyPagesData != null)
			{
				_storyPagesData.Clear();
				_storyPagesData = null;
			}

			_currentStoryPage = null;
			_previousStoryPage = null;

			if (_preloadCellItemXMLNodes != null)
			{
				_preloadCellItemXMLNodes.Clear();
				_preloadCellItemXMLNodes = null;
			}

			_currentCellItemXML = null;
			_swipeAnim = null;
			_btnNextCell = null;
			_btnPrevCell = null;

			if (_loadingList != null)
			{
				_loadingList.Clear();
				_loadingList = null;
			}

			if (_loadingPageList != null)
			{
				_loadingPageList.Clear();
				_loadingPageList = null;
			}

			base.OnDestroy();
		}
	}
}
