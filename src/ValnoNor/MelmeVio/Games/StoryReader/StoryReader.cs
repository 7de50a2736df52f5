/*
 * Reads a story XML file named in the game config through a coroutine, builds one inactive layout
 * prefab per story/page node, then shows page 0 and fills each page's cells the first time that
 * page is shown. Cell items load one at a time from a queue: LoadNextCellContent takes the head,
 * fetches it from monster-creation files or the pack manager, AddSprite places it, and the
 * finishing step calls LoadNextCellContent again until the queue is empty. Swipes and buttons step
 * a cell index through the current page, zooming onto each cell and playing its sound, and move to
 * the next or previous page at either end. A countdown replays a swipe hint animation whenever no
 * navigation happens for a while.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;

using UnityEngine;

using ValnoNor.Scenes;
using ValnoNor.MelmeVio.Games.Story;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.Controls;
using ValnoNor.Popups;
using ValnoNor.CALVOZO;
using ValnoNor.Tweening;
using ValnoNor.Utils;
using System;

namespace ValnoNor.MelmeVio.Games.StoryReader
{
	public class StoryReader : StoryReaderBase 
	{
		// private vars
		private const int 	STATE_STORY_IDLE 			= 0;

		/// <summary>
		/// Only STATE_STORY_IDLE exists and nothing in this class changes the state, so Update
		/// always runs the idle countdown and touch handling.
		/// </summary>
		private int 		_storyState 				= STATE_STORY_IDLE;

		private XmlDocument _storyXML 					= null;

		/// <summary>
		/// _storyPages and _storyPagesData are parallel lists in document order: entry i of each
		/// belongs to the same page node.
		/// </summary>
		private ArrayList 	_storyPages 				= null;
		private ArrayList 	_storyPagesData 			= null;
		private int 		_currentStoryPageIndex 		= -1;
		/// <summary>
		/// -1 means the page is shown zoomed out with no cell selected; 0 to NumberOfCells - 1
		/// means zoomed onto that cell.
		/// </summary>
		private int			_currentStoryCellIndex 		= -1;
		private StoryPage 	_currentStoryPage 			= null;
		private StoryPage 	_previousStoryPage 			= null;
		private Vector2 	_pageZoomedOutScale;
		private Vector2 	_pageZoomedOutVector;
		/// <summary>
		/// Fraction of the screen size the page is fitted into when zoomed out.
		/// </summary>
		private float 		_zoomedOutScale 			= 0.75f;
		private Vector2 	_pageZoomedInVector;
		private float 		_zoomedInScale 				= 1.0f;
		private const float PAGE_TWEEN_DURATION 		= 0.3f;
		/// <summary>
		/// Queue of cell item nodes for the page being filled; LoadNextCellContent removes the head
		/// each step.
		/// </summary>
		private ArrayList 	_preloadCellItemXMLNodes 	= null;
		/// <summary>
		/// The item AddSprite is placing; it reads its cell id, size, position, rotation and scale
		/// from this node.
		/// </summary>
		private XmlNode 	_currentCellItemXML 		= null;
		/// <summary>
		/// The page whose cells the queue fills; it can differ from _currentStoryPage once the user
		/// has moved on while items are still loading.
		/// </summary>
		private StoryPage 	_cellItemsStoryPage 		= null;

		private float 		_screenWidth;
		private float 		_screenHeight;

		private bool 		_mouseDown 					= false;
		private Vector2 	_mouseDownVector;
		private Vector2 	_mouseUpVector;
		/// <summary>
		/// Horizontal distance, in touch position units, a finger must travel between press and
		/// release to count as a swipe.
		/// </summary>
		private const int   SWIPE_DIST 					= 50;

		/* animations */
		protected float _swipeIdleCount = 10;
		/// <summary>
		/// _swipeIdleCount counts down by frame time from this many seconds; reaching zero plays
		/// the swipe hint and resets it to this value.
		/// </summary>
		protected float _swipeMaxIdle = 10;
		tk2dSpriteAnimator 	_swipeAnim 					= null;

		/* pagination */
		GameObject _btnNextCell             = null;
		/// <summary>
		/// Both pagination buttons are hidden on every SetupPaginationButtons call, but
		/// OnBtnHandler still handles their names.
		/// </summary>
		GameObject _btnPrevCell             = null;


		/////////////////////////////////////////////////////////////////////////////////
		//
		// @desc: constructor
		//
		/////////////////////////////////////////////////////////////////////////////////
		public StoryReader() {
		}

		/// <summary>
		/// base.Start runs first; the three Find calls need children named SwipeAnim, btn_next_cell
		/// and btn_previous_cell, or the chained calls throw.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			_swipeAnim 									= transform.Find("SwipeAnim").GetComponent<tk2dSpriteAnimator> ();
			_btnNextCell 								= transform.Find ("btn_next_cell").gameObject;
			_btnPrevCell 								= transform.Find ("btn_previous_cell").gameObject;

			// Needs both button fields assigned, so it must come after the Finds above.
			SetupPaginationButtons ();
		}

		/// <summary>
		/// On a first call _storyXML is still null, so only an empty StoryFile path stops loading;
		/// the page-count check only applies once a document is already loaded.
		/// </summary>
		protected override void Init ()
		{
			
			if ((GameConfig.STORY_READER_SETTINGS.StoryFile.Length == 0) || ((_storyXML != null) && StoryXMLNumberOfPages () == 0)) {
				error ("NO PAGES!!!!");
				return;
			} else {
				// Loading is asynchronous; SetupStory only runs once the coroutine has read the
				// file.
				StartCoroutine (LoadStoryXML());
			}
		}

		
		private IEnumerator LoadStoryXML()
		{	
			string url 									= "file:///" +  GameConfig.STORY_READER_SETTINGS.StoryFile;
			
			Debug.LogError("----> LoadDataXML " + url);
			WWW www										= new WWW(url);
			// Suspends the coroutine until the request finishes.
			yield return www;
			
			// Text of 16 characters or fewer counts as a failure, so no story is set up and no
			// page is ever shown.
			if (www.error == null && www.text.Length > 16){
				StringReader stringReader				= new StringReader(www.text);
				// Drops the first character of the text, so the XML given to LoadXml starts at the
				// second character of the file.
				stringReader.Read(); 
				
				_storyXML 								= new XmlDocument();
				_storyXML.LoadXml(stringReader.ReadToEnd());
				
				// Also stored in the global reader settings, alongside this class's own copy.
				GameConfig.STORY_READER_SETTINGS.StoryXML = _storyXML;

				// setup story from xml data
				SetupStory ();
			}else{
				Debug.LogError("----> ERROR: " + www.error);
			}
			
			www.Dispose();
			www = null;
			
			StopCoroutine (LoadStoryXML());

		}
		
		
		/////////////////////////////////////////////////////////////////////////////////
		//
		// @desc: get the total number of pages from the XML
		//
		/////////////////////////////////////////////////////////////////////////////////
		private int StoryXMLNumberOfPages() {
			// Before the file has loaded there are no pages.
			if (_storyXML == null) {
				return 0;
			}
			
			// Counts only page elements directly under the root story element.
			XmlNodeList pageNodeList = _storyXML.SelectNodes ("story/page");
			return pageNodeList.Count;
		}
		
		
		
		private void SetupStory()
		{
			warn ("SetupStory() StoryXMLNumberOfPages: " + StoryXMLNumberOfPages ());

			// Screen size comes from the camera extents passed through SB_Utils.ZoomPoint;
			// ShowPage and ZoomToCell fit pages and cells to these values.
			_screenWidth 				= tk2dCamera.Instance.ScreenExtents.size.x;
			_screenHeight 				= tk2dCamera.Instance.ScreenExtents.size.y;
			_screenWidth 				= SB_Utils.ZoomPoint(_screenWidth);
			_screenHeight 				= SB_Utils.ZoomPoint(_screenHeight);
			
			// arraylist to hold all StoryPage vars;
			_storyPages 				= new ArrayList ();
			_storyPagesData 			= new ArrayList ();

			// story pages
			Transform storyPages 		= transform.Find ("StoryPages");

			// loop through story pages
			int storyPageCount 			= 0;
			// Nodes come in document order, and a page's place in _storyPages is that order, not
			// its number attribute.
			XmlNodeList nodesPages 		= _storyXML.SelectNodes ("story/page");

			foreach( XmlElement pageXMLItem in nodesPages) {
				/*--------------*/
				// 		node 
				/*--------------*/
				int pageNum 			= int.Parse (pageXMLItem.GetAttribute ("number"));
				string layoutType 		= pageXMLItem.GetAttribute ("layoutType");		
				
				warn ("pageXMLItem found! pageNum: " + pageNum + ", layoutType: " + layoutType);
				
				/*-------------*/
				//		layout 
				/*-------------*/
				string path 			= "Prefabs/StoryPageLayouts/" + layoutType;
				// layoutType names a prefab under Resources/Prefabs/StoryPageLayouts; if none
				// exists Resources.Load returns null and Instantiate throws.
				GameObject layoutPrefab = Resources.Load (path, typeof(GameObject)) as GameObject;
				GameObject layoutObj 	= Instantiate (layoutPrefab) as GameObject;
				layoutObj.transform.SetParent (storyPages);
				// Every page starts hidden; ShowPage activates the ones in view.
				layoutObj.SetActive (false);
				
				// get storyPage component
				StoryPage storyPageComponent 			= layoutObj.GetComponent<StoryPage> ();
				// PageNumber is the zero-based position, e.g. the third page node gets 2 whatever
				// its number attribute says.
				storyPageComponent.PageNumber 			= storyPageCount;
				_storyPages.Add(storyPageComponent);
				
				// setup storypageData for lazy-loading
				StoryPageData storyPageData 			= new StoryPageData ();
				storyPageData.PageNum 					= pageNum;
				storyPageData.PageLayoutType 			= layoutType;
				storyPageData.PageXML 					= pageXMLItem;
				_storyPagesData.Add(storyPageData);
				
				// custom setup for Page0
				if(layoutType == "Page0") {
					Transform logoPart 					= storyPageComponent.transform.Find ("DWLogo");
					Transform gradientPart 				= storyPageComponent.GetCell (0).transform.Find ("Gradient");
					
					// we're showing first page at start
					if(storyPageComponent.PageNumber == 0) {
						logoPart.gameObject.SetActive (true);
						gradientPart.gameObject.SetActive (true);
					}else{
						// not viewing first page, so remove logo and gradient part
						GameObject.Destroy (logoPart.gameObject);
						GameObject.Destroy (gradientPart.gameObject);
					}
				}
				
				storyPageCount++;
			}
			
			// show first page
			ShowPage (0);

			// Zero makes the next UpdateIdle play the swipe hint straight away.
			_swipeIdleCount = 0;
			
		}
		
		/////
		// 
		// @desc: load all assets of a page into its cells
		// 
		/////
		private void SetupCells(StoryPageData storyPageData) {
			// The flag is set before any loading, so each page's cells are queued at most once
			// even if the page is shown again while its items are still loading.
			if (storyPageData.CellItemsLoaded) {
				return;
			}
			
			storyPageData.CellItemsLoaded = true;
			
			warn ("************************************************");
			warn ("LOAD ASSETS INTO CELLS!!!!!!!!!");
			warn (GameConfig.STORY_READER_SETTINGS.CurrentPageData.ToString());
			warn ("----");
			warn (storyPageData.ToString());
			warn ("************************************************");
			
			// With no page node nothing is queued, but the flag stays set, so this page is never
			// tried again.
			if (storyPageData.PageXML == null) {
				return;
			}

			// create an ordered list of items to add in order so that the self-voicing is right
			_preloadCellItemXMLNodes = new ArrayList();

			
			/*--------------*/
			// 		node 
			/*--------------*/
			foreach(XmlNode cellNode in storyPageData.PageXML)
			{
				string cellName = cellNode.Attributes.GetNamedItem ("name").Value;
				warn ("cellName: " + cellName);
				
				XmlNodeList cellAssets = cellNode.ChildNodes;
				foreach(XmlNode cellAssetNode in cellAssets) {
					_preloadCellItemXMLNodes.Add(cellAssetNode);
				}
			}

			// do recursive asset loading per cell item
			// when each is done, it loads the next....
			_cellItemsStoryPage = _currentStoryPage;
			// Starts the chain; each item's loader calls LoadNextCellContent again when it is
			// done.
			LoadNextCellContent ();
		}


		/// <summary>
		/// When the queue is empty nothing is started, which ends the chain.
		/// </summary>
		private void LoadNextCellContent() {
			
			warn ("LoadNextCellContent() num items remaining: " + _preloadCellItemXMLNodes.Count);
			if (_preloadCellItemXMLNodes.Count > 0) {
				// Takes the head of the queue and removes it, so items load strictly in queue
				// order.
				_currentCellItemXML 			 					= (XmlNode)_preloadCellItemXMLNodes [0];
				_preloadCellItemXMLNodes.RemoveAt (0);
					
				/* ------------------------------------------------------------------------
				 * 																		CELL
				 * 				<cell type="MonsterMakerCreations">FrontPage/DemUpperBits.png</cell>
				 *	<size width="540" height="540"/>
				 *	<position x="0" y="-30" z="-1"/>
				 *	<scale x="1.4" y="1.4" z="1.4"/>
				 *	<rotation x="0" y="0" z="-15.5"/>
				 * ------------------------------------------------------------------------ */
				string type 										= _currentCellItemXML.SelectSingleNode("type").InnerText;
				// Each item must have a type child and an asset child with a file attribute, or
				// SelectSingleNode returns null and this line throws.
				string file 										= _currentCellItemXML.SelectSingleNode("asset").Attributes.GetNamedItem("file").Value;

				string debugInfo 									= "\n\t\ttype: " + type;
				debugInfo 											+= "\n\t\tfile: " + file;
				
				warn ("-------------------------");
				warn ("SPRITE DETAILS: " + debugInfo);
				warn ("-------------------------");
				
				// The "type" text must exactly match a MelmeVioAssetType name, or Enum.Parse throws
				// and the rest of the queue never loads.
				MelmeVioAssetType assetType 							= (MelmeVioAssetType)System.Enum.Parse(typeof(MelmeVioAssetType), type);
				
				// MonsterMakerCreations items are matched against local monster folders in this
				// call; every other type is requested from MelmeVioPackManager with a callback.
				switch(assetType) {
				case MelmeVioAssetType.MonsterMakerCreations:
					// LoadMonsterMakerCreationItem calls LoadNextCellContent itself when it ends,
					// so the chain goes on inside this call.
					LoadMonsterMakerCreationItem(file);
					break;
				default:
					// prep for CreationItem. The answer may come after another page has started a
					// chain of its own, so it first puts back this chain's queue, item and page.
					ArrayList itemQueue 								= _preloadCellItemXMLNodes;
					XmlNode itemXML 									= _currentCellItemXML;
					StoryPage itemPage 									= _cellItemsStoryPage;
					MelmeVioPackManager.instance.GetPackAsset(assetType, file, contentList => {
						_preloadCellItemXMLNodes 						= itemQueue;
						_currentCellItemXML 							= itemXML;
						_cellItemsStoryPage 							= itemPage;
						OnGetPackAsset(contentList);
					});
					break;
				}
			}
		}
		
		/// <summary>
		/// Only the first asset in the list is used; an empty list logs an error and skips the
		/// item, and the chain still moves on.
		/// </summary>
		private void OnGetPackAsset(List<MelmeVioPackAsset> contentList) {
			warn ("OnGetPackAsset() contentList.Count: " + contentList.Count);
			 
			if(contentList.Count > 0) {
				MelmeVioPackAsset packAsset 				= contentList[0];
				
				AddSprite(packAsset);
				
			}else{
				error ("Could not find asset in MelmeVioPackManager!");
			}
			
			LoadNextCellContent ();
		}
		
		/// <summary>
		/// Scans every monster folder, takes only the first PNG of each, and uses the first one
		/// whose full path contains file; e.g. file "abc/x.png" matches a PNG at ".../abc/x.png".
		/// </summary>
		private void LoadMonsterMakerCreationItem(string file) {
			
			warn("LoadMonsterMakerCreationItem file: " + file);
			
			// just load all monster creation items by name
			MonsterManager.instance.SanitizeFolders ();			
			foreach (string folderName in MonsterManager.instance.MonstersContentFolders) {
				string monsterID 						= MonsterManager.instance.GetMonsterID (folderName);
				
				// find png
				ArrayList pngFiles 						= MonsterManager.instance.GetMonsterPNGs (folderName);
				if (pngFiles.Count > 0) {
					
					FileInfo pngFile 					= (FileInfo)pngFiles[0];
					// Backslashes become forward slashes so a file value written with "/" also
					// matches paths that use "\".
					string fullName 					= pngFile.FullName.Replace ("\\", "/");
					
					// A substring test, so file may be any part of the path, not only its name.
					if (fullName.IndexOf (file) > -1) {
						warn ("\t\tFOUND MONSTER CREATION PNG!!! pngFile.FullName: " + pngFile.FullName);
						
						MelmeVioPackAsset packAsset 		= new MelmeVioPackAsset ();
						// The asset carries the folder's monster id and the file value from the
						// XML, not the found path.
						packAsset.id 					= monsterID;
						packAsset.type 					= MelmeVioAssetType.MonsterMakerCreations;
						packAsset.assetName 			= file;
						AddSprite(packAsset);
						
						// Stops at the first match; when no folder matches, nothing is added for
						// this item but the chain still continues below.
						break;
					}
				}
			}

			LoadNextCellContent ();
		}
		
		private void AddSprite(MelmeVioPackAsset packAsset) {
			
			// The "cell" text is a cell id that must exist on _cellItemsStoryPage, the page whose
			// SetupCells queued this item.
			string cellId 									= _currentCellItemXML.SelectSingleNode("cell").InnerText;
			
			// Speech bubbles also need a text child with size, sizeMin, sizeMax and colour
			// attributes; a missing or non-integer size throws.
			if (packAsset.type == MelmeVioAssetType.SpeechBubble) {
				packAsset.bodyText = _currentCellItemXML.SelectSingleNode ("text").InnerText;
				packAsset.BodyFontSize = int.Parse (_currentCellItemXML.SelectSingleNode ("text").Attributes.GetNamedItem ("size").Value);
				packAsset.BodyFontMinSize = int.Parse (_currentCellItemXML.SelectSingleNode ("text").Attributes.GetNamedItem ("sizeMin").Value);
				packAsset.BodyFontMaxSize = int.Parse (_currentCellItemXML.SelectSingleNode ("text").Attributes.GetNamedItem ("sizeMax").Value);
				packAsset.BodyFontColourHex = _currentCellItemXML.SelectSingleNode ("text").Attributes.GetNamedItem ("colour").Value;
				
				error ("FOUND TEXT!!! " + packAsset.bodyText);
			}
			
			/* ------------------------------------------------------------------------
			 * 																		CELL
			 * 				<cell type="MonsterMakerCreations">FrontPage/DemUpperBits.png</cell>
			 *	<size width="540" height="540"/>
			 *	<position x="0" y="-30" z="-1"/>
			 *	<scale x="1.4" y="1.4" z="1.4"/>
			 *	<rotation x="0" y="0" z="-15.5"/>
			 * ------------------------------------------------------------------------ */
			CALVOZOCanvasSprite assetSprite 				= AddAssetToCell(packAsset, cellId);

			// type and file are read again here only for the log below.
			string type 									= _currentCellItemXML.SelectSingleNode("type").InnerText;
			string file 									= _currentCellItemXML.SelectSingleNode("asset").Attributes.GetNamedItem("file").Value;

			// Parsed with the invariant culture so values like "1.4" read the same under any
			// device locale; a missing size, position, rotation or scale node throws.
			float size_width 								= float.Parse(_currentCellItemXML.SelectSingleNode("size").Attributes.GetNamedItem ("width").Value, CultureInfo.InvariantCulture);
			float size_height 								= float.Parse(_currentCellItemXML.SelectSingleNode("size").Attributes.GetNamedItem ("height").Value, CultureInfo.InvariantCulture);

			float pos_x 									= float.Parse(_currentCellItemXML.SelectSingleNode("position").Attributes.GetNamedItem ("x").Value, CultureInfo.InvariantCulture);
			float pos_y 									= float.Parse(_currentCellItemXML.SelectSingleNode("position").Attributes.GetNamedItem ("y").Value, CultureInfo.InvariantCulture);

			// Only z is read from rotation; the z values of position and scale are ignored.
			float rot_z 									= float.Parse(_currentCellItemXML.SelectSingleNode("rotation").Attributes.GetNamedItem ("z").Value, CultureInfo.InvariantCulture);
			
			float scale_x 									= float.Parse(_currentCellItemXML.SelectSingleNode("scale").Attributes.GetNamedItem ("x").Value, CultureInfo.InvariantCulture);
			float scale_y 									= float.Parse(_currentCellItemXML.SelectSingleNode("scale").Attributes.GetNamedItem ("y").Value, CultureInfo.InvariantCulture);

			string debugInfo 								= "\n\t\ttype: " + type;
			debugInfo 										+= "\n\t\tfile: " + file;
			debugInfo 										+= "\n\t\twidth: " + size_width + ", height: " + size_height;
			debugInfo 										+= "\n\t\tx: " + pos_x + ", y: " + pos_y;
			debugInfo 										+= "\n\t\trot: " + rot_z;
			debugInfo 										+= "\n\t\tscaleX: " + scale_x + ", scaleY: " + scale_y;
			debugInfo 										+= "\n\t\tscaleY: " + scale_y;

			warn ("-------------------------");
			warn ("SPRITE DETAILS: " + debugInfo);
			warn ("-------------------------");

			// Layout from the XML is applied after the sprite has been added to its cell.
			assetSprite.Width 								= size_width;
			assetSprite.Height 								= size_height;

			assetSprite.Position 							= new Vector2 (pos_x, pos_y);
			assetSprite.Rotation 							= rot_z;
			assetSprite.Scale 								= new Vector2 (scale_x, scale_y);

			// Sound effect assets are still added to the cell, but their sprite object is hidden.
			if (packAsset.type == MelmeVioAssetType.SoundEffect) {
				assetSprite.gameObject.SetActive (false);
			}
			
		}

		/// <summary>
		/// Looks the cell up by id on _cellItemsStoryPage, the page being filled.
		/// </summary>
		private CALVOZOCanvasSprite AddAssetToCell(MelmeVioPackAsset assetData, string cellId) {
			
			StoryPageCell cell											= _cellItemsStoryPage.GetCell (cellId);
			return cell.AddAsset (assetData, true);
		}
		
		/// <summary>
		/// Unlike the id overload, looks the cell up by index on _currentStoryPage, the page on
		/// screen.
		/// </summary>
		private CALVOZOCanvasSprite AddAssetToCell(MelmeVioPackAsset assetData, int n) {
			
			StoryPageCell cell											= _currentStoryPage.GetCell (n);
			return cell.AddAsset (assetData, true);
		}
		
		/// <summary>
		/// Hides every page; ShowPage then activates only the current page and, when there is one,
		/// the page before it.
		/// </summary>
		private void ResetPages() {
			
			// hide all pages
			for (int i = 0; i < _storyPages.Count; i++) {
				StoryPage page 									= (StoryPage)_storyPages[i];
				page.gameObject.SetActive (false);
			}
		}
		
		/// <summary>
		/// A negative index is shown as page 0, e.g. ShowPage(-1) reshows the first page; an index
		/// at or past the page count only stores the index and hides the buttons.
		/// </summary>
		private void ShowPage(int i, bool tweenToFullscreen=false) {

			_currentStoryPageIndex 							= i;

			if (_currentStoryPageIndex < 0) {
				_currentStoryPageIndex								= 0;
			}
			
			if (i < _storyPages.Count) {
				_currentStoryPage 								= (StoryPage)_storyPages[_currentStoryPageIndex];
				// Each shown page starts zoomed out with no cell selected.
				_currentStoryCellIndex							= -1;
				
				ResetPages ();
				
				// new page, or back
				_currentStoryPage.gameObject.SetActive (true);
				// The page before is kept active and tweened to x = -1000 over 0.8 seconds,
				// sliding it off to the left; it stays active until the next ResetPages.
				if(i > 0) {
					_previousStoryPage 							= (StoryPage)_storyPages[_currentStoryPageIndex - 1];
					_previousStoryPage.gameObject.SetActive (true);
					
					Vector3 newPos 								= _previousStoryPage.transform.position;
					newPos.x 									= -1000;
					
					SB_Tweener.TweenPosition(_previousStoryPage.gameObject, 0.8f, newPos, null);
				}
				
				/* adjust page to be fullscreen or zoomedOut based for back/forward */		
				_pageZoomedOutScale								= SB_Utils.Resize(new Vector2(_currentStoryPage.Width, _currentStoryPage.Height), new Vector2(_screenWidth * _zoomedOutScale, _screenHeight * _zoomedOutScale));
				// Zoomed-out state is the page's size passed to SB_Utils.Resize with 75% of the
				// screen size, placed at (0, -20).
				_pageZoomedOutVector							= new Vector2 (0, -20);
				_pageZoomedInVector								= new Vector2 (_screenWidth * _zoomedInScale, _screenHeight * _zoomedInScale);
				
				// Going back tweens into the zoomed-out view; going forward sets it at once.
				// SetupCells then fills the page's cells once.
				ResizePage(_pageZoomedOutScale, _pageZoomedOutVector, tweenToFullscreen);

				// setup cells
				SetupCells(_storyPagesData[_currentStoryPageIndex] as StoryPageData);
				
			} else {
				// finished
			}

			SetupPaginationButtons ();
		}

		/// <summary>
		/// Restarts the clip at frame 0 so a repeat hint plays from its start.
		/// </summary>
		private void PlaySwipeAnim() {
			_swipeAnim.Play("anim");
			_swipeAnim.PlayFrom (0); 
		}

		/// <summary>
		/// Tweens scale and position over PAGE_TWEEN_DURATION (0.3 s), or sets them immediately
		/// when useTween is false.
		/// </summary>
		private void ResizePage(Vector2 scale, Vector2 position, bool useTween) {
			if (useTween) {
				SB_Tweener.TweenScale (_currentStoryPage.gameObject, PAGE_TWEEN_DURATION, scale, null);
				SB_Tweener.TweenPosition (_currentStoryPage.gameObject, PAGE_TWEEN_DURATION, position, null);
			} else {
				_currentStoryPage.transform.localScale 		= scale;
				_currentStoryPage.transform.position 		= position;
			}
			
		}
		
		/// <summary>
		/// Scales the whole page so the cell fills the screen, using the RectTransform's rect size
		/// when there is one instead of the cell's Width and Height.
		/// </summary>
		private void ZoomToCell(int n) {
			
			warn ("ZoomToCell: " + n + ", _currentStoryCellIndex: "  + _currentStoryCellIndex + ", _currentStoryPageIndex: " + _currentStoryPageIndex);
			
			StoryPageCell cell								= _currentStoryPage.GetCell (n);
			
			if (cell != null) {
				Vector2 scale 								= SB_Utils.Resize(new Vector2(cell.Width, cell.Height), new Vector2(_screenWidth, _screenHeight));
				RectTransform rt 							= cell.GetComponent<RectTransform> ();
				if (rt != null) {
					scale 									= SB_Utils.Resize(new Vector2(rt.rect.width, rt.rect.height), new Vector2(_screenWidth, _screenHeight));
				}
				
				SB_Tweener.TweenScale (_currentStoryPage.gameObject, PAGE_TWEEN_DURATION, scale, null);
				
				// The cell's local position times the new scale, negated below, moves that point
				// onto the origin; e.g. a cell at (100, 50) with scale (2, 2) sends the page to
				// (-200, -100).
				Vector2 position 							= new Vector2 (cell.transform.localPosition.x * scale.x, cell.transform.localPosition.y * scale.y);
				warn ("targetPos: " + position);
				
				// OnCellTweenComplete runs when the move ends and plays the cell's sound.
				SB_Tweener.TweenPosition(_currentStoryPage.gameObject, PAGE_TWEEN_DURATION, -position, OnCellTweenComplete);
				
			}else{
				error ("ZoomToCell() - CELL WAS NULL!! Cell" + n);
			}
			
			warn ("----------------------------------");
			// Logs the whole story as XML on every zoom.
			warn (ToXML());
		}
		
		/// <summary>
		/// Stops every sound on the page, then plays the sound of the cell that
		/// _currentStoryCellIndex names when the tween ends, not necessarily the cell the zoom was
		/// started for.
		/// </summary>
		private void OnCellTweenComplete(SB_TweenedItem obj) {
			// find sounds and play accordingly
			_currentStoryPage.StopSounds();
			StoryPageCell cell 								= _currentStoryPage.GetCell (_currentStoryCellIndex);
			cell.PlaySoundEffect ();
		}
		



		protected override void Update()
		{
			// base.Update runs before the reader's own idle and input handling each frame.
			base.Update ();

			switch(_storyState){
			case STATE_STORY_IDLE:				
				UpdateIdle();
				CheckForUserInput ();
				break;
			default:
				break;
			}

		}
		
		/* ---------------------------------------------------
		 * 
		 * 		IDLE 
		 * 
		------------------------------------------------------ */

		private void ResetIdle() {
			// Any navigation restarts the full countdown, so the hint only plays after a full idle
			// period.
			_swipeIdleCount = _swipeMaxIdle;
		}

		private void UpdateIdle(){
			// With a maximum of 10, about ten seconds without navigation plays the hint once and
			// starts the countdown again.
			_swipeIdleCount -= Time.deltaTime;
			if(_swipeIdleCount <= 0){

				_swipeIdleCount 							= _swipeMaxIdle;
				PlaySwipeAnim ();
			}
		}

		private void CheckForUserInput() {
			// Only touches are read; without a touch, mouse input does nothing here.
			if (Input.touches.Length == 0)
				return;
			
			// All touches share one start and end vector: Began records both, Moved updates the
			// end, Ended judges the swipe.
			foreach (Touch t in Input.touches)
			{
				if(t.phase == TouchPhase.Began) {
					_mouseDownVector 						= t.position;
					_mouseUpVector 							= t.position;
				}
				if(t.phase == TouchPhase.Moved) {
					_mouseUpVector 							= t.position;
				}
				// Ending 50 or more units right of the start goes back, 50 or more to the left
				// goes forward; e.g. press at x 300 and release at x 200 gives 100, so the next
				// cell is shown, while shorter moves do nothing.
				if (t.phase == TouchPhase.Ended) {
					// calculate swipe direction
					// left
					if ((_mouseDownVector.x - _mouseUpVector.x) < -SWIPE_DIST) {
						LogButtonEvent("PreviousCellSwipe"); 
						OnPreviousCell ();
					} else if ((_mouseDownVector.x - _mouseUpVector.x) > SWIPE_DIST) {
						LogButtonEvent("NextCellSwipe"); 
						OnNextCell ();
					}
				}
			}
		}

		/////////////////////////////////////////////////////////////////////////////////
		//
		// @desc: button handler override, so we can track
		//
		/////////////////////////////////////////////////////////////////////////////////
		protected override void OnBtnHandler(SB_Button btn, string eventType){
			// The base handler runs first; only MouseUp events navigate, chosen by the button's
			// object name, and ui_parents_area_btn does nothing here.
			base.OnBtnHandler(btn, eventType);
			
			if(eventType == "MouseUp") {
				switch(btn.name){
				case "btn_next_cell":
					LogButtonEvent("NextCellButton"); 
					OnNextCell ();
					break;
				case "btn_previous_cell":
					OnPreviousCell ();
					LogButtonEvent("PreviousCellButton"); 
					break;

				case "ui_parents_area_btn":
					break;
				}
			}
		}
		
		/* ---------------------------------------------------
		 * 
		 * 		PAGINATION 
		 * 
		------------------------------------------------------ */

		private void SetupPaginationButtons() {
			// Hides both buttons on every call, so navigation works through swipes.
			_btnNextCell.SetActive (false);
			_btnPrevCell.SetActive (false);
		}
		
		/// <summary>
		/// Steps to the next cell; past the last cell it shows the next page, zoomed out at index
		/// -1; e.g. a 3-cell page goes -1, 0, 1, 2, then to the next page.
		/// </summary>
		private void OnNextCell() {
			ResetIdle ();

			// Before the story has loaded there is no page, so only the idle countdown is reset.
			if (_currentStoryPage == null) {
				return;
			}
			
			// Sounds stop before moving so a cell's sound never carries on into the next view.
			_currentStoryPage.StopSounds ();
			_currentStoryCellIndex++;

			warn ("OnNextCell() _currentStoryCellIndex: " + _currentStoryCellIndex + ", _currentStoryPage.NumberOfCells: " + _currentStoryPage.NumberOfCells + ", _currentStoryPageIndex: " + _currentStoryPageIndex);
			if (_currentStoryCellIndex < _currentStoryPage.NumberOfCells) {
				warn ("..ZoomToCell(" + _currentStoryCellIndex + ")");
				ZoomToCell (_currentStoryCellIndex);
			}else if (_currentStoryPageIndex < _storyPages.Count - 1) {
				_currentStoryPageIndex++;
				
				warn ("..ShowPage(" + _currentStoryPageIndex + ")");
				// Forward page changes set the zoomed-out view at once, without a tween.
				ShowPage (_currentStoryPageIndex);
			}else{
				warn ("FINISHED???!?!");
				// On the last cell of the last page the index is put back to the last cell, so
				// more forward swipes stay there.
				_currentStoryCellIndex 					= _currentStoryPage.NumberOfCells - 1;
			}

			SetupPaginationButtons ();
		}
		
		/// <summary>
		/// From cell k &gt; 0 it zooms to k - 1, from 0 to -1 it tweens back to the zoomed-out
		/// page, and from -1 it shows the previous page zoomed out; on page 0 that reshows page 0,
		/// because ShowPage clamps -1 to 0.
		/// </summary>
		private void OnPreviousCell() {
			ResetIdle ();

			if (_currentStoryPage == null) {
				return;
			}
			
			_currentStoryPage.StopSounds ();
			_currentStoryCellIndex--;
			warn ("OnPreviousCell() _currentStoryCellIndex: " + _currentStoryCellIndex);
			
			if (_currentStoryCellIndex >= 0) {
				ZoomToCell (_currentStoryCellIndex);
			}else if (_currentStoryCellIndex == -1) {
				ResizePage (_pageZoomedOutScale, _pageZoomedOutVector, true);
			}else{
				_currentStoryPageIndex--;
				ShowPage (_currentStoryPageIndex, true);
			}

			SetupPaginationButtons ();
		}

		
		/* ---------------------------------------------------
		 * 
		 * 		POPUP
		 * 
		------------------------------------------------------ */
		protected virtual void OnParentsButton() {
			ShowPopup(StoryReaderBase.SB_Popups.PopupID.STORY_READER_PARENTS, null);
		}

		//////////////////////////////
		// 	
		//		USER GENERATED STORY
		//
		//////////////////////////

		public string ToXML(){
			// Wraps each page's Data().ToXML() in a story element, in the order pages appear in
			// _storyPages.
			string xml 								= "\n\t\t\t<story>";

			foreach(StoryPage sp in _storyPages){
				xml 								+= sp.Data().ToXML();
			}		
			xml 									+= "\n\t\t\t</story>";

			return xml;
		}
		
		//////////////////////////////
		// 	
		//		DB CLEANUP  
		//
		//////////////////////////
		protected override void OnDestroy() {
			// Destroys each page object this class instantiated, clears and nulls its lists and
			// references, then calls the base OnDestroy.
			_storyXML 									= null;
			
			if (_storyPages != null) {
				// destroy story pages
				for (int i = 0; i < _storyPages.Count; i++) {
					StoryPage page 						= (StoryPage)_storyPages [i];
					GameObject.Destroy (page.gameObject);
					_storyPages [i] = null;
				}
				
				_storyPages.Clear ();
				_storyPages 							= null;
			}
			
			if (_storyPagesData != null) {
				_storyPagesData.Clear ();
				_storyPagesData 						= null;
			}
			
			_currentStoryPage 							= null;
			_previousStoryPage 							= null;
			
			if (_preloadCellItemXMLNodes != null) {
				_preloadCellItemXMLNodes.Clear ();
				_preloadCellItemXMLNodes 				= null;
			}
			
			_currentCellItemXML 						= null;
			_cellItemsStoryPage 						= null;
			
			_swipeAnim 									= null;
			_btnNextCell 								= null;
			_btnPrevCell 								= null;
			
			// most important, call super so all components get destroyed appropriately!
			base.OnDestroy();
		}

	}
}
