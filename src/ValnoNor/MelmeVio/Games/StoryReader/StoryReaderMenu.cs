using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

using ValnoNor.Scenes;
using ValnoNor.MelmeVio.Games.Story;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.Controls;
using ValnoNor.Popups;
using ValnoNor.CALVOZO;
using ValnoNor.Tweening;
using ValnoNor.Utils;

namespace ValnoNor.MelmeVio.Games.StoryReader
{
	/// <summary>
	/// Menu that makes one carousel item per story that has a cover image, and tracks when every
	/// cover has loaded.
	/// </summary>
	public class StoryReaderMenu : StoryReaderBase
	{
		// private vars  
		float _carouselScrollDuration 						= 0.7f;

		/* multiple assets */
		ArrayList _assetMenuItems                           = null;
		int _spriteLoadCount = 0;
		int _spriteLoadTotal = 0;

		public StoryReaderMenu()
		{
		}
		
		protected override void Start() {
			base.Start ();
		}

		protected override void Init ()
		{
			_spriteLoadCount = 0;
			_spriteLoadTotal = 0;
			
			// set globals
			Text textComponent 								= transform.Find("title/label").GetComponent<Text>();
			string text 									= SB_Utils.GetNodeValueFromConfigXML ("config/copy/story_reader/text", "title", "id");
			textComponent.text 								= SB_Utils.SanitizeString(text);
			
			string copyCarouselItemLoading 					= SB_Utils.GetNodeValueFromConfigXML ("config/copy/story_reader/text", "carousel_loading", "id");
			
			// setup carousel
			if (StoryManager.instance.StoriesContentFolders.Length == 0) {
				// With no stories the "no stories" text is only stored in a local here and shown
				// nowhere.
				copyCarouselItemLoading 					= SB_Utils.GetNodeValueFromConfigXML ("config/copy/story_reader/text", "carousel_error_no_stories", "id");
			} else {
				// push all cover items into carousel 
				PreloadCarouselItems ();
			}
			
			
		}
		
		private void PreloadCarouselItems(){
			warn("PreloadCarouselItems");
			_assetMenuItems 								= new ArrayList();
			
			string[] stories 								= StoryManager.instance.StoriesContentFolders;
			// The total starts as one per story and drops by one for each story with no cover or a
			// cover that fails to load, so the count can still meet it.
			_spriteLoadTotal 								= stories.Length;
			
			warn ("_spriteLoadTotal: " + _spriteLoadTotal);
			
			for (int j = 0; j < stories.Length; j++) {
				// loop through number of stories
				
				#region story loop
				
				string folderName 							= stories[j];
				
				// path to story info file
				FileInfo storyInfoFile 						= StoryManager.instance.GetStoryXML(folderName);
				
				// find cover image
				ArrayList coverImages 						= StoryManager.instance.GetStoryImages(folderName, ".jpg");
				if (coverImages.Count > 0) {
					// grab first image
					FileInfo coverImage 					= (FileInfo)coverImages[0];
					
					warn ("coverPNG.Name: " + coverImage.Name + ", fullName: " + coverImage.FullName);
					
					string assetToLoadPath 					= "file:///" + coverImage.FullName;
					
					// coverimage is okay to use full sprite instead of canvas sprite as we dont need to create layers for it.
					ValnoNor.CALVOZO.CALVOZOScaledSprite coverSprite = ValnoNor.CALVOZO.CALVOZOSpriteMaker.CreateScaledSprite(this.gameObject, "Asset", OnSpriteLoaded);
					coverSprite.LoadImage(assetToLoadPath);
					
					GameObject spriteRef 					= coverSprite.gameObject;
					
					SB_CarouselDataItem assetData 			= spriteRef.AddComponent<SB_CarouselDataItem>();
					assetData.data 							= StoryManager.instance.GetStoryID(folderName);
					assetData.objectRef 					= storyInfoFile.FullName;
					// objectId and position both follow the folder order, so a skipped story
					// leaves a gap in the numbers.
					assetData.objectId 						= j;
					assetData.position 						= j;
					assetData.resizeToCarouselHeight 		= true;
					
					_assetMenuItems.Add (spriteRef);
				} else {
					// no cover image
					_spriteLoadTotal--;
				}
				
				#endregion
			}
			
		}
		
		/// <summary>
		/// Counts every good load; a failed cover is taken out of the total and out of the item
		/// list, so the carousel never shows it.
		/// </summary>
		private void OnSpriteLoaded(CALVOZOSprite spr) {
			if (spr.LoadedSuccessfully) {
				_spriteLoadCount++;
				warn ("OnSpriteLoaded " + spr.AssetFileName + ", w: " + spr.Texture.width + ", h: " + spr.Texture.height);
				
				SB_CarouselDataItem assetData 			= spr.gameObject.GetComponent<SB_CarouselDataItem> ();
				
				// Bounds use the texture's pixel size centred on the origin so the carousel can
				// scale the item to its height.
				Bounds b 								= new Bounds (new Vector3(0, 0, 0), new Vector3(spr.Texture.width, spr.Texture.height, 1));
				assetData.SetBounds (b);
				
			} else {
				error ("Failed to load sprite " + spr.AssetFileName);
				_assetMenuItems.Remove (spr.gameObject);
				_spriteLoadTotal--;
			}

			warn ("_spriteLoadCount: " + _spriteLoadCount + "/" + _spriteLoadTotal);
			
			// Once every counted cover has loaded, the carousel scroll time is set to zero.
			if(_spriteLoadCount == _spriteLoadTotal) { 
				_carouselScrollDuration 				= 0;
			}
		}

		
		protected override void OnDestroy() {
			/* arraylist */
			if (_assetMenuItems != null) {
				_assetMenuItems.Clear();
				_assetMenuItems 						= null;
			}

			// most important, call super so all components get destroyed appropriately!
			base.OnDestroy();
		}

	}
}
