/*
 * Holds the sticker and background records parsed from the config XML, and tracks which stickers
 * the current profile has collected. The constructor builds both arrays and merges the profile's
 * comma-separated collected list into the sticker flags. Queries then filter those arrays by their
 * collected and enabled state, in config order. CollectSticker rewrites the profile's list from
 * the collected-and-enabled stickers and saves the profile. UnlockPack and the Update methods
 * change only the in-memory records. The shared instance is rebuilt whenever the current profile
 * object changes, which discards any in-memory changes not saved to the profile.
 */
using UnityEngine;
using System.Collections;
using System.Globalization;
using System.Xml;
using ValnoNor;
using ValnoNor.Tweening;
using ValnoNor.User;

namespace ValnoNor.Stickers
{
	public class StickerManager 
	{
		private StickerDataVO[]	_allStickers;
		private BackgroundDataVO[] _allBackgrounds;
		// The profile whose collected stickers were read; another current profile gets a new manager.
		private SB_ProfileVO _profile;
		
		public StickerManager ()
		{
			XmlNodeList stickerList = SB_Globals.CONFIG_XML.GetNodeList("config/stickers/sticker");
			_profile = SB_UserProfileManager.instance.CurrentProfile;
			// The list is wrapped in commas so every id, first and last included, matches only as
			// a whole. For example, collectedStickers "1,12" becomes ",1,12,", which contains
			// ",12," but not ",2,". Without a profile the string is empty and nothing is marked.
			string profileStickers = _profile == null ? string.Empty : "," + _profile.collectedStickers + ",";
			
			_allStickers = new StickerDataVO[stickerList.Count];
			int currSticker = 0;
			
			foreach(XmlElement stickerElem in stickerList)
			{
				// Every sticker element needs integer id and type attributes. int.Parse throws on
				// a missing or non-numeric one, and the whole build fails.
				int stickerID = int.Parse(stickerElem.GetAttribute("id"));
				string stickerLabel = stickerElem.InnerText;
				bool isCollected = false;
				// Only the exact lowercase text "true" sets collected or enabled; any other value,
				// or a missing attribute, leaves the flag false.
				if(stickerElem.GetAttribute("collected") == "true") isCollected = true;
				bool isEnabled = false;
				if(stickerElem.GetAttribute("enabled") == "true") isEnabled = true;
				// A sticker the current profile has collected is collected and enabled, as CollectSticker left it.
				if(profileStickers.Contains("," + stickerID + ",")) isCollected = isEnabled = true;
				int stickerType = int.Parse(stickerElem.GetAttribute("type"));
				string stickerAnim = stickerElem.GetAttribute("anim"); 
				StickerDataVO newStickerVO = new StickerDataVO(stickerID, stickerLabel, stickerAnim, isCollected, isEnabled, stickerType);
				
				_allStickers[currSticker] = newStickerVO;
				currSticker ++;
			}
			
			// -------------
			
			XmlNodeList bkgrndList = SB_Globals.CONFIG_XML.GetNodeList("config/backgrounds/background");
			_allBackgrounds = new BackgroundDataVO[bkgrndList.Count];
			currSticker = 0;
			
			foreach(XmlElement bkgrndElem in bkgrndList)
			{
				int bkgrdID = int.Parse(bkgrndElem.GetAttribute("id"));
				string bkgrndLabel = bkgrndElem.InnerText;
				bool isEnabled = false;
				if(bkgrndElem.GetAttribute("enabled") == "true") isEnabled = true;
				string unparsedRegions = bkgrndElem.GetAttribute("regions");
				string unparsedScale = bkgrndElem.GetAttribute("scale");
				// Both attributes need at least two comma-separated numbers. Regions are read in
				// reverse: index 1 is veryFar and index 0 is far. Scale index 0 is medium and
				// index 1 is close. For example, regions "0.5,0.2" gives far 0.5 and veryFar 0.2.
				string[] regionArray = unparsedRegions.Split(',');
				string[] scaleArray = unparsedScale.Split(',');
				// InvariantCulture makes "." the decimal separator whatever the device locale, so
				// "0.5" parses the same everywhere.
				float veryFar = float.Parse(regionArray[1], CultureInfo.InvariantCulture);
				float far = float.Parse(regionArray[0], CultureInfo.InvariantCulture);
				float medium = float.Parse(scaleArray[0], CultureInfo.InvariantCulture);
				float close = float.Parse(scaleArray[1], CultureInfo.InvariantCulture);
				// The constructor takes close before medium, the reverse of the order they are
				// parsed in.
				BackgroundDataVO newBkgrndVO = new BackgroundDataVO(bkgrdID, bkgrndLabel, isEnabled, veryFar, far, close, medium);
				
				_allBackgrounds[currSticker] = newBkgrndVO;
				currSticker ++;
			}
		}
		
		private static StickerManager _instance = null;
		/// <summary>
		/// Built lazily on first access, and again when the current profile changes; this access parses the whole
		/// config.
		/// </summary>
		public static StickerManager instance
		{
			get 
			{
				// The profile check compares references. A different profile object, or a switch
				// to or from no profile, triggers a full rebuild and loses the old manager's
				// unsaved edits.
				if (_instance == null || _instance._profile != SB_UserProfileManager.instance.CurrentProfile)
				{
					_instance = new StickerManager();
				}
				return _instance;
			}
		}
		
		/// <summary>
		/// Replaces the shared instance with a newly parsed one. This object is not changed, so
		/// callers holding it keep the old records.
		/// </summary>
		public void Reset()
		{
			_instance = new StickerManager ();
		}
		
		/* ------------ STICKERS -------------*/
		public void CollectSticker(int id)
		{
			// GetSticker returns null for an id that is not in the config, so the id must exist or
			// the next line throws.
			StickerDataVO stickerVO = GetSticker(id);
			stickerVO.enabled = true;
			stickerVO.collected = true;
			
			// The saved list is rebuilt from every collected-and-enabled sticker in config order,
			// e.g. "3,7,12", rather than appended to, so no id repeats.
			string currCollectedStickers = string.Empty;
			ArrayList allUnlockedStickers = GetUnlockedStickers();
			for(int i = 0; i < allUnlockedStickers.Count; i ++)
			{
				stickerVO = (StickerDataVO)allUnlockedStickers[i];
				currCollectedStickers += stickerVO.id;
				if(i + 1 < allUnlockedStickers.Count)
				{
					currCollectedStickers += ",";	
				}
			}
			
			// With no current profile, the flags change only in memory. They last while instance
			// keeps returning this manager, that is, while there is still no profile.
			if (SB_UserProfileManager.instance.CurrentProfile != null)
			{
				SB_UserProfileManager.instance.CurrentProfile.collectedStickers = currCollectedStickers;
				SB_UserProfileManager.instance.SaveProfileData(SB_UserProfileManager.instance.CurrentProfile);
			}
		}
		
		/// <summary>
		/// Linear scan that returns the first record with this id, or null when there is none.
		/// </summary>
		public StickerDataVO GetSticker(int id)
		{
			foreach(StickerDataVO stickerVO in _allStickers)
			{
				if (stickerVO.id == id) return stickerVO;	
			}
			return null;
		}
		
		/* ------------ BACKGROUNDS -------------*/
		public BackgroundDataVO GetBackground(int id)
		{
			foreach(BackgroundDataVO backgroundVO in _allBackgrounds)
			{
				if(backgroundVO.id == id) return backgroundVO;
			}
			return null;
		}
		
		/// <summary>
		/// index counts enabled backgrounds only. With enabled flags true, false, true, index 1
		/// returns the third record; an index out of range gives null.
		/// </summary>
		public BackgroundDataVO GetBackgroundAt(int index)
		{
			int currentIndex = 0;
			foreach(BackgroundDataVO backgroundVO in _allBackgrounds)
			{
				if(backgroundVO.enabled)
				{
					if (currentIndex == index) return backgroundVO;
					currentIndex ++;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Replaces the first record with a matching id; an unknown id changes nothing.
		/// </summary>
		public void UpdateSticker(StickerDataVO updatedStickerData)
		{
			for(int i = 0; i < _allStickers.Length; i ++)
			{
				StickerDataVO currStickerData = _allStickers[i];
				if(currStickerData.id == updatedStickerData.id)
				{
					_allStickers[i] = updatedStickerData;
					return;
				}
			}
		}
		
		/// <summary>
		/// Same rule as UpdateSticker: the first matching id is replaced, and an unknown id is
		/// ignored.
		/// </summary>
		public void UpdateBackground(BackgroundDataVO updatedBackgroundData)
		{
			for(int i = 0; i < _allBackgrounds.Length; i ++)
			{
				BackgroundDataVO currBackgroundData = _allBackgrounds[i];
				if(currBackgroundData.id == updatedBackgroundData.id)
				{
					_allBackgrounds[i] = updatedBackgroundData;
					return;
				}
			}
		}
		
		/// <summary>
		/// Reads the config on every call; the count is not cached.
		/// </summary>
		public int GetNumPacks()
		{
			XmlNodeList packList = SB_Globals.CONFIG_XML.GetNodeList("config/packs/pack");
			return packList.Count;
		}
		
		/// <summary>
		/// Unlock state comes from the profile manager. The result is a comma-joined id list in
		/// config order, e.g. "1,3", or empty when no pack is unlocked.
		/// </summary>
		public string GetUnlockedPacks()
		{
			XmlNodeList packList = SB_Globals.CONFIG_XML.GetNodeList("config/packs/pack");
			string unlockedPacks = string.Empty;
			foreach(XmlElement packElem in packList)
			{
				int packID = int.Parse(packElem.GetAttribute("id"));
				if(SB_UserProfileManager.instance.PackIsUnlocked(packID))
				{
					if(unlockedPacks.Length > 0)
					{
						unlockedPacks += ",";
					}
					unlockedPacks += packID.ToString();
				}
			}
			return unlockedPacks;
		}
		
		/// <summary>
		/// Only enables the pack's stickers, leaves collected as it was, and saves nothing. Only
		/// the first pack with this id is used, and an unknown id does nothing.
		/// </summary>
		public void UnlockPack(int packId)
		{
			XmlNodeList packList = SB_Globals.CONFIG_XML.GetNodeList("config/packs/pack");
			foreach(XmlElement packElem in packList)
			{
				int elemPackId = int.Parse(packElem.GetAttribute("id"));
				if(elemPackId == packId)
				{
					int stickerIndex = 0;
					string stickersString = packElem.GetAttribute("stickers");
					string[] stickers = stickersString.Split(',');
					Debug.LogWarning("Unlocking stickers: " + stickersString);
					for(stickerIndex = 0; stickerIndex < stickers.Length; stickerIndex ++)
					{
						// Every listed id must be a known sticker. An empty or non-numeric entry
						// makes int.Parse throw, and an unknown id makes GetSticker return null.
						int stickerNum = int.Parse(stickers[stickerIndex]);
						Debug.LogWarning("** Enabling sticker: " + stickerNum);
						StickerDataVO stickerData = GetSticker(stickerNum);
						stickerData.enabled = true;
						UpdateSticker(stickerData);
					}
					return;
				}
			}
		}
		
		/// <summary>
		/// Collected-and-enabled stickers come first, then uncollected ones whether enabled or not,
		/// each group in config order. A sticker that is collected but not enabled falls in neither
		/// group and is left out.
		/// </summary>
		public StickerDataVO[] GetAllStickers()
		{
			ArrayList unlockedStickers = GetUnlockedStickers();	
			ArrayList lockedStickers = GetLockedStickers(true);
			StickerDataVO[] allStickers = new StickerDataVO[unlockedStickers.Count + lockedStickers.Count];
			
			int allStickerCounter = 0;
			for(int i = 0; i < unlockedStickers.Count; i ++)
			{
				allStickers[allStickerCounter] = (StickerDataVO)unlockedStickers[i];
				allStickerCounter ++;
			}
			for(int i = 0; i < lockedStickers.Count; i ++)
			{
				allStickers[allStickerCounter] = (StickerDataVO)lockedStickers[i];
				allStickerCounter ++;
			}
			
			return allStickers;
		}
		
		/// <summary>
		/// Enabled backgrounds come first, then disabled ones, so every record appears exactly
		/// once.
		/// </summary>
		public BackgroundDataVO[] GetAllBackgrounds()
		{
			ArrayList enabledBackgrounds = GetBackgrounds();	
			ArrayList disabledBackgrounds = GetBackgrounds(false);
			BackgroundDataVO[] allBackgrounds = new BackgroundDataVO[enabledBackgrounds.Count + disabledBackgrounds.Count];
			
			int allBackgroundCounter = 0;
			for(int i = 0; i < enabledBackgrounds.Count; i ++)
			{
				allBackgrounds[allBackgroundCounter] = (BackgroundDataVO)enabledBackgrounds[i];
				allBackgroundCounter ++;
			}
			for(int i = 0; i < disabledBackgrounds.Count; i ++)
			{
				allBackgrounds[allBackgroundCounter] = (BackgroundDataVO)disabledBackgrounds[i];
				allBackgroundCounter ++;
			}
			
			return allBackgrounds;
		}
		
		public ArrayList GetUnlockedStickers()
		{
			ArrayList unlockedStickers = new ArrayList();
			
			foreach(StickerDataVO stickerVO in _allStickers)
			{
				if(stickerVO.collected && stickerVO.enabled) unlockedStickers.Add(stickerVO);	
			}
			
			return unlockedStickers;
		}
		
		/// <summary>
		/// Returns uncollected stickers only; disabled ones are added just when
		/// includeDisabledStickers is true.
		/// </summary>
		public ArrayList GetLockedStickers(bool includeDisabledStickers = false)
		{
			ArrayList lockedStickers = new ArrayList();
			
			foreach(StickerDataVO stickerVO in _allStickers)
			{
				if(!stickerVO.collected)
				{
					if(stickerVO.enabled)lockedStickers.Add(stickerVO);
					else if (includeDisabledStickers && !stickerVO.enabled) lockedStickers.Add(stickerVO);
				}
			}
			
			return lockedStickers;
		}
		
		/// <summary>
		/// These enabled and disabled filters ignore collected state; together with
		/// GetDisbledStickers they cover every sticker once.
		/// </summary>
		public ArrayList GetEnabledStickers()
		{
			ArrayList enabledStickers = new ArrayList();
			
			foreach(StickerDataVO stickerVO in _allStickers)
			{
				if(stickerVO.enabled) enabledStickers.Add(stickerVO);	
			}
			
			return enabledStickers;
		}
		
		public ArrayList GetDisbledStickers()
		{
			ArrayList disabledStickers = new ArrayList();
			
			foreach(StickerDataVO stickerVO in _allStickers)
			{
				if(!stickerVO.enabled) disabledStickers.Add(stickerVO);	
			}
			
			return disabledStickers;
		}
		
		/// <summary>
		/// Filters by equality with enabled, so passing false returns the disabled backgrounds.
		/// </summary>
		public ArrayList GetBackgrounds(bool enabled = true)
		{
			ArrayList backgrounds = new ArrayList();
			
			foreach(BackgroundDataVO backgroundVO in _allBackgrounds)
			{
				if(backgroundVO.enabled == enabled) backgrounds.Add(backgroundVO);
			}
			return backgrounds;
		}
	}
}
