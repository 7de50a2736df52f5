/*
 * Lays menu items out on horizontally swipeable pages and turns mouse or touch input into page
 * changes and item taps. AddPageSet splits each item list into grid-sized pages tagged with a
 * page-set ID. ResetToPage places pages left of, at, or right of the menu's position. LateUpdate
 * reads the pointer each frame to drag the current page with its neighbours, detect taps on items
 * or arrows, and play an eased snap toward the centre. SnapBack, ArrowMove and DoInitialAnim only
 * set up _currentPage and the shared snap fields (_snapStartX, _snapEndX, _snapStartTime,
 * _snapping), and LateUpdate animates them. Pips follow every SetCurrentPage call, and arrows
 * reappear when a snap ends.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ValnoNor.Cam;
using ValnoNor.Sound;




namespace ValnoNor.UI.SwipeMenu
{
    public class SwipeMenu : MonoBehaviour
    {
        /// <summary>
        /// Raised on release when the press began on an enabled item and ended on the same item
        /// within TAP_SENSITIVITY seconds and TAP_DIST units.
        /// </summary>
        public System.Action<SwipeMenuItem> OnHandleTap;
        /// <summary>
        /// Receives the pageSetID of the new current page whenever SetCurrentPage moves into a
        /// different set.
        /// </summary>
        public System.Action<int> OnPageSetChanged;
        /// <summary>
        /// Sound channel passed to SB_SoundManager for the tap sound and the page-change sound.
        /// </summary>
        public const int BTN_SOUND_CHANNEL = 7;

        private const float MIN_SNAP_DIST = 5f; // only try to snap back if we've moved far enough for it to matter.
        /// <summary>
        /// Total length in seconds of the eased snap. LateUpdate divides elapsed time by half of
        /// it, so each easing half lasts 0.1 s.
        /// </summary>
        private const float SNAP_SPEED = 0.2f;
        private const float SWIPE_SENSITIVITY = 100f; // how fast a swipe makes us switch pages
        /// <summary>
        /// Number of recent pointer positions kept. SnapBack measures a swipe from the oldest of
        /// them.
        /// </summary>
        private const int DRAGLIST_LENGTH = 30;
        private const float DECEL = 10f;
        /// <summary>
        /// Longest time in seconds between press and release that still counts as an item tap.
        /// </summary>
        private const float TAP_SENSITIVITY = 1f;
        /// <summary>
        /// Largest pointer travel in world units between press and release for an item tap or an
        /// arrow press.
        /// </summary>
        private const float TAP_DIST = 10f;
        /// <summary>
        /// Seconds that input stays blocked after Paused is cleared.
        /// </summary>
        private const float MAX_UNPUASE_DELAY = 0.5f;



        /// <summary>
        /// Tint applied to the template pip, every cloned pip, and the Colour sprite of both
        /// arrows.
        /// </summary>
        public Color PipColour = new Color(0f, 0f, 0f);
        private float _screenWidth,_screenHeight; // world-space width and height of the screen
        private float _screenSwapExtent; // how far to move before we decide to switch pages or snap back
        private float _defaultZoom, _zoomFactor; // so we can make sure we're positioning correctly if the camera zooms

        /// <summary>
        /// Pages in display order. Each set's pages are contiguous, and a set added with an
        /// explicit ID is inserted before the first page with a higher ID.
        /// </summary>
        private ArrayList _pages = new ArrayList();
        /// <summary>
        /// Next auto-assigned page-set ID. Only AddPageSet calls without an explicit ID advance it.
        /// </summary>
        private int _pageSets;
        /// <summary>
        /// World position of this menu, where the current page rests when settled.
        /// </summary>
        private Vector2 _centre = new Vector2(0,0);
        private int _currentPage;
        private bool _mouseDown;
        private bool _snapping;
        
        private ArrayList _dragPositions = new ArrayList(); // x positions over the last several frames, used to calculate velocity

        private float _snapStartX,_snapEndX;
        private float _snapStartTime;
        private Vector3 _initialDragPos;
        private Vector3 _currentDragPos;
        private Vector3 _lastDragPos;
        private float _startTapTime;
        private SwipeMenuItem _tapItem;
        private Vector2 _tapStartPos;
        private int _arrowDirection; // switch to a page 0: none 1: next -1: previous

        /// <summary>
        /// While true, LateUpdate handles no input or animation and keeps unpauseDelay topped up at
        /// its maximum.
        /// </summary>
        public bool Paused;
        private float unpauseDelay;


        private bool _enabled = true; // disable if a popup comes up, etc
        private ArrayList _pips = new ArrayList();
        /// <summary>
        /// Horizontal world spacing between neighbouring pips.
        /// </summary>
        private float _pipGap = 10f;
        private GameObject _nextArrow, _prevArrow;
        /// <summary>
        /// Set by ArrowMove and cleared by ShowArrows. While set, presses, releases and drags are
        /// ignored, but the snap started by the arrow still plays.
        /// </summary>
        private bool _arrowPress;
        /// <summary>
        /// True while the DoInitialAnim slide is playing. It overrides input handling in
        /// LateUpdate.
        /// </summary>
        private bool _initialAnim;

        /// <summary>
        /// Returns null instead of throwing when the index is outside the list or the list has been
        /// cleared.
        /// </summary>
        public SwipeMenuPage CurrentPage
        {
            get
            {
                if(_pages != null && _currentPage > -1 && _currentPage < _pages.Count)
                {
                    SwipeMenuPage page = (SwipeMenuPage)_pages[_currentPage];
                    return page;
                }
                else
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Needs child objects SwipeMenuPip/On, NextArrow and PrevArrow. The screen size is
        /// computed first so SetExtents derives the swap extent from the zoom-adjusted width.
        /// </summary>
        void Start()
        {
            tk2dBaseSprite pipbg = transform.Find("SwipeMenuPip/On").gameObject.GetComponent<tk2dBaseSprite>();
            pipbg.color = PipColour;

            SetScreenSize();
           
            
            SetExtents();
            SetupArrows();
        
            
        }
        /// <summary>
        /// Width goes through ZoomPoint but height stays unscaled. The swap extent is 30% of the
        /// scaled width, so a width of 800 gives 240.
        /// </summary>
        public void SetScreenSize()
        {
            _screenWidth = ZoomPoint(tk2dCamera.Instance.ScreenExtents.size.x); // scale these bad boys up as we're resetting the zoom on the camera so the active screen is bigger
            _screenHeight = (tk2dCamera.Instance.ScreenExtents.size.y);


            _screenSwapExtent = 0.3f * _screenWidth;
        }
        /// <summary>
        /// Fills in the screen size only if it has not been computed yet. It always re-reads the
        /// centre from the transform, so calling ResetToPage after moving the menu object
        /// re-centres the pages.
        /// </summary>
        void SetExtents()
        {
            if (_screenWidth == 0)
            {
                _screenWidth = ZoomPoint(tk2dCamera.Instance.ScreenExtents.size.x); // scale these bad boys up as we're resetting the zoom on the camera so the active screen is bigger
                _screenHeight = (tk2dCamera.Instance.ScreenExtents.size.y);
            }
            _screenSwapExtent = 0.3f * _screenWidth;
            _centre = new Vector2(transform.position.x, transform.position.y);
        }
        /// <summary>
        /// Caches the default zoom and the camera's zoom factor whenever either cached value is
        /// zero. Then it scales pt by defaultZoom / zoomFactor, so default 1 and factor 0.5 double
        /// the width. A non-positive default zoom leaves pt unchanged.
        /// </summary>
        private float ZoomPoint(float pt)
        {
            Debug.LogError("CAMERA ZOOMS "+_defaultZoom+" "+_zoomFactor);
            if (_defaultZoom == 0 || _zoomFactor == 0)
            {
                _defaultZoom = SB_GameCamera.defaultZoom;
                _zoomFactor = tk2dCamera.Instance.ZoomFactor;
            }
            if (_defaultZoom > 0)
            {
                return pt * (_defaultZoom / _zoomFactor);
            }
            return pt;
        }






        /// <summary>
        /// Clones the SwipeMenuPage child for every grid.x × grid.y items, so both grid components
        /// must be at least 1 because pageMax is used with %. Items are placed row by row from the
        /// top-left of a grid centred on world x = 0, y = 0. For example, grid 3×2 with gaps 10×12
        /// starts at (-10, 6), and item 4 falls at column 1, row 1, which is (0, -6). Each item's
        /// index is reset to its position in this list. Every call ends on page 0, even with an
        /// empty list.
        /// </summary>
        public void AddPageSet(ArrayList items,Vector2 grid,Vector2 gaps,int pageSetID = -1)
        {
            int pageMax = (int)grid.x * (int)grid.y;

            SwipeMenuPage page = null;

            float spos_x = -grid.x * gaps.x / 2 + gaps.x / 2;
            float spos_y = +grid.y * gaps.y / 2 - gaps.y / 2;
            int insertIndex = -1;
            // With an explicit ID, new pages go in front of the first page whose set ID is
            // greater, keeping sets in ascending order. If no set ID is greater, insertIndex stays
            // -1 and the pages are appended.
            if (pageSetID >= 0)
            {
                for (int i = 0; i < _pages.Count; i++)
                {
                    SwipeMenuPage ct_page = (SwipeMenuPage)_pages[i];
                    if(ct_page.pageSetID > pageSetID)
                    {
                        insertIndex = i;
                        break;
                    }
                }
            }



            for (int i = 0;i < items.Count;i +=1)
            {
                if(i%pageMax == 0)
                {
                    page = ((GameObject)GameObject.Instantiate(transform.Find("SwipeMenuPage").gameObject)).GetComponent<SwipeMenuPage>();
                    if(insertIndex >= 0)
                    {
                        _pages.Insert(insertIndex,page);
                        // Advancing the index keeps later pages of this set after the earlier
                        // ones.
                        insertIndex ++;
                    }
                    else
                    {
                        _pages.Add(page);
                    }
                    
                    page.gridMax = new Vector2(grid.x,grid.y);
                    page.gridGaps = new Vector2(gaps.x,gaps.y);
                    // Auto-assigned sets take the running counter. It is only advanced after all
                    // pages of the set are built, so every page of the set shares one ID.
                    if (pageSetID < 0)
                    {
                        page.pageSetID = _pageSets;
                    }
                    else
                    {
                        page.pageSetID = pageSetID;
                    }
                    page.gameObject.transform.SetParent(transform.Find("Pages").gameObject.transform);
                }
                SwipeMenuItem mitem = (SwipeMenuItem)items[i];
                mitem.index = i;
                // Positions are set in world space after reparenting. ResetToPage then moves each
                // page, carrying its items with it.
                mitem.gameObject.transform.SetParent(page.transform);
                int x = (int)(i%grid.x); // layout grid is portrait, so we move across 1st then down
                int y = (int)((i%pageMax)/grid.x);
                mitem.gameObject.transform.position = new Vector2(spos_x + x*gaps.x,spos_y - y*gaps.y);
                page.AddMenuItem(mitem);
            }
            ResetToPage(0);
            SetupPips();
            if(pageSetID < 0)
            {
            
                _pageSets ++;
            }
            ShowArrows();
        }
        /// <summary>
        /// Runs only on page 0 with at least two pages. It puts the first page one screen right of
        /// centre and eases it over one second to half a screen left of centre, which brings page 1
        /// partly into view. LateUpdate then hands over to a normal snap back to centre. The arrows
        /// stay hidden until that snap ends.
        /// </summary>
        public void DoInitialAnim()
        {

            if(_currentPage == 0 && _pages.Count > 1)
            {
                _initialAnim = true;
                SetPagePosition((_centre.x + _screenWidth));
                _snapStartTime = Time.time;
                _snapStartX = _centre.x + _screenWidth;
                _snapEndX = (_centre.x - _screenWidth / 2f);
        
            }
            HideArrows();
        }
        /// <summary>
        /// Destroys every page, and through SwipeMenuPage.OnDestroy the items still listed on it.
        /// Pips, _currentPage and _pageSets are left as they are.
        /// </summary>
        public void ClearMenu()
        {
            while (_pages.Count > 0)
            {
                SwipeMenuPage page = (SwipeMenuPage)_pages[0];
                _pages.Remove(page);
                
                GameObject.Destroy(page.gameObject);
            }
        }
        /// <summary>
        /// Stepping i back after each removal stops the scan from skipping the page that shifts
        /// into the emptied slot.
        /// </summary>
        private void DeletePageSet(int pageSetID)
        {
            for (int i = 0; i < _pages.Count; i +=1)
            {

                SwipeMenuPage page = (SwipeMenuPage)_pages[i];
                if(page.pageSetID == pageSetID)
                {
                    _pages.Remove(page);
                    GameObject.Destroy(page.gameObject);
                    i -= 1;
                }
            }
        }
        /// <summary>
        /// Rebuilds the whole page set that held mitem. It takes mitem off its page, pulls the
        /// set's remaining items out, deletes the set's pages, and re-adds the items under the same
        /// set ID so they reflow and are renumbered. If mitem is on no page, pageSet stays -1 and
        /// no page matches it in the later loops.
        /// </summary>
        public void DeleteItem(SwipeMenuItem mitem)
        {
            int pageSet = -1;
            Vector2 grid = new Vector2();
            Vector2 gaps = new Vector2();
            ArrayList pageSetItems = new ArrayList();

            for(int i =0;i < _pages.Count;i += 1)
            {
                SwipeMenuPage page = (SwipeMenuPage)_pages[i];
                for(int j = 0; j < page.NumItems();j += 1)
                {
                    SwipeMenuItem item = page.GetMenuItemAt(j);
                    if(item == mitem)
                    {
                        pageSet = page.pageSetID;
                        grid = new Vector2(page.gridMax.x,page.gridMax.y);
                        gaps = new Vector2(page.gridGaps.x,page.gridGaps.y);
                        page.RemoveMenuItem(item);
                        GameObject.Destroy(item);
                    }
                }
            }
            for(int i =0;i < _pages.Count;i += 1)
            {
                SwipeMenuPage page = (SwipeMenuPage)_pages[i];
                if(page.pageSetID == pageSet)
                {
                    for(int j = 0; j < page.NumItems();j += 1)
                    {
                        SwipeMenuItem item = page.GetMenuItemAt(j);
                        page.RemoveMenuItem(item);
                        // Reparenting the items to the menu keeps them alive when their old pages
                        // are destroyed. In Unity, destroying a GameObject also destroys its
                        // children.
                        item.transform.SetParent(transform);
                        pageSetItems.Add(item);
                        // RemoveMenuItem shifts the next item into slot j, so j is stepped back to
                        // read that slot again.
                        j -= 1;
                    }
                }
            }
            // Rebuilding the set resets to page 0, so the old page number is stored and restored
            // after, or the last page left if the set has lost the page it was.
            int oldPage = _currentPage;
            DeletePageSet(pageSet);
            AddPageSet(pageSetItems,grid,gaps,pageSet);
            ResetToPage(Math.Min(oldPage, _pages.Count - 1));
            ShowArrows();
        }


        /// <summary>
        /// Only NextArrow is checked. PrevArrow is used alongside it whenever this returns true.
        /// </summary>
        private bool UseArrows()
        {
            if (_nextArrow != null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Tints both arrows and starts them hidden. ShowArrows reveals them once pages exist or a
        /// snap ends.
        /// </summary>
        private void SetupArrows()
        {
            _nextArrow = transform.Find("NextArrow").gameObject;
            _prevArrow = transform.Find("PrevArrow").gameObject;
            if(UseArrows())
            {
                tk2dBaseSprite arw = _nextArrow.transform.Find("Colour").gameObject.GetComponent<tk2dBaseSprite>();
                arw.color = PipColour;
                arw = _prevArrow.transform.Find("Colour").gameObject.GetComponent<tk2dBaseSprite>();
                arw.color = PipColour;
                HideArrows();
            }
        }
        /// <summary>
        /// The previous arrow shows only past page 0, and the next arrow only before the last page,
        /// so with a single page both stay hidden. Clearing _arrowPress here re-enables input after
        /// an arrow-started snap.
        /// </summary>
        private void ShowArrows()
        {
            if(UseArrows())
            {
                if (_currentPage > 0)
                {
                    _prevArrow.SetActive(true);
                }
                else
                {
                    _prevArrow.SetActive(false);
                }
                if (_currentPage < _pages.Count - 1)
                {
                    _nextArrow.SetActive(true);
                }
                else
                {
                    _nextArrow.SetActive(false);
                }
                _arrowPress = false;
            }
        }
        private void HideArrows()
        {
            if(UseArrows())
            {
                _prevArrow.SetActive(false);
                _nextArrow.SetActive(false);
            }
        }
        /// <summary>
        /// Clones the SwipeMenuPip template until there is one pip per page and destroys extras
        /// from the front. It then lays the pips out under the Pips child, centred on world x = 0,
        /// at the Pips object's height. For example, three pips with gap 10 sit at x = -10, 0 and
        /// 10.
        /// </summary>
        private void SetupPips()
        {
            while(_pips.Count < _pages.Count)
            {
                GameObject pip = (GameObject)GameObject.Instantiate(transform.Find("SwipeMenuPip").gameObject);
                tk2dBaseSprite pipbg = pip.transform.Find("On").gameObject.GetComponent<tk2dBaseSprite>();
                pipbg.color = PipColour;
                _pips.Add(pip);
            }
            while(_pips.Count > _pages.Count)
            {
                GameObject pip = (GameObject)_pips[0];
                _pips.Remove(pip);
                GameObject.Destroy(pip);
            }
            float cpos_x = -_pips.Count * _pipGap / 2 + _pipGap / 2;
            for(int i = 0; i < _pips.Count;i += 1)
            {
                GameObject pip = (GameObject)_pips[i];
                pip.transform.SetParent(transform.Find("Pips").gameObject.transform);
                pip.transform.position = new Vector2(cpos_x + i * _pipGap,transform.Find("Pips").gameObject.transform.position.y);

            }

            SetCurrentPip();
        }
        /// <summary>
        /// The current page's pip shows only its Off child. Every other pip has both On and Off
        /// active.
        /// </summary>
        private void SetCurrentPip()
        {
            for(int i = 0; i < _pips.Count; i += 1)
            {
                GameObject pip = (GameObject)_pips[i];
                if(i == _currentPage)
                {
                    pip.transform.Find("On").gameObject.SetActive(false);
                    pip.transform.Find("Off").gameObject.SetActive(true);
                }
                else
                {
                    pip.transform.Find("On").gameObject.SetActive(true);
                    pip.transform.Find("Off").gameObject.SetActive(true);
                }
            }
        }


        /// <summary>
        /// Reads the set ID of the page being left before switching so the test below can compare
        /// old and new sets. An out-of-range old index counts as set -1.
        /// </summary>
        private void SetCurrentPage(int pnum)
        {
            int previousPageSetID = -1;
            if(_currentPage >= 0 && _currentPage < _pages.Count)
            {
                SwipeMenuPage page = (SwipeMenuPage)_pages[_currentPage];
                previousPageSetID = page.pageSetID;
            }
            _currentPage = pnum;

            SetCurrentPip();
            SwipeMenuPage cpage = CurrentPage;
            // Raises OnPageSetChanged only when the move goes into a different page set, not
            // between pages of one set; an emptied menu has no page to raise it for.
            if(cpage != null && cpage.pageSetID != previousPageSetID)
            {
                if(OnPageSetChanged != null)
                {
                    OnPageSetChanged(cpage.pageSetID);
                }
            }
        }
        /// <summary>
        /// Places pages before pnum one screen width left of centre, those after it one width
        /// right, and pnum at centre, with no animation. Only the current page and its two
        /// neighbours are moved later by SetPagePosition, so this layout keeps the far pages parked
        /// off-screen.
        /// </summary>
        public void ResetToPage(int pnum)
        {
            SetExtents();
        
            for (int i = 0; i < _pages.Count; i+=1)
            {
                SwipeMenuPage page = (SwipeMenuPage)_pages[i];
                if(i < pnum)
                {
                    page.gameObject.transform.position = new Vector2(_centre.x-_screenWidth,_centre.y);
                }
                else if(i > pnum)
                {
                    page.gameObject.transform.position = new Vector2(_centre.x+_screenWidth,_centre.y);
                }
                else
                {
                    page.gameObject.transform.position = new Vector2(_centre.x,_centre.y);
                }
            }
            SetCurrentPage(pnum);
        }
        /// <summary>
        /// An enabled item under the pointer becomes the tap candidate, and a disabled one is
        /// dropped. With no item hit, the arrow colliders are tested instead. If both overlap the
        /// point, the previous arrow wins because it is checked last.
        /// </summary>
        void StartTap(Vector3 mpos)
        {
            _arrowDirection = 0;
            _tapItem = null;
            _tapItem = ((SwipeMenuPage)_pages[_currentPage]).GetMenuItemAtLocation(mpos);
            _tapStartPos = new Vector2(mpos.x,mpos.y);
            if(_tapItem != null)
            {
                if(_tapItem.enabled)
                {
                    _startTapTime = Time.time;
                }
                else
                {
                    _tapItem = null;
                }
            }
            else
            {
                BoxCollider2D nextcol = _nextArrow.GetComponent<BoxCollider2D>();
                if(nextcol.OverlapPoint(new Vector2(mpos.x,mpos.y)))
                {
                    _arrowDirection = 1;
                    _startTapTime = Time.time;
                }
                BoxCollider2D prevcol = _prevArrow.GetComponent<BoxCollider2D>();
                if(prevcol.OverlapPoint(new Vector2(mpos.x,mpos.y)))
                {
                    _arrowDirection = -1;
                    _startTapTime = Time.time;
                }
            }
        }

        // setting enabled to false means we ignore touch events (like when a popup's up)
        public void Enable(bool val)
        {
            _enabled = val;
            // Each page toggles the BoxCollider2D of every item it lists.
            for (int i = 0; i < _pages.Count; i += 1)
            {
                SwipeMenuPage page = (SwipeMenuPage)_pages[i];
                page.Enable(val);
            }
        }
        /// <summary>
        /// Picks the page whose x is nearest the centre, counting only pages less than one screen
        /// width away. If none is that close, the current page stays as it is. Running this on
        /// press lets a drag that interrupts a snap carry on from whichever page is nearest.
        /// </summary>
        private void GetNearestPage()
        {
            int nearestPage = -1;
            float cdist = _screenWidth;
            for(int i = 0; i < _pages.Count;i +=1)
            {
                SwipeMenuPage page = (SwipeMenuPage)_pages[i];
                float pdist = Mathf.Abs((page.transform.position.x-_centre.x));
                if(pdist < cdist)
                {
                    nearestPage = i;
                    cdist = pdist;
                }
            }
            if(nearestPage >= 0)
            {
                SetCurrentPage(nearestPage);
            }
        }
        // Update is called once per frame
        void LateUpdate()
        {
            // When Paused is cleared, the delay counts down and any press in progress is forgotten
            // until it runs out.
            if(Paused)
            {
                //PAUSED - NO ACTION
                unpauseDelay = MAX_UNPUASE_DELAY;
            }
            else
            {
                if(unpauseDelay > 0)
                {
                    unpauseDelay -= Time.deltaTime;
                }
                if(unpauseDelay > 0)
                {
                    //STILL PAUSED DELAY
                    _mouseDown = false;
                }
                else
                {
                    if(_initialAnim)
                    {
                        // Ease-in-out over dur seconds. Time is scaled so that 0 to 1 covers the
                        // first half (quadratic in) and 1 to 2 the second (quadratic out). At the
                        // halfway point newx is start + ending / 2.
                        float t = Time.time - _snapStartTime;
                        float newx = 0;
                        float ending = _snapEndX - _snapStartX;
                        SwipeMenuPage currentPage = (SwipeMenuPage)_pages[_currentPage];
                        SwipeMenuPage nextPage = (SwipeMenuPage)_pages[_currentPage + 1];
                        float dur = 1;
                        t /= dur / 2;
                        if (t < 1)
                        {
                            newx = ending / 2 * t * t + _snapStartX;
                           
                        }
                        else
                        {
                            t--;
                            newx = -ending / 2f * (t * (t - 2) - 1) + _snapStartX;
                        
                            // After the full duration, control passes to a regular snap from
                            // wherever the page is now to the centre.
                            if (t >= 1)
                            {
                                _initialAnim = false;
                                _snapStartX = ((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x;
                                _snapEndX = _centre.x;
                                _snapStartTime = Time.time;
                                _snapping = true;
                            }
                        }
                        SetPagePosition(newx);
            
                    }
                    else
                    {
                        if (_enabled && _pages.Count > 0) // cannae do this until the pages have been created
                        {
                            // Positions are in world space from the main camera. One is recorded
                            // every frame whether or not the button is held, and a press clears
                            // the history, so at release it holds up to the last 30 frames of this
                            // drag.
                            Vector3 mpos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                            // store current position as last
                            _lastDragPos = _currentDragPos;
                            _currentDragPos = mpos;

                            // keep array of drag positions from last several frames
                            _dragPositions.Add(_currentDragPos);
                            while (_dragPositions.Count > DRAGLIST_LENGTH)
                            {
                                _dragPositions.RemoveAt(0);
                            }
                            if (Input.GetMouseButtonDown(0))
                            {
                                if(!_arrowPress)
                                {
                                    // Finding the nearest page before the drag starts makes a page
                                    // caught mid-snap the one being dragged.
                                    GetNearestPage();
                                    _mouseDown = true;
                                    _snapping = false;
                                    _initialDragPos = mpos;
                                    _currentDragPos = mpos;
                                    _lastDragPos = _currentDragPos;
                                    _dragPositions.Clear();
                                    StartTap(mpos);
                                }
                            }
                            else if (Input.GetMouseButtonUp(0))
                            {
                                _mouseDown = false;
                                if(!_arrowPress)
                                {
                                    // An item release counts as a tap only if it is quick, close
                                    // to the press point, and still over the same item. An arrow
                                    // release only needs to be close. Anything else, such as a
                                    // slow tap or a drag, goes to SnapBack.
                                    bool tapHandled = false;
                                    float tdx = mpos.x-_tapStartPos.x;
                                    float tdy = mpos.y-_tapStartPos.y;
                                    float tapDist = Mathf.Sqrt(tdx*tdx+tdy*tdy);
                                    if(_tapItem != null)
                                    {
                                        if((Time.time - _startTapTime) < TAP_SENSITIVITY && tapDist < TAP_DIST && ((SwipeMenuPage)_pages[_currentPage]).GetMenuItemAtLocation(mpos) == _tapItem)
                                        {
                                            SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndButton1",0.5f,BTN_SOUND_CHANNEL);
                                            if(OnHandleTap != null)
                                            {
                                                OnHandleTap(_tapItem);
                                            }
                                            _tapItem = null;
                                            tapHandled = true;
                                            
                                        }
                                    }
                                    else if(_arrowDirection != 0)
                                    {
                                        if(tapDist < TAP_DIST)
                                        {
                                            ArrowMove();
                                            tapHandled = true;
                                        }
                                    }
                                    if(!tapHandled)
                                    {
                                        SnapBack();
                                    }
                                }
                                _tapItem = null;
                            }
                            // move the current page
                            if (_mouseDown && !_arrowPress)
                            {
                                // Each frame moves the pages by the pointer's change since the
                                // previous frame, not since the press.
                                float dx = (_currentDragPos.x - _lastDragPos.x);

                                MovePages(dx);
                                HideArrows();
                            }
                            else if (_snapping)
                            {
                                // The same quadratic ease as the opening slide, but over
                                // SNAP_SPEED seconds. After 0.1 s, t reaches 1 and the page is
                                // halfway.
                                float t = Time.time - _snapStartTime;
                                float newx = 0;
                                float ending = _snapEndX - _snapStartX;
                                t /= SNAP_SPEED / 2f;
                                if (t < 1)
                                {
                                    newx = ending / 2 * t * t + _snapStartX;
                                   
                                }
                                else
                                {
                                    t--;
                                    newx = -ending / 2f * (t * (t - 2) - 1) + _snapStartX;
                                
                                    if (t >= 1)
                                    {
                                        SetPagePosition(_centre.x);
                                        _snapping = false;
                                        ShowArrows();
                                    }
                                }
                                if(_snapping)
                                {
                                    // Ends the snap early once within one unit of the target and
                                    // lands exactly on centre.
                                    if (Mathf.Abs(newx - _snapEndX) < 1)
                                    {
                                        SetPagePosition(_centre.x);
                                        _snapping = false;
                                        ShowArrows();
                                    }
                                    else
                                    {
                                        SetPagePosition(newx);
                                    }
                                }
                            
                            }
                        }
                    }
                }
            }
        }

        // presumes the item will never be wider than the screen
        private void MovePages(float xmove)
        {
            // Offset of the current page from centre. A positive value means it sits to the right.
            float curcentre = ((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x - _centre.x;
            if (xmove > 0 && curcentre > 0) // trying to swipe left on first page - limit movement
            {
                if (_currentPage == 0)
                {
                    // On page 0, dragging further right is damped linearly to zero as the offset
                    // nears an eighth of the screen width. With width 800 the limit is 100, and at
                    // offset 50 a move of 4 becomes 2.
                    if (curcentre > _screenWidth/8f)
                    {
                        xmove = 0;
                    }
                    else
                    {
                        xmove *= (Mathf.Abs(_screenWidth / 8f - curcentre) / (_screenWidth / 8f));
                    }
                }
            }
            else if (xmove < 0 && curcentre < 0) // trying to swipe right on last page - limit movement
            {
                // Mirror of the page-0 case for dragging left on the last page.
                if (_currentPage == _pages.Count - 1)
                {
                    if (curcentre < -_screenWidth/8f)
                    {
                        xmove = 0;
                    }
                    else
                    {
                        xmove *= ((_screenWidth / 8f - Mathf.Abs(curcentre)) / (_screenWidth / 8f));

                    }
                }
            }
            SetPagePosition(((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x + xmove);
        }
        /// <summary>
        /// Moves the current page to xpos and shifts both neighbours by the same amount, keeping
        /// their spacing. Pages further away do not move, so a page change must re-place the new
        /// far neighbour.
        /// </summary>
        private void SetPagePosition(float xpos)
        {
            GameObject curpage = ((SwipeMenuPage)_pages[_currentPage]).gameObject;
            float xmove = xpos - curpage.transform.position.x;
            curpage.transform.position = new Vector2(curpage.transform.position.x+xmove, curpage.transform.position.y);
            if (_currentPage > 0)
            {
                GameObject lastpage = ((SwipeMenuPage)_pages[_currentPage-1]).gameObject;
                lastpage.transform.position = new Vector2(lastpage.transform.position.x + xmove, lastpage.transform.position.y); 
            }
            if (_currentPage+1 < _pages.Count)
            {
                GameObject nextpage = ((SwipeMenuPage)_pages[_currentPage + 1]).gameObject;
                nextpage.transform.position = new Vector2(nextpage.transform.position.x + xmove, nextpage.transform.position.y); 
            }
            
        }
        /// <summary>
        /// Decides at release whether to change page. A swipe past SWIPE_SENSITIVITY or a page
        /// dragged beyond _screenSwapExtent both count. The direction comes from which side of
        /// centre the page sits. On the first or last page no change is possible, but the sound and
        /// the snap back to centre still play.
        /// </summary>
        private void SnapBack()
        {
            GameObject curpage = ((SwipeMenuPage)_pages[_currentPage]).gameObject;
            float curcentre = curpage.transform.position.x - _centre.x;
            Vector3 firstpos = new Vector3(0,0,0);
            if(_dragPositions.Count > 0)
            {
                firstpos = (Vector3)_dragPositions[0];
            }
            // Uses about the last 30 frames of pointer movement; moving either way by more than 100
            // units changes page even if the page moved little.
            float trackmove = firstpos.x - _currentDragPos.x;
            bool pagechanged = false;
            if (Mathf.Abs(trackmove) > SWIPE_SENSITIVITY)
            {
                pagechanged = true;
            }
            // Within MIN_SNAP_DIST of centre, only the swipe test can decide a change.
            if (Mathf.Abs(curcentre) >= MIN_SNAP_DIST)
            {
                if (curcentre > _screenSwapExtent)
                {
                    pagechanged = true;
                }
                else if (curcentre < -_screenSwapExtent)
                {
                    pagechanged = true;
                }
            }
            
            if (!pagechanged)
            {
                SetPagePosition(_centre.x);
                ShowArrows();
            }
            else
            {
                // A page to the right of centre means the drag was toward the previous page.
                if (curcentre > 0)
                {
                    if (_currentPage > 0)
                    {
                        SetCurrentPage(_currentPage - 1);
                        curcentre = ((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x - _centre.x;
                        // The new current page's far neighbour is placed one screen width beyond
                        // it so SetPagePosition carries it along during the snap.
                        if (_currentPage > 0)
                        {
                            ((SwipeMenuPage)_pages[_currentPage-1]).gameObject.transform.position = new Vector2(((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x - _screenWidth, _centre.y);
                        }

                    }
                }
                else if (curcentre < 0)
                {
                    if (_currentPage+1 < _pages.Count)
                    {
                        SetCurrentPage(_currentPage + 1);
                        curcentre = ((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x - _centre.x;
                        // Mirror of the previous case: the new far right neighbour goes one screen
                        // width to the right.
                        if (_currentPage + 1 < _pages.Count)
                        {
                            ((SwipeMenuPage)_pages[_currentPage+1]).gameObject.transform.position = new Vector2(((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x + _screenWidth, _centre.y);
                        }
                    }
                }
                
                SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndPopup1",0.1f,BTN_SOUND_CHANNEL);
                // The snap starts from where the new current page sits now and ends at the centre.
                _snapStartX = ((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x;
                _snapEndX = _centre.x;
                _snapStartTime = Time.time;
                _snapping = true;
            }
        }
        private void ArrowMove() // so we won't end up with position resetting half way through a transition
        {
            // Switches page exactly as SnapBack does, but takes the direction from
            // _arrowDirection. _arrowPress then blocks input until ShowArrows runs at the end of
            // the snap.
            if (_arrowDirection < 0)
            {
                if (_currentPage > 0)
                {
                    SetCurrentPage(_currentPage - 1);
                    if (_currentPage > 0)
                    {
                        ((SwipeMenuPage)_pages[_currentPage-1]).gameObject.transform.position = new Vector2(((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x - _screenWidth, _centre.y);
                    }
                }
            }
            else if (_arrowDirection > 0)
            {
                if (_currentPage + 1 < _pages.Count)
                {
                    SetCurrentPage(_currentPage + 1);
                    if (_currentPage + 1 < _pages.Count)
                    {
                        ((SwipeMenuPage)_pages[_currentPage+1]).gameObject.transform.position = new Vector2(((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x + _screenWidth, _centre.y);
                    }
                }
            }
            SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndPopup1",0.1f,BTN_SOUND_CHANNEL);
            _snapStartX = ((SwipeMenuPage)_pages[_currentPage]).gameObject.transform.position.x;
            _snapEndX = _centre.x;
            _snapStartTime = Time.time;
            _snapping = true;

            _arrowDirection = 0;
            _arrowPress = true;
        }

        private bool ChangePage()
        {
            GameObject curpage = ((SwipeMenuPage)_pages[_currentPage]).gameObject;
            float curcentre = curpage.transform.position.x - _centre.x;
            if (curcentre > _screenSwapExtent)
            {
                if (_currentPage > 0)
                {
                    return true;
                }
            }
            else if (curcentre < -_screenSwapExtent)
            {
                if (_currentPage + 1 < _pages.Count)
                {
                    return true;
                }
            }
            return false;
        }
        public int GetCurrentPageNumber()
        {
            return _currentPage;
        }

        /// <summary>
        /// Destroys every remaining page and nulls the lists, arrow references and both event
        /// delegates.
        /// </summary>
        protected void OnDestroy()
        {
            _tapItem = null;
            while(_pages.Count > 0)
            {
                SwipeMenuPage page = (SwipeMenuPage)_pages[0];
                GameObject.Destroy(page.gameObject);
                
                _pages.RemoveAt(0);
                page = null;
            }
            _pages = null;
            _dragPositions = null;
            _pips = null;
            _nextArrow = null;
            _prevArrow = null;
            OnHandleTap = null;
            OnPageSetChanged = null;
        }
    }
}
