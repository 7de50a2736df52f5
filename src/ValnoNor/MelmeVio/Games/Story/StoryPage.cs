/*
 * Manages one story page whose cells are child objects named Cell0, Cell1 and so on. Awake counts
 * those cells by probing names until one is missing. SetStoryData followed by LoadAllCells reads
 * each cell node's content entries, resolves each entry to a pack asset or a saved monster
 * creation, and places it in its cell with the saved size, position, rotation and scale.
 * FinishedLoading then reports when every cell's sprites are in. The page can also be written out
 * as an XML page element or as a key-value object.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using System.Collections;
using ValnoNor.Data;
using ValnoNor.MelmeVio.Games.StoryCreator;

namespace ValnoNor.MelmeVio.Games.Story {

	public class StoryPage : MonoBehaviour {
		private Transform _background;					//background of this page
		private int _pageNumber = 0;					//page numbeer
		private int _numCells = 0;

		private Text _titleText;
		private StoryPageData _storyPageData;
		private bool _startedLoading = false;
		
		// editor variable
		public string PageType = string.Empty;

		private void Awake ()
		{
			_background = transform.FindChild("Background");

			if (transform.Find("title") != null) 
				_titleText = transform.Find("title").GetComponent<Text>();

			// Counting stops at the first missing index, so children Cell0, Cell1 and Cell3 give a
			// count of 2.
			while (GetCell (_numCells) != null)
				++_numCells;

			Debug.LogWarning("PageType: " + PageType + ", NumberOfCells: " + NumberOfCells);
		}

		#region accessors
		public float Width {
			get{ return _background.localScale.x; }
		}
		public float Height {
			get{ return _background.localScale.y; }
		}
		public Transform Background {
			get{ return _background; }
		}
		
		public Text TitleText {
			get{ return _titleText; }
		}

		/// <summary>
		/// Size is the background's local scale times the page's own scale, floored to whole units,
		/// and the corner is the page's world position minus half of each. For example, a 200x100
		/// background at page scale 1.5 and position (0, 0) gives 300x150 starting at (-150, -75).
		/// </summary>
		public Rect Rect{
			get{
				float w = Mathf.FloorToInt (Width * transform.localScale.x);
				float h = Mathf.FloorToInt (Height * transform.localScale.y);
				float x = transform.position.x - w * .5f;
				float y = transform.position.y - h * .5f;
				return new Rect (x, y, w, h);
			}
		}
		
		public int PageNumber {
			get{ return _pageNumber; }
			set{ _pageNumber = value; }
		}
		public int NumberOfCells {
			get{ return _numCells; }
		}
		

		#endregion
		
		#region public
		public StoryPageCell GetCell (string id)
		{
			StoryPageCell cell = null;
			Transform panel = transform.Find(id);
			if (panel != null)
				cell = panel.GetComponent<StoryPageCell>();
			return cell;
		}

		public StoryPageCell GetCell (int id) 
		{
			// Negative indices are clamped, so GetCell(-1) returns Cell0.
			if (id < 0)
			id = 0;

			return GetCell ("Cell" + id);
		}

		public void StopSounds () {
			// Indices come from the Awake count, so each one below NumberOfCells named a cell when
			// the page woke.
			for (int j = 0; j < NumberOfCells; j++)
			{
				GetCell(j).StopSoundEffect();
			}
		}

		public void SoundFXIconsVisible (bool val) {
			for (int j = 0; j < NumberOfCells; j++)
			{
				GetCell(j).SoundFXIconVisible(val);
			}
		}


		/// <summary>
		/// Each cell appends its own markup between the opening and closing page tags, in index
		/// order.
		/// </summary>
		public string ToXML () 
		{		
			string xml;
			
			xml = "\t<page number=\"" + PageNumber + "\" layoutType=\"" + PageType + "\">\n";

			for (int i = 0; i < _numCells; ++i)
			{
				StoryPageCell cell = GetCell(i);
				xml += cell.ToXml();
			}
			
			xml += "\t</page>";
			
			return xml;
		}
		
		/// <summary>
		/// Holds the page number, the layout type and one string per cell, keyed by the cell's
		/// CellName.
		/// </summary>
		public KeyValueObject Data () 
		{			
			KeyValueObject d = new KeyValueObject();
			d.SetKeyValue("Page", PageNumber);
			d.SetKeyValue("PageLayoutType", PageType);

			for (int i = 0; i < _numCells; ++i)
			{
				d.SetKeyValue(GetCell(i).CellName, GetCell(i).ToString());
			}

			return d;
		}

		public void SetStoryData( StoryPageData storyPageData ) {
			_storyPageData = storyPageData;
		}

		/// <summary>
		/// Does nothing until SetStoryData has been called. _startedLoading is set only after every
		/// content node has been handed to its cell.
		/// </summary>
		public void LoadAllCells() {
			if (_storyPageData == null ) {
				return;
			}
			
			ArrayList assetList = new ArrayList();
			
			foreach (XmlNode cellNode in _storyPageData.PageXML) {
				// Each cell node is expected to carry a name attribute; a missing one throws
				// before its contents are read.
				string cellName = cellNode.Attributes.GetNamedItem("name").Value;
				XmlNodeList cellContents = cellNode.ChildNodes;
				ArrayList validCells = new ArrayList();
				bool correctPage = false;
				
				foreach( XmlNode cellContent in cellContents ) {
					LoadCellContent( cellContent );
				}
			}

			_startedLoading = true;
		}

		/// <summary>
		/// Returns false before LoadAllCells and afterwards true once every cell reports its
		/// sprites loaded; a page with no cells is done as soon as loading has started.
		/// </summary>
		public bool FinishedLoading() {
			if ( !_startedLoading ) {
				return false;
			}

			for ( int cellIndex = 0; cellIndex < NumberOfCells; ++cellIndex )
			{
				StoryPageCell cell = GetCell(cellIndex);
				if ( !cell.SpritesLoaded() ) {
					return false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Monster creations are looked up on disk; every other type takes the first matching asset
		/// from the pack manager.
		/// </summary>
		private void LoadCellContent( XmlNode cellContent ) {
			string assetType = cellContent.SelectSingleNode("type").InnerText;
			string file = cellContent.SelectSingleNode("asset").Attributes.GetNamedItem("file").Value;
			string cell = cellContent.SelectSingleNode("cell").InnerText;
			
			// Enum.Parse throws on a type name that is not a MelmeVioAssetType member.
			MelmeVioAssetType assetTypeEnum = (MelmeVioAssetType)Enum.Parse(typeof(MelmeVioAssetType), assetType);
			if ( assetTypeEnum == MelmeVioAssetType.MonsterMakerCreations) {
				LoadMonsterMakerCreationItem(file, cellContent);
			} else {
				SetupPackAssets( MelmeVioPackManager.instance.GetPackAssetList(assetTypeEnum, file), cellContent );
			}
		}
		
		/// <summary>
		/// An empty list places nothing, so content whose asset is not found is skipped.
		/// </summary>
		private void SetupPackAssets(List<MelmeVioPackAsset> contentList, XmlNode content) {
			if (contentList.Count > 0) 
			{
				MelmeVioPackAsset item = contentList[0];
				AddSprite( item, content );
			}
		}

		/// <summary>
		/// Matches the file name as a substring of each folder's first PNG path, and only the first
		/// matching folder gets a sprite.
		/// </summary>
		private void LoadMonsterMakerCreationItem(string file, XmlNode content) {
			
			MonsterManager.instance.SanitizeFolders();
			
			foreach (string folder in MonsterManager.instance.MonstersContentFolders) {
				string id = MonsterManager.instance.GetMonsterID(folder);
				ArrayList files = MonsterManager.instance.GetMonsterPNGs(folder);
				
				if (files.Count > 0) {
					System.IO.FileInfo fileinfo = (System.IO.FileInfo)files[0];
					// Backslashes become forward slashes so a file name with forward slashes can
					// match a Windows path.
					string pngPath = fileinfo.FullName.Replace ("\\", "/");
					
					if (pngPath.IndexOf(file) > -1) {

						MelmeVioPackAsset item = new MelmeVioPackAsset () {
							id = id,
							type = MelmeVioAssetType.MonsterMakerCreations,
							assetName = file
						};

						AddSprite (item, content);
						break;
					}
				}			
			}
		}
		
		private void AddSprite (MelmeVioPackAsset packAsset, System.Xml.XmlNode content) {
			string cellId = content.SelectSingleNode("cell").InnerText;
			// Speech bubbles take their text and font settings from the text node before the cell
			// creates the sprite, so the sprite is built with them.
			if ( packAsset.type == MelmeVioAssetType.SpeechBubble) {
				packAsset.bodyText				= content.SelectSingleNode("text").InnerText;
				packAsset.BodyFontSize			= int.Parse (content.SelectSingleNode("text").Attributes.GetNamedItem("size").Value);
				packAsset.BodyFontMinSize		= int.Parse (content.SelectSingleNode("text").Attributes.GetNamedItem("sizeMin").Value);
				packAsset.BodyFontMaxSize		= int.Parse (content.SelectSingleNode("text").Attributes.GetNamedItem("sizeMax").Value);
				packAsset.BodyFontColourHex		= content.SelectSingleNode("text").Attributes.GetNamedItem("colour").Value;
			}

			CALVOZO.CALVOZOCanvasSprite spriteObject = AddAssetToCell (packAsset, cellId);        
			string assetType = content.SelectSingleNode("type").InnerText;
			string file = content.SelectSingleNode("asset").Attributes.GetNamedItem("file").Value;
			// Saved numbers use a dot as the decimal separator, so they are read in the invariant
			// culture whatever the device's.
			float sizeW = float.Parse (content.SelectSingleNode("size").Attributes.GetNamedItem("width").Value, CultureInfo.InvariantCulture);
			float sizeH = float.Parse (content.SelectSingleNode("size").Attributes.GetNamedItem("height").Value, CultureInfo.InvariantCulture);
			float posX = float.Parse (content.SelectSingleNode("position").Attributes.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
			float posY = float.Parse (content.SelectSingleNode("position").Attributes.GetNamedItem("y").Value, CultureInfo.InvariantCulture);
			float rotZ = float.Parse (content.SelectSingleNode("rotation").Attributes.GetNamedItem("z").Value, CultureInfo.InvariantCulture);
			float scaleX = float.Parse (content.SelectSingleNode("scale").Attributes.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
			float scaleY = float.Parse (content.SelectSingleNode("scale").Attributes.GetNamedItem("y").Value, CultureInfo.InvariantCulture);
						
			spriteObject.Width = sizeW;
			spriteObject.Height = sizeH;
			spriteObject.Position = new Vector2(posX, posY);
			spriteObject.Rotation = rotZ;
			spriteObject.Scale = new Vector2(scaleX, scaleY);
		}
		
		/// <summary>
		/// The cell must exist, since AddAsset is called on whatever GetCell returns.
		/// </summary>
		private CALVOZO.CALVOZOCanvasSprite AddAssetToCell ( MelmeVioPackAsset assetData, string  cellId ) {
			StoryPageCell cell = GetCell (cellId);
			return cell.AddAsset(assetData, false);
		}	
		
		private CALVOZO.CALVOZOCanvasSprite AddAssetToCell ( MelmeVioPackAsset assetData, int n ) {
			StoryPageCell cell = GetCell (n);
			return cell.AddAsset(assetData, false);
		}	
		
		
		#endregion
		
		private void OnDestroy() {
			_background  = null;
			_titleText = null;
			
			_storyPageData = null;
		}
	}
}
