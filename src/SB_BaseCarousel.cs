using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Tweening;
using ValnoNor.Sound;
using ValnoNor.Utils;

public class SB_BaseCarousel : SB_Base 
{								
	#region Delegation Event
	public delegate void OnSelectItemEvent(GameObject objectReference);		// Delegation called when an Item is selected
	public delegate void OnDragItemEvent(GameObject objectReference);		// Delegation called when an Item is dragged
	// Events
	public event OnSelectItemEvent OnSelectItem;
	public event OnDragItemEvent OnDragItem;
	#endregion
	public enum AlignmentMode
	{
		HORIZONTAL, VERTICAL
	}
	public const int POSITION_TOP = 0;
	public const int POSITION_BOTTOM = 1;
	public const int POSITION_LEFT = 2;
	public const int POSITION_RIGHT = 3;
	public const int POSITION_CENTER = 4;
	public const int POSITION_OFF_TOP = 5;
	public const int POSITION_OFF_BOTTOM = 6;
	public const int POSITION_OFF_LEFT = 7;
	public const int POSITION_OFF_RIGHT = 8;
	private const float BASE_LOCK_OFF = -1000.0f;
	public AlignmentMode alignment;
	protected Bounds bounds;
	private Bounds unscaledBounds;
	private float _carouselWidth;
	private float _carouselMax;
	private float _carouselMin;
	public float _gap = 10.0f;
	public float _maxWidth = -1.0f;
	protected GameObject _contentLayer;
	private bool _scrollable;
	private Vector3 _targetPos;
	private float _snapSpeed = 1000.0f;
	private float _scrollMax = 500.0f;
	private float _dragDist = 50.0f; // distance between mouse position and item dragged to move that item
	private float _scrollSpeed;
	private float _scrollDecel = 100.0f;
	protected System.Collections.ArrayList _items = new System.Collections.ArrayList();
	protected bool _mouseDown;
	protected bool _dragging;
	private System.Collections.ArrayList _lastDrags = new System.Collections.ArrayList();
	private int _dragSensitivity = 20;
	public float _bounce = 0.2f;
	private bool _dragable = true;
	private float _itemHold;
	private float _itemHoldRate = 0.001f;
	private int _itemSelected = -1;
	private GameObject _selectedItem;
	private int _selectedItemNum = -1;
	public float _selectScale = 1.2f;

	public CarouselOffsets carouselOffsets;
	public ScrollLimits scrollLimits;
	public bool snapToClosestCentralItem = false;	// if dragging stops, move the item that is closest to central position of the carousel, to the central position
	private bool _itemSnapDone = false;

	private bool lockOffsetXMin = true;
	private bool lockOffsetXMax = true;
	private bool lockOffsetYTop = false; // for vertical mode
	private bool lockOffsetYBottom = true;

	private Vector3 _initialPos;
	private bool _resizing;
	private bool _returning;
	private Vector3 _carouselInitialPos;
	public bool Paused;
	private SB_CarouselDataItem _centralCarouselDataItem;
	private GameObject _centralItem;
	private int _intialItem = -1;
	private float isScrollingDist = 10.0f;
	private float baseLockPos = BASE_LOCK_OFF;

	// PUBLIC PROPERTIES
	public bool MouseDown
	{
		get { return _mouseDown; }
	}
	public bool buttonMode;
	public bool masked = false;

	// DESCRIPTION: initial set up
	protected override void Start()
	{	
		_contentLayer = transform.Find( "Content" ).gameObject;
		_carouselInitialPos = _contentLayer.transform.position;
		SetupBounds();
	}
	
	// DESCRIPTION: return the number of items currently in this carousel
    public int GetItemCount()
    {
        return _items.Count;
    }

	// DESCRIPTION: return the number of items currently in this carousel
    public int GetActiveItemCount()
    {
        if (_items == null)
			return 0;

		int count = 0;

		foreach (SB_CarouselDataItem item in _items)
		{
			if (item.isActive())
				count++;
		}

		return count;
    }

	// DESCRIPTION: return the content layer GameObject which holds all items in this carousel - used for adding items that are bigger than the carousel
	public GameObject GetContentLayer()
	{
		return _contentLayer;
	}

	// DESCRIPTION: If your carousel is a vertical carousel and has a very top bounds then you can use this function to limit how far up objects will go
	private float _carouselHeight = -100000.0f;
	public void SetCarouselHeight( float ch)
	{
		_carouselHeight = ch;
	}

	// DESCRIPTION: reset the targPos values - usually used at the end of a scroll, but can also be used if scripted movement is required
	public void CarouselMove()
	{	
		SetupBounds();
		_targetPos = _contentLayer.transform.position;
		for ( int i = 0; i < _items.Count; i++)
		{
			SB_CarouselDataItem item = (SB_CarouselDataItem)_items[i];
			item.targetPos = item.item.transform.position;
		}
	}

	// DESCRIPTION: setup caourousel bounds - checks if we are using an offset, otherwise we just use the rect bounds of the bounds object
	public virtual void SetupBounds()
	{
		GameObject bg = transform.Find( "CarouselBounds" ).gameObject;
		Vector3 newPos = bg.transform.position;
		Vector3 newSize = new Vector3( bg.transform.localScale.x, bg.transform.localScale.y );
		float maxW = tk2dCamera.Instance.ScreenExtents.width;

		// offsets are used when this caousel is rendered as part of the UI and not the full screen - because the default setup assumes a full screen is in place
		if (carouselOffsets.useOffsetX)
		{		
			float xmin = carouselOffsets.left;
			float xmax = maxW - carouselOffsets.right;
			float newWidth = xmax - xmin;
			
			// The offsets are measured from the screen's left edge; subtracting half the screen
			// width turns them into a centre around the screen middle, e.g. width 1024, left 100,
			// right 200 gives width 724 and centre x -50.
			newPos = new Vector3( xmin + newWidth / 2.0f - maxW / 2.0f, newPos.y, newPos.z );
			newSize = new Vector3( newWidth, newSize.y, newSize.z );
		}
		
		if (carouselOffsets.useOffsetY)
		{
			float ymin = carouselOffsets.bottom;
			float ymax = tk2dCamera.Instance.ScreenExtents.height - carouselOffsets.top;
			float newHeight = ymax - ymin;
			
			newPos = new Vector3( newPos.x, ymin + newHeight / 2.0f - tk2dCamera.Instance.ScreenExtents.height / 2.0f, newPos.z );
			newSize = new Vector3( newSize.x, newHeight, newSize.z );
		}
		
		print ( "set bounds(" + newPos + "," + newSize + ")" );
		bounds = new Bounds( newPos, newSize );
		// The bounds marker is hidden once read; Find still locates it while inactive, so the
		// method can run again.
		bg.SetActive( false );
	}

	// DESCRIPTION: means ignore the carousel bg and use the ymin as the bottom, then use the ysize as the top - make sure all items are placed in that area
	public void LockItemsToBottom ( float ypos )
	{
		for ( int i = 0; i < _items.Count; i++)
		{
			SB_CarouselDataItem item = (SB_CarouselDataItem)_items[i];
			Bounds newBounds = item.item.GetComponent<SB_CarouselDataItem>().GetBounds();
			GameObject bg = transform.Find( "CarouselBackground" ).gameObject;
			tk2dBaseSprite bgsprite = bg.GetComponent<tk2dBaseSprite>();
			float targYPos = bg.transform.position.y - bgsprite.GetUntrimmedBounds().size.y / 1.0f;

			item.item.transform.position = new Vector3 ( item.item.transform.position.x, targYPos + ypos, item.item.transform.position.z );
			item.targetPos = item.item.transform.position;
		}
	}

	public void SetupBoundsWithYVals( float ymin, float ymax )
	{
		GameObject bg = transform.Find( "CarouselBounds" ).gameObject;
		Vector3 newPos = bg.transform.position;
		Vector3 newSize = new Vector3( bg.transform.localScale.x, bg.transform.localScale.y );
		float maxW = tk2dCamera.Instance.ScreenExtents.width;

		// offsets are used when this caousel is rendered as part of the UI and not the full screen - because the default setup assumes a full screen is in place
		if (carouselOffsets.useOffsetX)
		{		
			float xmin = carouselOffsets.left;
			float xmax = maxW - carouselOffsets.right;
			float newWidth = xmax - xmin;
			
			newPos = new Vector3( xmin + newWidth / 2.0f - maxW / 2.0f, newPos.y, newPos.z );
			newSize = new Vector3( newWidth, newSize.y, newSize.z );
		}
		
			float newHeight = ymax - ymin;
			
			newPos = new Vector3( newPos.x, ymin + newHeight / 2.0f - tk2dCamera.Instance.ScreenExtents.height / 2.0f, newPos.z );
			newSize = new Vector3( newSize.x, newHeight, newSize.z );
		
		bounds = new Bounds( newPos, newSize );
		bg.SetActive( false );
	}

	// DESCRIPTION: add a lost of images to the carousel - and scale and resize carousel based on new contents
	public void SetupItems( List<GameObject> items )
	{
		if ( alignment == AlignmentMode.HORIZONTAL )
		{
			float posX = 0.0f;
			
			foreach (GameObject item in items)
			{
				SB_CarouselDataItem ci = item.GetComponent<SB_CarouselDataItem>();
				// Each item is scaled first, so the spacing below uses its final scale.
				ScaleObject( item );
				// Items are laid out left to right: posX advances by half an item, the item centre
				// goes there offset by its bounds centre, then posX advances by the other half
				// plus _gap.
				float halfWidth = ci.GetBounds().size.x * item.transform.localScale.x / 2.0f;
				// _itemWidth keeps the half width of the last item laid out; GetPosition uses it
				// for POSITION_CENTER.
				_itemWidth = halfWidth;
				posX += _itemWidth;
				item.transform.parent = _contentLayer.transform;

				float defaultZ = 1.0f;
				// Masked carousels put items at z 51 instead of 1.
				if ( masked )
					defaultZ = 51.0f;
				
				Vector3 newPos = new Vector3 ( posX - ci.GetBounds().center.x , bounds.center.y, defaultZ );
				item.transform.position = newPos;
				
				item.GetComponent<SB_CarouselDataItem>().SetCarouselWidth(item.GetComponent<SB_CarouselDataItem>().GetBounds().size.x);
				posX += item.GetComponent<SB_CarouselDataItem>().GetBounds().size.x * item.transform.localScale.x / 2.0f + _gap;
				SB_CarouselDataItem newItem = item.GetComponent<SB_CarouselDataItem>();
				newItem.item = item;
				_items.Add( newItem );
				newItem.scale = item.transform.localScale.x;
				newItem.defaultPos = item.transform.localPosition;
				newItem.targetPos = newPos;
			}
			
			SetCarouselWidth();
			// The content layer starts with its left edge at bounds.center.x minus half the width.
			_targetPos = new Vector3( bounds.center.x - ( _carouselWidth / 2.0f ), _contentLayer.transform.position.y, _contentLayer.transform.position.z );
			_contentLayer.transform.position = _targetPos;
		}
		
		// Every item gets its list index, including items added by earlier calls.
		for ( int i = 0; i < _items.Count; i++)
		{
			SB_CarouselDataItem item = (SB_CarouselDataItem)_items[i];
			item.position = i;
			item.targetPos = item.item.transform.position;
		}

		_targetPos = _contentLayer.transform.position;
	}
		
	// DESION: add an image to a specific index - used for resetting a carousel to active items - after making some inactive
	public void AddObjectAt( int index, bool doResize = true )
	{
		SB_CarouselDataItem item = (SB_CarouselDataItem)_items[index];
		if ( !item.active )
		{
			if ( alignment == AlignmentMode.HORIZONTAL )
			{
				float posX = 0;
				// Reactivating shifts every later item right by the width of the returned item
				// plus _gap, reversing what RemoveItemAt did.
				for ( int i = index; i < _items.Count; i++)
				{
					SB_CarouselDataItem citem = (SB_CarouselDataItem)_items[i];
					Bounds newBounds = citem.item.GetComponent<SB_CarouselDataItem>().GetBounds();
					if ( i == index )
					{
						citem.active = true;
						citem.item.SetActive( true );
						posX = newBounds.size.x * citem.scale + _gap;
						ScaleObject( citem.item );
					}
					else
					{
						citem.item.transform.position = new Vector3( citem.targetPos.x + posX, citem.targetPos.y, citem.item.transform.position.z );
						citem.targetPos = citem.item.transform.position;
						citem.defaultPos.x += posX;
					}
				}			
			}
			SetCarouselWidth();
			
			// With doResize false the shifted items stay put and nothing glides until something
			// sets _resizing.
			if ( doResize )
				_resizing = true;
		}
	}

	// DESCRIPTION: resize image if it is too big to sit in the carousel
	private void ScaleObject( GameObject obj )
	{
		SB_CarouselDataItem obji = obj.GetComponent<SB_CarouselDataItem>();
		Bounds objb = obji.GetBounds();

		if ( alignment == AlignmentMode.HORIZONTAL )
		{
			float newScale = 1.0f;

			if ( obji.forceScaleInCarousel )
			{ 
				newScale = obji.scale;
				obj.transform.localScale = new Vector3( newScale, newScale, 1.0f );
			}

			// if it is vert scaled, scale it to fit vert
			if ( objb.size.y > bounds.size.y || obji.resizeToCarouselHeight )
			{
				newScale = bounds.size.y / objb.size.y;
				if ( obji.forceScaleInCarousel )
						newScale = obji.scale;
				obj.transform.localScale = new Vector3( newScale, newScale, 1.0f );					
			}

			// is there a max width param for this item
			if ( _maxWidth > 0.0f )
			{
				if ( objb.size.x * newScale > _maxWidth )
				{
					newScale = _maxWidth / objb.size.x;
					if ( obji.forceScaleInCarousel )
						newScale = obji.scale;
					obj.transform.localScale = new Vector3( newScale, newScale, 1.0f );					
				}
			}
		}
	}
	
	// DESCRIPTION: calculate total width of the carousel
	public float GetCarouselWidth()
	{
		return _carouselWidth;
	}

	public float GetCarouselMax()
	{
		return _carouselMax;
	}

	private float _itemWidth;
	public float GetItemWidth()
	{
		return _itemWidth;
	}

	private void SetCarouselWidth()
	{
		float carouselWidth = 0.0f;
		if ( alignment == AlignmentMode.HORIZONTAL )
		{	
			for ( int i = 0; i < _items.Count; i++)
			{
				SB_CarouselDataItem item = (SB_CarouselDataItem)_items[i];
				Bounds newBounds = item.GetBounds();
				if ( item.isActive() )
					carouselWidth = carouselWidth + item.GetCarouselWidth() * item.scale  + _gap;
			}
				
			_carouselWidth = carouselWidth - _gap;
			_carouselMax = _carouselWidth;
			_scrollable = true;

			// if the size of the items on the carousel is smaller that the bounds of the carousl - just center it
			if ( _carouselWidth <= bounds.size.x )
			{
				_scrollable = false;	
				_targetPos = new Vector3( bounds.center.x - ( _carouselWidth / 2.0f ), _contentLayer.transform.position.y, _contentLayer.transform.position.z );
			}
		}
	}

	public void RemoveItem( SB_CarouselDataItem tobj, bool imediate = false, bool destroyItem = false )
	{
		int itemNum = -1;
		for ( int i = 0; i < _items.Count; i++)
		{
			SB_CarouselDataItem item = (SB_CarouselDataItem)_items[i];
			if ( tobj == item )
			{
				itemNum = i;
				i = _items.Count;
			}
		}

		if ( itemNum >= 0 )
		{
			RemoveItemAt( itemNum, imediate, destroyItem );
		}
	}

	// DESCRIPTION: remove an image but keeps gameObject alive (by setting to inactive) - so it can be reused later
	public void RemoveItemAt( int num, bool imediate = false, bool destroyItem = false )
	{
		SB_CarouselDataItem item = (SB_CarouselDataItem)_items[num];
		// Only active items are removed; removing an inactive one does nothing.
		if ( item.active )
		{	
			if ( alignment == AlignmentMode.HORIZONTAL )
			{
				float posX = 0;
				// Every later item's target and laid-out place move left by the removed item's width
				// plus _gap; with imediate the items jump there, otherwise the resize pass in Update
				// glides them.
				for ( int i = num; i < _items.Count; i++)
				{
					SB_CarouselDataItem citem = (SB_CarouselDataItem)_items[i];
					Bounds newBounds = citem.item.GetComponent<SB_CarouselDataItem>().GetBounds();
					if ( i == num )
					{
						posX = newBounds.size.x * citem.scale + _gap;
						citem.active = false;
						citem.item.SetActive( false );
					}
					else
					{						
						citem.targetPos = new Vector3( citem.item.transform.position.x - posX, citem.item.transform.position.y, citem.item.transform.position.z );
						citem.defaultPos.x -= posX;
						if ( imediate )
							citem.transform.position = citem.targetPos;
					}
				}			
				// With destroyItem the object is destroyed and its entry removed once every later
				// item has been moved.
				if ( destroyItem )
					ClearItemAt( num );
			}

			SetCarouselWidth();
			
			if ( !imediate )
				_resizing = true;
		}
	}

	public void ReturnItem( SB_CarouselDataItem tobj )
	{
	}

	// DESCRIPTION: return all items to original position in this carousel and deletes them
	public void ClearCarousel()
	{
		while( _items.Count > 0 )
		{
			ClearItemAt( 0 );
		}

		_selectedItemNum = -1;
		_selectedItem = null;
		_contentLayer.transform.position = _carouselInitialPos;
		_targetPos = _contentLayer.transform.position;
	}

	// DESCRIPTION: remove an item and destroy it - shouldnt normally be used - use RemoveItem above which keeps items alive
	public void ClearItemAt( int index )
	{
		SB_CarouselDataItem item = (SB_CarouselDataItem)_items[index];
		Destroy( item.item );
		_items.RemoveAt( index );

		item = null;
	}

	// DESCRIPTION: remove items from this carousel and set them on the center of an object passed through
	// used for when we want to move the items out of the carousel - and work with them on a differnet layer
	public void MoveOutOfCarousel( GameObject targ )
	{
		while( _items.Count > 0 )
		{
			SB_CarouselDataItem carouselDataItem =  (SB_CarouselDataItem)_items[0];

			carouselDataItem.active = true;
			carouselDataItem.item.SetActive( true );
			carouselDataItem.item.transform.localScale = new Vector3( 1.0f, 1.0f, 1.0f );

			carouselDataItem.gameObject.transform.parent = targ.transform;
			// Moved items are placed at y BASE_LOCK_OFF under the new parent, reactivated and
			// reset to scale 1.
			carouselDataItem.gameObject.transform.position = new Vector3(carouselDataItem.gameObject.transform.position.x, BASE_LOCK_OFF, carouselDataItem.gameObject.transform.position.z);
			_items.RemoveAt(0);
		}
		_selectedItemNum = -1;
		_selectedItem = null;
		_contentLayer.transform.position = _carouselInitialPos;
		_targetPos = _contentLayer.transform.position;
	}

	// DESCRIPTION: return item at mouse position
	private int GetItemAtPoint( Vector3 pos )
	{
		if ( alignment == AlignmentMode.HORIZONTAL )
		{	
			if ( pos.y > bounds.min.y &&  pos.y < bounds.max.y )
			{
				for ( int i = 0; i < _items.Count; i++)
				{
					SB_CarouselDataItem item = (SB_CarouselDataItem)_items[i];
					if (  item.isActive() )
					{
						float itemPos = item.gameObject.transform.position.x;
						float itemWidth = item.GetCarouselWidth() / 2.0f * item.scale;
						if ( pos.x >=  itemPos - itemWidth && pos.x <= itemPos + itemWidth )
							return i;
					}
				}				
			}
		}
		return -1;
	}
	public System.Collections.ArrayList GetItems()
	{
		return _items;
	}

	// DESCRIPTION: return an item at a certain place in the list
	public SB_CarouselDataItem GetItemAtIndex( int num )
	{
		if ( _items != null && num >= 0 && num < _items.Count )
		{
			return (SB_CarouselDataItem)_items[num];
		}

		return null;
	}

	// DESCRIPTION: return item initially tapped on - can be use to override logic in the select
	public SB_CarouselDataItem GetTapped()
	{
		// A tapped item is one whose press did not turn into a scroll and which became the
		// selection.
		if ( _intialItem == _selectedItemNum )
			return GetSelected();

		return null;
	}
	
	// DESCRIPTION: return the currently selecte object if there is one selected
	public SB_CarouselDataItem GetSelected()
	{
		if ( _selectedItemNum >= 0 && _selectedItemNum < _items.Count )
		{
			return (SB_CarouselDataItem)_items[_selectedItemNum];
		}
		return null;
	}

	// DESCRIPTION: return true if a point is inside the carousel
	public bool IsInCarousel( Vector3 pos )
	{
		// A height set with SetCarouselHeight replaces the bounds test entirely: any point below
		// that y counts as inside.
		if (_carouselHeight > -100000.0f)
		{
			if ( pos.y < _carouselHeight)
				return true;
		}else
		if ( pos.x > bounds.min.x && pos.x < bounds.max.x && pos.y > bounds.min.y && pos.y < bounds.max.y)
			return true;
		
		return false;	
	}
	
	// DESCRIPTION: remove all stored touch points
	private void ResetDrag()
	{
		while( _lastDrags.Count > 0 )
		{
			_lastDrags.RemoveAt( 0 );
		}
	}

	// DESCRIPTION: reset item selected and the holding logic of it
	private void ResetItem()
	{
		_itemSelected = -1;				
		_itemHold = 0.0f;
		ResetItems();
	}

	// DESCRIPTION: reset all items to not scaled and central position
	public void ResetItems()
	{
		// Items are only put back to defaultPos and base scale when a central snap moved them.
		if ( _centralItem != null )
		{
			foreach(SB_CarouselDataItem item in _items)
			{	
				item.transform.localPosition = item.defaultPos;
				item.transform.localScale = new Vector3( item.scale, item.scale, 1.0f );
			}
		}
		_centralItem = null;
	}

	// DESCRIPTION: move an object to a given position - used in conjuction with DoScrolling to move an item towards a set point - mainly used for scrolling items to the center
	private void MoveToPoint( GameObject obj, Vector3 pos, float spd )
	{
		float disMag = SB_Utils.GetDistance( obj.transform.position, pos );
		
		// If this frame's step would reach or pass the target, the x is set directly so the object
		// lands on it instead of hovering around it.
		if ( disMag < spd * Time.deltaTime )
		{
			obj.transform.position = new Vector3( pos.x, obj.transform.position.y, obj.transform.position.z );
		}else
		{
			float dis = pos.x - obj.transform.position.x;
			float vel = spd * Time.deltaTime;
			obj.transform.position = new Vector3( obj.transform.position.x + ( dis / disMag ) * vel, obj.transform.position.y, obj.transform.position.z );
			float disAfter = pos.x - obj.transform.position.x;
			// A sign change between the distance before and after the step means the target was
			// crossed, so x is clamped onto it.
			if ( ( disAfter < 0 && dis > 0 )  || ( dis < 0 && disAfter > 0 ) )
				obj.transform.position = new Vector3( pos.x, obj.transform.position.y, obj.transform.position.z );			
		}
	}

	// DESCRIPTION: main loop, calls for scrolling or moving items and logic for interaction with mouse position and movement with items
	private void Update()
	{		
		if ( !Paused )
		{
			if ( !_returning )
			{				
				if ( !_movingToPoint )
				{
					// DO SELECT ITEM STUFF OR SCROLLING
					bool resizing = false;
					// _resizing is cleared first and set again by any item or the layer still
					// short of its target, so the glide runs every frame until everything has
					// arrived, and input is ignored meanwhile.
					if ( _resizing )
					{
						_resizing = false;

						// move each item to a new part in the carousel - used when items is added or removed
						for ( int i = 0; i < _items.Count; i++)
						{
							SB_CarouselDataItem item = (SB_CarouselDataItem)_items[i];
							if ( alignment == AlignmentMode.HORIZONTAL )
							{
								// Items step at _snapSpeed (1000 per second) toward their target x
								// and are clamped once they reach or pass it.
								if ( item.targetPos.x < item.item.transform.position.x )
								{
									item.item.transform.position = new Vector3( item.item.transform.position.x - Time.deltaTime * _snapSpeed, item.item.transform.position.y, item.item.transform.position.z );
									if ( item.targetPos.x >= item.item.transform.position.x )
									{
										item.item.transform.position = new Vector3( item.targetPos.x, item.item.transform.position.y, item.item.transform.position.z );
									}else
									{
										resizing = true;
										_resizing = true;
									}
								}else if ( item.targetPos.x > item.item.transform.position.x )
								{
									item.item.transform.position = new Vector3( item.item.transform.position.x + Time.deltaTime * _snapSpeed, item.item.transform.position.y, item.item.transform.position.z );
									if ( item.targetPos.x <= item.item.transform.position.x )
									{
										item.item.transform.position = new Vector3( item.targetPos.x, item.item.transform.position.y, item.item.transform.position.z );
									}else
									{
										resizing = true;
										_resizing = true;
									}
								}

							}
						}
						// The content layer only starts gliding to _targetPos after every item has
						// finished moving.
						if ( !_resizing )
						{
							if ( _contentLayer.transform.position != _targetPos )
							{
								if ( alignment == AlignmentMode.HORIZONTAL )
								{
									float toTargRat = 0.0f;
									if ( _targetPos.x > _contentLayer.transform.position.x )
									{
										_contentLayer.transform.position = new Vector3( _contentLayer.transform.position.x + Time.deltaTime * _snapSpeed, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
										resizing = true;
										_resizing = true;
										toTargRat = -Time.deltaTime * _snapSpeed;
										if ( _targetPos.x < _contentLayer.transform.position.x )
										{
											_contentLayer.transform.position = _targetPos;
										}
									}else if ( _targetPos.x < _contentLayer.transform.position.x )
									{
										_contentLayer.transform.position = new Vector3( _contentLayer.transform.position.x - Time.deltaTime * _snapSpeed, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
										resizing = true;
										_resizing = true;
										toTargRat = Time.deltaTime * _snapSpeed;
										if ( _targetPos.x > _contentLayer.transform.position.x )
										{
											_contentLayer.transform.position = _targetPos;
										}
									}

									if ( _resizing ) // a bodge to ensure all item positions are updated, so that they are in the right place for someone else to moving them
									{
										for ( int i = 0; i < _items.Count; i++)
										{
											SB_CarouselDataItem item = (SB_CarouselDataItem)_items[i];
											item.targetPos = item.item.transform.position;
										}
									}
								}
							}
						}
					}else // DO SELECT ITEM STUFF OR SCROLLING
					{	// locate mouse position in 2d space
						// Input is read through Camera.main, so a main camera must exist.
						Vector3 pos = Camera.main.ScreenToWorldPoint( Input.mousePosition );

						// A press is only taken while the pointer is inside the carousel; the pointer
						// is then followed outside too, so a release there ends the press.
						if ( _dragable && ( IsInCarousel( pos ) || _mouseDown ) )
						{	// handle mouse down and up
							if ( Input.GetMouseButtonDown(0) )
							{
								if ( snapToClosestCentralItem)
								{									
									_itemSnapDone = false;
								}

								_mouseDown = true;
								ResetDrag();						
								ResetItem();
								_lastDrags.Add( pos );
								_scrollSpeed = 0.0f;
								_intialItem = GetItemAtPoint( pos ); // to test if we have actually dragged the item or just scrolld around - user has to retap to make item selected
								_initialPos = pos; // to test if we are moving or moving and just holding the item
							}else if ( Input.GetMouseButtonUp(0) )
							{
								_mouseDown = false;

								SB_Tweener.StopAllTweens();
							}
							
							_dragging = false;
							if ( _mouseDown )
							{	// if we are in  and clicking inside carousel and not tapping - we can scroll
								if ( IsInCarousel( pos ) )
								{
									// for horizontal carousels calculate the scroll change
									if ( alignment == AlignmentMode.HORIZONTAL && _scrollable )
									{
										// The speed is the x change since the last stored touch,
										// so releasing keeps the last frame's delta as momentum;
										// it needs at least one stored point, which mouse-down
										// always adds.
										Vector3 oldValue = (Vector3)_lastDrags[_lastDrags.Count-1];
										float delta = pos.x - oldValue.x;										
										_scrollSpeed = delta;
									}

									// add to the last sets of position so we have a running speed
									_lastDrags.Add( pos );
									// Only the last _dragSensitivity points (20) are kept.
									if ( _lastDrags.Count > _dragSensitivity )
									{
										_lastDrags.RemoveAt( 0 );
									}

									// calculate distance between the start and end so we know if we are just scrolling or moving an object in this carousel
									float dist = SB_Utils.GetDistance( pos, _initialPos );
									
									// if we have moved more than a certain amount then always return false or this event
									if ( dist > isScrollingDist )
									{
										_intialItem = -1;
									}

									_dragging = true;
									int itemAtPoint = GetItemAtPoint( pos );
									if ( itemAtPoint >= 0 )
									{
										// An item is only selected after the pointer stays over
										// the same item across frames for at least _itemHoldRate
										// seconds; the first frame over a new item just records
										// it.
										if (	itemAtPoint == _itemSelected )
										{
											_itemHold += Time.deltaTime;
											if ( _itemHold >= _itemHoldRate )
											{
												SelectItem( _itemSelected );									
											}
										}else
										{
											_itemSelected = itemAtPoint;						
										}
									}else
									{
										ResetItem();
										_intialItem = -1;
									}
								}
								else
								{
									_intialItem = -1;
								}
							}
						}
						
						// if we are no longer dragging, and we still have y pos dragg, or vert drag, or scroll speed apply the ability to slow the drag down over time
						if ( !_dragging )
						{
							// Momentum decays linearly toward zero at _scrollDecel per second and
							// is clamped at zero so it never flips direction.
							if ( _scrollSpeed > 0 )
							{
								_scrollSpeed = _scrollSpeed - Time.deltaTime * _scrollDecel;
								if ( _scrollSpeed < 0 ) _scrollSpeed = 0.0f;
							}else if ( _scrollSpeed < 0 )
							{
								_scrollSpeed = _scrollSpeed + Time.deltaTime * _scrollDecel;
								if ( _scrollSpeed > 0 ) _scrollSpeed = 0.0f;
							}
						}					
						
						// apply horizontal scroll to carousel - if the carousel bounds we stop
						if ( _scrollSpeed != 0.0f )
						{
							float currentPos = _contentLayer.transform.position.x;
							float currentMin = bounds.min.x;
							// The right-hand limit is negative: with _carouselMax 1200 and
							// bounds.max.x 400 the layer may go no further left than -800, so the
							// last item stays inside the bounds.
							float currentMax = -_carouselMax + bounds.max.x;
							if ( scrollLimits.enabled )
							{
								currentMin = scrollLimits.limitX;
								currentMax = -(_carouselMax - scrollLimits.limitX);
							}

							// Passing either limit puts the layer on that limit and reverses the
							// speed scaled by _bounce; at the default 0.2 a speed of 30 becomes -6
							// and then decays.
							if ( currentPos + _scrollSpeed > currentMin)
							{
								_scrollSpeed = _scrollSpeed * -_bounce;
								_contentLayer.transform.position = new Vector3( currentMin, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
							}else if ( currentPos + _scrollSpeed < currentMax )
							{
								_scrollSpeed = _scrollSpeed * -_bounce;
								_contentLayer.transform.position = new Vector3( currentMax, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
							}else
							{
								_contentLayer.transform.position = new Vector3( _contentLayer.transform.position.x + _scrollSpeed, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
							}
							
							// resave the target positions to reflect the final active resting place
							for ( int i = 0; i < _items.Count; i++)
							{
								SB_CarouselDataItem item = (SB_CarouselDataItem)_items[i];
								item.targetPos = item.item.transform.position;
							}
							
							_targetPos = _contentLayer.transform.position;
						}else if ( snapToClosestCentralItem )
						{
							BeginScrollToCentralItem();
						}
					}
				}else
				{
					_movingToPoint = DoScrolling();
				}
			}
		}
	}

	private void BeginScrollToCentralItem()
	{
		// _itemSnapDone is cleared on each press, so the snap runs once per release.
		if ( _scrollSpeed == 0 && !_mouseDown && snapToClosestCentralItem && !_itemSnapDone )
		{
			ScrollToItemClosestToCenter();
			_itemSnapDone = true;
		}
	}

	public SB_CarouselDataItem GetClosestCentralItem()
	{
		SB_CarouselDataItem closestItem = null;
		Vector3 localPos = transform.position;
		Vector3 measurePos = localPos;
		float mag = 9999999.0f;
		
		foreach(SB_CarouselDataItem item in _items)
		{
			GameObject cobj = item.gameObject;
			float newMag = SB_Utils.GetDistance(cobj.transform.position, localPos);
			if (newMag < mag && item.isActive())
			{
				mag = newMag;
				closestItem = item;
			}
		}

		return closestItem;
	}

	private void ScrollToItemClosestToCenter()
	{
		// A non-null _centralItem means a snap is already under way; ResetItems clears it on the
		// next press.
		if ( _centralItem != null )
			return;

		Vector3 localPos = transform.position;
		Vector3 measurePos = localPos;
		
		_centralCarouselDataItem = GetClosestCentralItem();
		if ( _centralCarouselDataItem == null )
			return;
		_centralItem = _centralCarouselDataItem.gameObject;

		tk2dSprite sprite = _centralItem.GetComponentInChildren<tk2dSprite>();

		string colour = "custom";
		
		if(sprite != null)
			colour = sprite.CurrentSprite.name;
		
		// The layer target x is the carousel x plus the parent x minus the item x, which brings the
		// item's world x to the carousel's centre, where it was measured from.
		measurePos.x += _centralItem.transform.parent.position.x - _centralItem.transform.position.x;

		float duration = 0.5f;
		ScrollToPoint( measurePos, duration );
		bool othersHaveMoved = false;
		int count = 0;
		int other = _items.Count;
		// Items before the central one shift left by twice the gap and items after it shift right,
		// opening space around the chosen item over a quarter of the scroll time.
		foreach(SB_CarouselDataItem item in _items)
		{	
			other--;
			if (item == _centralCarouselDataItem)
			{
				// THIS ONE
				othersHaveMoved = true;
			}else
			{
				Vector3 newPos = item.transform.position;
				if (!othersHaveMoved)
				{	
					newPos.x = newPos.x - _gap * 2;  // not sure why I have to multiply by Gap to get it to work - but it does
				}
				else
				{
					newPos.x = newPos.x + _gap * 2;
				}
			
				// Earlier tweens on the item are removed first so two tweens do not fight over its
				// position.
				SB_Tweener.RemoveAllTweensOf(item.gameObject );
				SB_Tweener.TweenPosition(item.gameObject, duration * 0.25f, newPos, null );
			}
			count++;
		}
	}
	
	// scrolling position movement variables
	private Vector3 _endPos;
	private Vector3 _startPos;
	private bool _movingToPoint;
	private float _startTime;
	private float _endTime;
	
	// DESCRIPTION:move the carousel to a set position - used with DoScrolling function which sets up the correct movement pattern used in Update
	private bool DoScrolling()
	{
		float normalizedTime = ( Time.time - _startTime );
		float xPos = 0.0f;
		float yPos = 0.0f;
	
		float xVal = _endPos.x - _startPos.x;
		float yVal = _endPos.y - _startPos.y;
		
		normalizedTime /= _endTime / 2;
		if( normalizedTime < 1 ){
			xPos = xVal/2 * normalizedTime * normalizedTime + _startPos.x;
			yPos = yVal/2 * normalizedTime * normalizedTime + _startPos.y;
		}else{
			normalizedTime--;
			// Second half of the ease: after the decrement t runs 0..1 and the factor
			// -(t*(t-2)-1)/2 runs from 0.5 to 1, so the position reaches _endPos exactly when t
			// hits 1.
			xPos = -xVal/2 * (normalizedTime*(normalizedTime-2) - 1) + _startPos.x;
			yPos = -yVal/2 * (normalizedTime*(normalizedTime-2) - 1) + _startPos.y;
		}

		// A zero _endTime divides by zero above, giving Infinity or NaN; the position is forced to
		// 0 for that frame instead of being written into the transform.
		if (Mathf.Abs(xPos) == Mathf.Infinity || float.IsNaN(xPos))
		{
			xPos = 0;
		}
		
		if (Mathf.Abs(yPos) == Mathf.Infinity || float.IsNaN(yPos))
		{
			yPos = 0;
		}
		
		_contentLayer.transform.position = new Vector3( xPos, yPos, _contentLayer.transform.position.z );

		// The last frame snaps to _endPos and resyncs targets through CarouselMove, so later drags
		// and resizes start from the real resting place rather than the eased estimate.
		if ( Time.time >= _startTime + _endTime )
		{
			_contentLayer.transform.position = _endPos;			
			CarouselMove();

			if ( snapToClosestCentralItem )
			{
				BeginScrollToCentralItem();
			}
			
			return false;
		}
		return true;
	}
			
	
	// DESCRIPTION: scroll carousel to a position - mainly used for setting up all items correctly
	public void ScrollToPoint( int pos, float time )
	{
		ScrollToPoint( GetPosition(pos), time );
	}
	
	// DESCRIPTION: work out start and end point to move to and how long it should take
	public void ScrollToPoint( Vector3 pos, float time )
	{
		// Scripted moves are skipped when the content fits the bounds.
		if (_scrollable)
		{
			_movingToPoint = true;
			_startPos = _contentLayer.transform.position;
			_endPos = pos;
			_startTime = Time.time;
			_endTime = time;
		}
		else
		{
			_movingToPoint = false;
		}
	}

	// DESCRIPTION: scroll between two set points - for example, when you have setup a centrl point of a carousel, does not smoothly move from end of one carousel to start
	public void ScrollFromTo( int spos, int epos, float time )
	{	
		if (_scrollable)
		{
			_movingToPoint = true;
			_startPos = GetPosition(spos);
			_contentLayer.transform.position = _startPos;
			_endPos = GetPosition(epos);
			_startTime = Time.time;
			_endTime = time;
		}
		else
		{
			_movingToPoint = false;
		}
	}

	// DESCRIPTION: set up move to if carousel content is smaller than
	public void ScrollOn( int epos, float time )
	{
		// ScrollOn always starts the move, even when the content is not scrollable; it then glides
		// to the centred position.
		_movingToPoint = true;
		if ( epos == POSITION_LEFT)
		{
			_startPos = new Vector3 ( -(_carouselMax + _carouselWidth), _contentLayer.transform.position.y, _contentLayer.transform.position.z );
		}else if ( epos == POSITION_RIGHT )
		{
			_startPos = new Vector3 ( bounds.max.x, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
		}else if ( epos == POSITION_CENTER )
		{
			_startPos = new Vector3 ( -(_carouselMax + _carouselWidth), _contentLayer.transform.position.y, _contentLayer.transform.position.z );
		}

		if (_scrollable)
		{
			_endPos = GetPosition( epos );
		}
		else
		{
			_endPos = new Vector3 ( bounds.center.x - _carouselWidth / 2.0f, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
		}

		_contentLayer.transform.position = _startPos;
		_startTime = Time.time;
		_endTime = time;
	}
	
	// DESCRIPTION: snap carousel synchronously to position - not used
	public void PlaceAtPoint( int pos )
	{
		_contentLayer.transform.position = GetPosition( pos );
		_targetPos = _contentLayer.transform.position;
		CarouselMove();
	}

	public void PlaceAtXPos(float pos)
	{
		_contentLayer.transform.position = new Vector3( pos, _contentLayer.transform.position.y, _contentLayer.transform.position.z);
		_targetPos = _contentLayer.transform.position;
		CarouselMove();
	}
	
	// DESCRIPTION:positioning values used with scrolling
	public Vector3 GetPosition( int pos )
	{
		if ( pos == POSITION_TOP )
		{
			
		} else if ( pos == POSITION_BOTTOM)
		{
			
		} else if ( pos == POSITION_LEFT )
		{
			return new Vector3 ( bounds.min.x, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
		} else if ( pos == POSITION_RIGHT )
		{
			return  new Vector3 ( -_carouselMax + bounds.max.x, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
		} else if ( pos == POSITION_CENTER )
		{
			return new Vector3 ( -_itemWidth, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
		}else if ( pos == POSITION_OFF_LEFT)
		{
			return new Vector3 ( -_carouselMax + bounds.max.x, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
		}
		else if ( pos == POSITION_OFF_RIGHT )
		{
			return new Vector3 ( bounds.max.x, _contentLayer.transform.position.y, _contentLayer.transform.position.z );
		}

		return _contentLayer.transform.position;
	}
	
	// DESCRIPTION: hide all UI and notify observers that an item is no longer selected - so eg, a window can open
	public void UnselectItem()
	{
		if ( _selectedItem == null )
			return;
				
		if ( _selectedItemNum >= 0 )
		{
			SB_CarouselDataItem item = (SB_CarouselDataItem)_items[_selectedItemNum];
			// The selection enlargement is undone by restoring the item's stored scale.
			_selectedItem.transform.localScale = new Vector3( item.scale, item.scale, item.scale );
		}
		
		_selectedItemNum = -1;
		_selectedItem = null;
		ResetItem();
	}
	
	// DESCRIPTION: display the item is selected and if its seletable call delegation event to notify observers a user has selected an item
	private void SelectItem( int num )
	{
		UnselectItem();
		SB_CarouselDataItem item = (SB_CarouselDataItem)_items[num];
		
		if (!item.locked )
		{
			if ( item.isSelectable )
			{
				_selectedItemNum = num;
				_selectedItem = item.item;
				// The selection scale is applied only when the item is at its base scale, so
				// reselecting it does not grow it again.
				if ( _selectedItem.transform.localScale.x == item.scale )
				{
					_selectedItem.transform.localScale = new Vector3( item.scale * _selectScale, item.scale * _selectScale, item.scale * _selectScale );
				}
			}
			// Picking an item raises OnDragItem; OnSelectItem is never raised here.
			NotifyItemDrag();
			ResetItem();

			if ( _selectedItemNum!=_intialItem)
				_intialItem = -1;
		}
	}

	public void ReturnItem( int id )
	{
	}
	
	// DESCRIPTION: make carousel not respond to mouse commands
	public void Disable()
	{
		_dragable = false;
		_dragging = false;
		UnselectItem();
	}

	// DESCRIPTION: make carousel respond again to mouse commands
	public void Enable()
	{
		_dragable = true;
		_dragging = false;
		_mouseDown = false;
		_scrollable = true;
		// Scrollability is rechecked because Disable and content changes may have left it stale.
		if ( _carouselWidth <= bounds.size.x )
		{
			_scrollable = false;
		}
	}
	
	// DESCRIPTION: called delegation event to notify observers that an item is selected
	private void NotifyItemSelect() {
		if (_selectedItem != null && OnSelectItem != null) {
			OnSelectItem(_selectedItem);
		}
	}
	
	// DESCRIPTION: called delegation event to notify observers that an item is dragged
	private void NotifyItemDrag() {
		if (_selectedItem != null && OnDragItem != null) {
			OnDragItem(_selectedItem);
		}
	}

	// DESCRIPTION: clean up carousel and remove items etc
	private void OnDestroy()
	{
		// The items are destroyed here, and the event lists cleared so no listeners stay
		// referenced.
		ClearCarousel();
        _items = null;
		_contentLayer = null;
		_lastDrags = null;
		_selectedItem = null;
		OnSelectItem = null;
		OnDragItem = null;
	}
}
