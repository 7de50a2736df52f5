/*
 * Sets up one swipe-menu entry for a pack sound. SetMelmeVioItem stores the asset and writes a
 * short label into the "label" Text. MakeShopPromo instead shows the "Store" child, hides the
 * label and sets shopLink.
 */
using UnityEngine;
using ValnoNor.UI.SwipeMenu;
using UnityEngine.UI;
using ValnoNor.MelmeVio.Games.StoryCreator;


public class MelmeVioSoundSwipeMenuItem : SwipeMenuItem
{
	public MelmeVioAssetType dwType;
	public MelmeVioPackAsset assetData;
	public bool shopLink;

	public void SetMelmeVioItem(MelmeVioPackAsset packAsset)
	{
		assetData = packAsset;
		Text text = transform.Find("label").GetComponent<Text>();
		text.text = GetSoundLabel();
	}
	
	public string GetSoundLabel()
    {
        // An id of "x_y_z" gives "z", and an id with no underscore is returned whole.
        string[] split = assetData.id.Split('_');        
		return split[split.Length - 1];
	}

	public void MakeShopPromo()
	{
		transform.Find("Store").gameObject.SetActive(true);
		shopLink = true;
		transform.Find("label").gameObject.SetActive(false);
	}
	
	protected void OnDestroy()
	{
		assetData = null;
		base.OnDestroy();
	}
}
