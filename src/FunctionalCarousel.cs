/*
 * Fits a carousel's hit bounds to the screen. SetupBounds reads the CarouselBounds child and
 * replaces its x or y extent with one worked out from the camera extents and the base class's
 * offsets. It stores the result in bounds and then hides the child. The class also lets callers
 * read or cancel a drag, and it removes inactive items and renumbers the rest.
 */
using System;
using UnityEngine;
using ValnoNor.Controls;

[Serializable]
public class MelmeVioCarouselOffsets{
	public bool percentileOffsetX;
	public bool percentileOffsetY;
}
public class MelmeVioCarousel : SB_BaseCarousel {	
	public MelmeVioCarouselOffsets melmeVioCarouselOffsets;
	/// <summary>
	/// Read-only view of the base class's drag flag.
	/// </summary>
	public bool Dragging{
		get{return _dragging;}
	}
	public override void SetupBounds ()
	{
		GameObject carouselBounds = transform.Find ("CarouselBounds").gameObject;		

		Vector3 newPosition = carouselBounds.transform.position;
		Vector3 newSize = new Vector3 (carouselBounds.transform.localScale.x, carouselBounds.transform.localScale.y);
		float cameraBoundsW = tk2dCamera.Instance.ScreenExtents.width;		
		
		if (carouselOffsets.useOffsetX) {			
			// Here the offsets are in world units and the camera centre is at zero. With width
			// 1000, left 100 and right 200, the span is 100 to 800, the width is 700, and the
			// centre is 100 + 350 - 500 = -50.
			float offsetA = (carouselOffsets.left); //world right edge is "+"
			float offsetB = (cameraBoundsW - carouselOffsets.right);  //world left edge is "-"		
			float newWidth = offsetB - offsetA;			
			newPosition = new Vector3 (offsetA + (newWidth / 2) - (cameraBoundsW / 2), newPosition.y, newPosition.z);
			newSize = new Vector3 (newWidth, newSize.y, newSize.z);									
		}
		
		float cameraBoundsH = tk2dCamera.Instance.ScreenExtents.height;
		if (carouselOffsets.useOffsetY) {			
			// With percentileOffsetY, bottom and top are percentages of screen height. Height 800
			// with bottom 10 and top 5 gives 80 to 760, height 680 and centre y 80 + 340 - 400 =
			// 20.
			float offsetA = melmeVioCarouselOffsets.percentileOffsetY? cameraBoundsH * carouselOffsets.bottom/100 : carouselOffsets.bottom; //world top edge is "-"
			float offsetB = (cameraBoundsH - (melmeVioCarouselOffsets.percentileOffsetY? cameraBoundsH * carouselOffsets.top/100 : carouselOffsets.top));  //world bottom edge is "+"
			float newHeight = Math.Abs(offsetB - offsetA);			
			newPosition = new Vector3 (newPosition.x, offsetA + (newHeight / 2) - (tk2dCamera.Instance.ScreenExtents.height / 2), newPosition.z);
			newSize = new Vector3 (newSize.x, newHeight, newSize.z);									
		}
		print ("set bounds melmevio(" + newPosition + "," + newSize + ")");
		bounds = new Bounds (newPosition, newSize);
		
		// The marker object only supplies position and scale, so it is hidden once bounds are set.
		carouselBounds.SetActive (false);
	}	
	public void StopDrag(){
		_dragging = false;
		_mouseDown = false;
	}

	public void RemoveInactiveItems() {
		int n = 0;
		int remove = -1;
		// Every inactive item's object is destroyed and its entry removed from the list.
		foreach (SB_CarouselDataItem item in _items) {
			if (!item.active) {
				Destroy (item.item);
				remove = n;
			}
			++n;
		}
		// Walks backward from the last inactive index, so each removal leaves the indices still to
		// be checked unchanged.
		while (remove > -1) {
			if (!((SB_CarouselDataItem)_items [remove]).active)
				_items.RemoveAt (remove);
			--remove;
		}
		// After removal, objectId and position are reset to equal each item's list index.
		for (int i = 0; i < _items.Count; i++) {
			SB_CarouselDataItem item = ((SB_CarouselDataItem)_items [i]);
			item.objectId = i;
			item.position = i;
		}
	}
}
