/*
 * Binds a swipe-menu item to a pack asset. SetMelmeVioItem copies the asset's subtype, data and
 * id, tints the item by subtype, loads the carousel-sized image into a new sprite under the
 * "Content" child, and shows or hides the "Lock" child by the asset's locked flag. MakeShopPromo
 * turns the item into a store link instead.
 */
using UnityEngine;
using ValnoNor;
using ValnoNor.CALVOZO;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.InAppPurchasing.Shop;

public class MelmeVioSwipeMenuItem : SwipeMenuItem
{
	public MelmeVioAssetType dwType;
	public MelmeVioPackAsset assetData;
	
	public bool shopLink = false;

	public MelmeVioSwipeMenuItem () {}
	
	public void SetMelmeVioItem(MelmeVioPackAsset packAsset)
	{
		dwType = packAsset.subtype;
		assetData = packAsset;
		
		this.id = packAsset.id;

		// A subtype outside these four leaves the item with whatever colour it already has.
		if(dwType == MelmeVioAssetType.Doctor)
		{
			SetItemColour(SB_Globals.COLOUR_BACK_DOCTOR);
		}
		else if (dwType == MelmeVioAssetType.Companion)
		{
			SetItemColour(SB_Globals.COLOUR_BACK_COMPANION);
		}
		else if (dwType == MelmeVioAssetType.Monster)
		{
			SetItemColour(SB_Globals.COLOUR_BACK_MONSTER);
		}
		else if (dwType == MelmeVioAssetType.Prop)
		{
			SetItemColour(SB_Globals.COLOUR_BACK_PROPS);
		}
		
		string assetPath = SB_ShopUtils.GetLocalAssetDirectoryPath() + "/" +  packAsset.assetName;

		// The carousel filename is derived by the pack manager from the full local asset path, and
		// only that resized file is loaded.
		string resizedImage = MelmeVioPackManager.instance.GetCarouselImageFilename(assetPath);
		
		if(System.IO.File.Exists(resizedImage))
		{
			CALVOZOScaledSprite dwSprite = CALVOZOSpriteMaker.CreateScaledSprite(this.transform.Find("Content").gameObject);
			dwSprite.LoadImage("file:///" + resizedImage);
 
			GameObject go = dwSprite.gameObject;
			go.transform.parent = this.transform.Find("Content").gameObject.transform;
			
			SpriteRenderer sr = go.GetComponent<SpriteRenderer>();			
			sr.sortingOrder = 14;
		}
		else
		{
			// A missing file is only logged: the item gets no picture, but the lock state below is
			// still applied.
			Debug.LogError("NOT FOUND "+ resizedImage);	
		}
		
		if(!packAsset.locked)
		{
			this.transform.Find("Lock").gameObject.SetActive(false);	
		}
		else
		{
			this.transform.Find("Lock").gameObject.SetActive(true);	
		}
	}
	
	public void MakeShopPromo()
	{
		this.transform.Find("Store").gameObject.SetActive(true);
		shopLink = true;
	}
	
	protected void OnDestroy ()
	{
		// The asset reference is dropped before the base teardown runs.
		assetData = null;
	
		base.OnDestroy();	
	}
}
