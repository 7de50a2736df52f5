/*
 * Checks item removal on a MelmeVioCarousel built in the constructor with three 100-wide items, so
 * any removal shows as each later item's x moving by 110 (100 wide plus the 10 gap). xUnit makes a
 * new instance for each test, so every test starts from a fresh carousel and items.
 */
using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Controls;
using Xunit;

namespace Tests
{
	/// <summary>Item removal in a carousel, which no scene of the build does: the carousel is called directly.</summary>
	public class CarouselTests : HostTest
	{
		readonly MelmeVioCarousel _carousel;
		readonly List<GameObject> _items = new List<GameObject>();

		/// <summary>A screen-wide carousel, 150 high, round the world's centre, of three items 100 wide (10 apart):
		/// they sit at x -110, 0 and 110.</summary>
		public CarouselTests()
		{
			Engine.SetMouse(0f, 0f, false);
			GameObject go = new GameObject("Carousel");
			_carousel = go.AddComponent<MelmeVioCarousel>();
			_carousel.carouselOffsets = new CarouselOffsets();
			_carousel.scrollLimits = new ScrollLimits();
			_carousel.melmeVioCarouselOffsets = new MelmeVioCarouselOffsets();
			// Scaling the carousel's own CarouselBounds child sets its area: 1000 wide, it runs
			// from x -500 to 500.
			go.transform.Find("CarouselBounds").localScale = new Vector3(1000f, 150f, 1f);
			Engine.Step();
			for (int i = 0; i < 3; i++)
			{
				GameObject item = new GameObject("Item" + i);
				item.AddComponent<SB_CarouselDataItem>().SetBounds(new Bounds(Vector3.zero, new Vector3(100f, 100f, 0f)));
				_items.Add(item);
			}
			_carousel.SetupItems(_items);
		}

		[Fact]
		public void RemovingEveryInactiveItemLeavesOnlyTheActiveOnes()
		{
			// The test expects index 1 to still name _items[1] after the first call, because the
			// count only drops at RemoveInactiveItems; so _items[2] is left at index 0.
			_carousel.RemoveItemAt(0, true);
			_carousel.RemoveItemAt(1, true);
			_carousel.RemoveInactiveItems();
			Assert.Equal(1, _carousel.GetItemCount());
			Assert.Same(_items[2], _carousel.GetItemAtIndex(0).gameObject);
		}

		[Fact]
		public void DestroyingAnItemMovesEveryLaterItemLeft()
		{
			// The third argument removes the item at once: the count drops to 2, and later items
			// move from 0 and 110 to -110 and 0.
			_carousel.RemoveItemAt(0, true, true);
			Assert.Equal(2, _carousel.GetItemCount());
			Assert.Equal(new[] { -110f, 0f }, new[] { _items[1].transform.position.x, _items[2].transform.position.x });
		}

		[Fact]
		public void APressAfterACentralSnapPutsTheItemsBackWhereTheRemovalLeftThem()
		{
			_carousel.snapToClosestCentralItem = true;
			_carousel.RemoveItemAt(0, true);
			Engine.Run(0.5f);
			// World x 400 lies inside the bounds' right half, so the press lands on the carousel.
			Vector3 inside = Camera.main.WorldToScreenPoint(new Vector3(400f, 0f, 0f));
			Engine.SetMouse(inside.x, inside.y, true);
			Engine.Step();
			Assert.Equal(new[] { -110f, 0f }, new[] { _items[1].transform.position.x, _items[2].transform.position.x });
		}
	}
}
