using UnityEngine;

namespace ValnoNor.Controls
{
	/// <summary>
	/// What a carousel (SB_BaseCarousel) keeps about one of its items: the item object, its place in
	/// the list, the positions and scale the carousel gives it, whether it can be picked, and the
	/// caller's own reference to what it shows. Its size is its tk2d sprite's, unless SetBounds gives one.
	/// </summary>
	public class SB_CarouselDataItem : MonoBehaviour
	{
		//////////////// VARIABLES ////////////////
		// the item object and its place in the carousel's list
		public GameObject item;
		public int position;

		// the caller's own reference to what the item shows
		public int objectId;
		public string objectRef;
		public object data;

		/// <summary>
		/// An inactive item is hidden and takes no room in the carousel.
		/// </summary>
		public bool active = true;
		public bool locked;
		public bool isSelectable = true;

		// scaling: the item's scale in the carousel; forced to it, or fitted to the carousel height
		public float scale = 1.0f;
		public bool forceScaleInCarousel;
		public bool resizeToCarouselHeight;

		// positions: the local one it was laid out at, and the world one it moves to
		public Vector3 defaultPos;
		public Vector3 targetPos;

		private float _carouselWidth;
		private Bounds _bounds;
		private bool _boundsSet;

		//////////////// PUBLIC METHODS ////////////////
		public bool isActive()
		{
			return active;
		}

		/// <summary>
		/// The item's own size at scale 1: the bounds given by SetBounds, or else its sprite's.
		/// </summary>
		public Bounds GetBounds()
		{
			if (_boundsSet) return _bounds;

			return GetComponent<tk2dBaseSprite>().GetBounds();
		}

		public void SetBounds(Bounds bounds)
		{
			_bounds = bounds;
			_boundsSet = true;
		}

		/// <summary>
		/// The width the item takes in the carousel at scale 1.
		/// </summary>
		public float GetCarouselWidth()
		{
			return _carouselWidth;
		}

		public void SetCarouselWidth(float width)
		{
			_carouselWidth = width;
		}
	}
}
