/*
 * Shows one fact file. Start takes its config either from the static handoff in GameConfig (left
 * there when the scene went to the parents area or shop) or from the normal scene config, and
 * reads the asset and the menu page from it. UpdateFactFileView then fills the title and body,
 * picks colours by the asset's subtype and loads the image from the local asset directory. A
 * "Viewing_Session" tracking event starts at the end of Start and ends in LoadScene. The back
 * button returns to "FactFiles_Menu" with the saved page so the menu reopens where the user left
 * it.
 */
using System;
using ValnoNor.Utils;
using ValnoNor.Scenes;
using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.CALVOZO;
using ValnoNor.Data;
using UnityEngine.UI;
using ValnoNor.InAppPurchasing.Shop;
using System.IO;
using ValnoNor.MelmeVio;

namespace ValnoNor.MelmeVio.Games.FactFiles
{
	public class FactFileView : SB_GameScene
	{
		//PRIVATE MEMBERS
		private float _screenHeight;
		
		//asset data
		private MelmeVioBioAsset packAsset;
		
		//ui elements
		private SB_Button _backBtn;
		
		private Text title;
		private RectTransform contentPanel;
		private ScrollRect scrollRect;
		private Text content;
		private GameObject image;
		private SpriteRenderer background;
		
		private int _lastPage;
		
		protected override void Start ()
		{
			// The game node is looked up by GAME_ID, which is 0 for fact files, and is assigned
			// before base.Start() runs.
			_gameXML = SB_Globals.CONFIG_XML.GetNode("config/games/game","id",GameConfig.GAME_ID.ToString());
			base.Start();
			
			//INIT BUTTONS
			_uiControls.ShowButtons( new List<string>{"ui_pause_btn"} );
			
			//INIT SCENE
			if (GameConfig.FACT_FILE_VIEW_KV != null)
			{
				// The handoff is used once and then cleared, so a later normal load of this scene
				// uses its own config and not a stale one.
				SCENE_CONFIG_OBJECT = GameConfig.FACT_FILE_VIEW_KV;
				GameConfig.FACT_FILE_VIEW_KV = null;
			}
			if (SCENE_CONFIG_OBJECT != null)
			{
				if (SCENE_CONFIG_OBJECT.GetValue(GameConfig.FACT_FILE) != null)
				{
					// UpdateFactFileView reads packAsset without a null check, so the incoming
					// config has to carry a FACT_FILE entry.
					packAsset = (MelmeVioBioAsset)SCENE_CONFIG_OBJECT.GetValue(GameConfig.FACT_FILE);
				}
				if (SCENE_CONFIG_OBJECT.GetValue(GameConfig.FACT_FILE_PAGE) != null)
				{
					// Defaults to 0 when the key is absent; the value is only kept so it can be
					// sent back to the menu.
					_lastPage = (int)SCENE_CONFIG_OBJECT.GetValue(GameConfig.FACT_FILE_PAGE);
				}
			}
			
			// Each of these paths has to match the prefab hierarchy under this scene object.
			_backBtn = transform.Find("back_btn").gameObject.GetComponent<SB_Button>();
			
			title = transform.Find("title/label").GetComponent<Text>();
			contentPanel = transform.Find("content/Canvas/Panel").GetComponent<RectTransform>();
			scrollRect = contentPanel.GetComponent<ScrollRect>();
			content = transform.Find("content/Canvas/Panel/label").GetComponent<Text>();
			image = transform.Find("image/image").gameObject;
			background = transform.Find("background").GetComponent<SpriteRenderer>();
			
			// Must run before TimedSceneEvent, because tracking reads the title text that this
			// call fills in.
			UpdateFactFileView();
			
			TimedSceneEvent(true);
		}

		private void TimedSceneEvent(bool hasStarted)
		{	
			// An empty title skips tracking altogether, both for the start of the session and for
			// its end.
			if (title.text.Length > 0)
			{			
				//Get the name with hyphens instead of spaces
				string factFileTrackingName = title.text;
				// For example, a title of "A B C" is tracked as "A-B-C".
				factFileTrackingName = factFileTrackingName.Replace(" ", "-");
				
				error("factFileTrackingName: " + factFileTrackingName);
			
				Dictionary<string, string> parameters = new Dictionary<string, string>
				{
					{ "Character", factFileTrackingName}
				};

				// Called with true from Start and with false from LoadScene, so each viewing is
				// logged as a start and end pair.
				LogSceneEvent("Viewing_Session", parameters, hasStarted);
			}
		}

		
		private void UpdateFactFileView()
		{
			_screenHeight = SB_Utils.ZoomPoint(tk2dCamera.Instance.ScreenExtents.size.y);
			
			//Get height & position of the content panel
			float panelY = contentPanel.localPosition.y;
			// Neither this value nor panelY is read later; the fit check uses sizeDelta
			// directly.
			float sizeDelta = contentPanel.sizeDelta.y;
			
			//Set the title
			title.text = SB_Utils.SanitizeString(packAsset.titleText);
			
			//Add the body text
			content.text = SB_Utils.SanitizeString(packAsset.bodyText + "\n\n");
			
			//Disable scroll rect if the content text does can fit on one screen, and resize it if not.
			if (content.preferredHeight<contentPanel.sizeDelta.y)
				scrollRect.enabled = false;
			else
			{
				// The label grows to its full preferred height so the scroll rect has the whole
				// text to scroll through; setting the position to 1 shows the top first.
				content.rectTransform.sizeDelta = new Vector2(content.rectTransform.sizeDelta.x, content.preferredHeight);
				scrollRect.verticalNormalizedPosition = 1;
			}
				
			//Get the background colour using the asset data subtype
			if (packAsset.subtype == ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Doctor )
				background.color = SB_Globals.COLOUR_BACK_DOCTOR;
			else if (packAsset.subtype == ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Companion)
				background.color = SB_Globals.COLOUR_BACK_COMPANION;
			else if (packAsset.subtype == ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Monster)
				background.color = SB_Globals.COLOUR_BACK_MONSTER;
			else if (packAsset.subtype == ValnoNor.MelmeVio.Games.StoryCreator.MelmeVioAssetType.Prop)
				background.color = SB_Globals.COLOUR_BACK_PROPS;
				
			//Get the colour from the background for the bottom overlay and set it as such.
			Color bottomSpriteColour = background.color;
			// A subtype outside the four listed keeps whatever colour the background already had,
			// and this overlay copies that colour.
			transform.Find("OverlayBottom").GetComponent<tk2dBaseSprite>().color = bottomSpriteColour; 
			
			//Set the colour of the content background to the same colour with a transparency
			bottomSpriteColour.a = .6f;
			// Color is a struct, so changing alpha to 0.6 on the local copy leaves the overlay's
			// opaque colour unchanged.
			transform.Find("content/contentBackground").GetComponent<SpriteRenderer>().color =  bottomSpriteColour;
			
			//Find the image from the local directory
			string FilePath = SB_ShopUtils.GetLocalAssetDirectoryPath() + "/" + packAsset.assetName;
			CALVOZOScaledSprite sp = CALVOZOSpriteMaker.CreateScaledSprite(image, "Asset", OnSpriteLoaded);
			if (System.IO.File.Exists (FilePath))
				sp.LoadImage("file:///" + FilePath);
		}
		private void OnSpriteLoaded(CALVOZOSprite spr){
			CALVOZOScaledSprite sprt = (CALVOZOScaledSprite) spr;
			// Moves the image left by half its scaled width and up by half its scaled height; e.g.
			// a 200 by 100 sprite at (0,0) ends at (-100,50). Each load callback shifts it again.
			float x = image.transform.position.x- (sprt.ScaledWidth / 2);
			float y = image.transform.position.y+ (sprt.ScaledHeight / 2);
			image.transform.position = new Vector3(x, y, image.transform.position.z); 
		}
		/// <summary>
		/// Strips "#" and "0x", parses the rest as hex and splits it into bytes; "#FF8000" gives
		/// 255,128,0, so Color(1, about 0.5, 0). Text that is not valid hex makes Int32.Parse
		/// throw.
		/// </summary>
		private Color hexToColour (string hex) {
		    hex = hex.Replace ("#", string.Empty);
		    hex = hex.Replace ("0x", string.Empty);
		
		    int v = System.Int32.Parse (hex, System.Globalization.NumberStyles.AllowHexSpecifier);
		
		    float r = (v >> 16 & 255);
		    float g = (v >> 8 & 255);
		    float b = (v & 255);
		
		    return new Color(r/255, g/255, b/255);
		 }


		// OVERRIDES
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			// The base handler runs first, whatever the event.
			base.OnBtnHandler(btn, eventType);
			
			string tracking = string.Empty;

			// Only a completed tap (MouseUp) on the back button leaves the scene.
			if ( eventType == "MouseUp" && btn == _backBtn ){
				KeyValueObject outroPassInObject = new KeyValueObject();
				// The page received in Start is sent back so the menu can restore it.
				outroPassInObject.SetKeyValue(GameConfig.FACT_FILE_PAGE, _lastPage);
				PlayOutroAndLoad("FactFiles_Menu", "Outro", outroPassInObject);
			}
		}
		
		
		//OTHER
		protected override void LoadParentsArea()
		{
			// Stashed so that Start can restore the same fact file when the user comes back.
			GameConfig.FACT_FILE_VIEW_KV = SCENE_CONFIG_OBJECT;
			base.LoadParentsArea();
		}
	
		protected override void LoadShop()
		{
			GameConfig.FACT_FILE_VIEW_KV = SCENE_CONFIG_OBJECT;
			base.LoadShop();
		}
		
		public override void LoadScene(string nextSceneToLoad, KeyValueObject nextSceneConfig=null,bool immediate=false)
		{	
			// Ends the tracking session before any scene change.
			TimedSceneEvent(false);
			base.LoadScene(nextSceneToLoad, nextSceneConfig, immediate);
		}
		
		protected override void OnDestroy(){
			
			// Destroys the button component only, and then the references are cleared.
			Destroy(_backBtn);
			
			_backBtn = null;
			packAsset = null;
			title = null;
			content = null;
			image = null;
			contentPanel = null;
			scrollRect = null;
			background = null;
			_backBtn = null;
			
			base.OnDestroy();
		}
	}
}
