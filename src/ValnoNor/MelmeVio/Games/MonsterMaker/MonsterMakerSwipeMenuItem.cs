/*
 * A swipe menu item for a saved monster creation. SetMenuItem sets the id and colour, loads the
 * image file as a scaled sprite under the "Content" child if the file exists, and always builds
 * assetData with a profile-relative path. OnSpriteCreated then sizes the sprite once its texture
 * is ready.
 */
using UnityEngine;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.CALVOZO;
using ValnoNor.Utils;
using ValnoNor.User;
using System.IO;

namespace ValnoNor.MelmeVio.Games.MonsterMaker
{
	public class MonsterMakerSwipeMenuItem : MelmeVioSwipeMenuItem
	{
		public MonsterMakerSwipeMenuItem() : base()
		{
		}
		
		/// <summary>
		/// The image path must lie in the current profile's folder: the asset name is the path
		/// below it, which MelmeVioPackAsset.FileName resolves against that folder.
		/// </summary>
		public void SetMenuItem(string monsterID, string imagePath)
		{
		    Debug.LogError("SetMenuItem() monsterID: " + monsterID + ", imagePath: " + imagePath);
			
			id = monsterID;
			SetItemColour(SB_Globals.COLOUR_BACK_MONSTER);
			
			string path = imagePath;
			// A missing file is only logged; id, colour and assetData are still set below.
			if (File.Exists(path))
			{
				CALVOZOScaledSprite spr = CALVOZOSpriteMaker.CreateScaledSprite(this.transform.Find("Content").gameObject, OnSpriteCreated);
				spr.LoadImage("file:///" + path);
				GameObject go = spr.gameObject;
				go.transform.parent = this.transform.Find("Content").gameObject.transform;
				SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
				sr.sortingOrder = 14;
			}	
			else
			{
				Debug.LogError("NOT FOUND " + path); 
			}

			
			string shortPath = imagePath;
			// Removes the folder and one separator, so folder "P" with path "P/m/a.png" gives
			// "m/a.png". A path shorter than the folder makes Substring throw.
			shortPath = shortPath.Substring(SB_UserProfileManager.instance.CurrentProfileFolder.Length + 1);
		    // Backslashes become forward slashes so the path works inside FileName's file URL.
		    shortPath = shortPath.Replace("\\", "/");

		    assetData = new MelmeVioPackAsset {id=monsterID, type = MelmeVioAssetType.MonsterMakerCreations, assetName=shortPath};
		}

	    private void OnSpriteCreated(CALVOZOSprite spr)
	    {
	        CALVOZOScaledSprite scaledSpr = (CALVOZOScaledSprite) spr;
			Vector2 texSize = new Vector2(spr.Texture.width, spr.Texture.height);
			float platformScale = 1f;
			if (tk2dSystem.CurrentPlatform == "1x")
			{
				platformScale = 0.5f;
			}
			// The box is 140 by 140, or 70 by 70 on the "1x" platform.
			Vector2 boxSize = new Vector2(140f * platformScale, 140f * platformScale);
			Vector2 resizedVec = SB_Utils.Resize(texSize, boxSize);
			float w = resizedVec.x * scaledSpr.scaler ;
			float h = resizedVec.y * scaledSpr.scaler ;
			var finalSize = new Vector2(w, h);
			Debug.LogError("resizedVec: " + resizedVec + ", origSize: " + texSize + ", w: " + spr.Texture.width + ", h: " + spr.Texture.height + ", scaledSpr.scaler: " + scaledSpr.scaler);
			// The resized box size multiplied by the sprite's scaler becomes its local scale.
			spr.transform.localScale = finalSize;
	    }

	    protected void OnDestroy()
		{
			base.OnDestroy();
		}
	}
}
