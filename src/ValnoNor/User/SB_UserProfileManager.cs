/*
 * Maps each slot to a folder under the persistent data path and turns an SB_ProfileVO into
 * profile.xml and back. Loading reads the root's attributes, one game element per game record and
 * one pack element per installed pack, then adds records for configured games the file lacks.
 * Saving writes the names loading reads, so the two must change together. The pack-unlock methods
 * work on CurrentProfile, which must be set first, and each change is saved at once.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;
using ValnoNor.Cam;

namespace ValnoNor.User
{
	/// <summary>
	/// The three profile slots, each kept as profile.xml in its own folder under the app's data folder. Every profile
	/// holds a record for each game in config/games.
	/// </summary>
	public class SB_UserProfileManager
	{
		private static SB_UserProfileManager _instance;

		private string _dataPath;

		public static SB_UserProfileManager instance
		{
			get
			{
				// A new data folder (a test's) starts a new manager.
				if (_instance == null || _instance._dataPath != Application.persistentDataPath)
				{
					_instance = new SB_UserProfileManager();
					_instance._dataPath = Application.persistentDataPath;
				}
				return _instance;
			}
		}

		public SB_ProfileVO CurrentProfile { get; set; }

		public string CurrentProfileFolder
		{
			get { return GetProfileFolder(CurrentProfile.profileId); }
		}

		public string GetProfileFolder(int profileId)
		{
			// Slot 2 gives <persistentDataPath>/profile2.
			return Path.Combine(_dataPath, "profile" + profileId);
		}

		/// <summary>
		/// The saved profile of a slot, or an empty one.
		/// </summary>
		public SB_ProfileVO GetProfileVO(int profileId)
		{
			// With no file the slot comes back with an empty name, which marks it free, and a
			// fresh record per configured game.
			SB_ProfileVO profile = new SB_ProfileVO();
			profile.profileId = profileId;

			string file = Path.Combine(GetProfileFolder(profileId), "profile.xml");
			if (File.Exists(file))
			{
				XmlDocument doc = new XmlDocument();
				doc.Load(file);
				XmlElement root = doc.DocumentElement;
				profile.name = root.GetAttribute("name");
				profile.avatarId = root.GetAttribute("avatarId");
				profile.collectedStickers = root.GetAttribute("collectedStickers");
				profile.unlockedPacks = root.GetAttribute("unlockedPacks");
				// GetAttribute gives an empty string for a missing attribute, and int.Parse and
				// bool.Parse throw on it, so loading fails rather than falling back to defaults.
				profile.tutorialNum = int.Parse(root.GetAttribute("tutorialNum"));
				foreach (XmlElement game in root.SelectNodes("game"))
				{
					GameDataVO data = new GameDataVO();
					data.id = int.Parse(game.GetAttribute("id"));
					data.hasBeenPlayed = bool.Parse(game.GetAttribute("hasBeenPlayed"));
					data.numberOfPlays = int.Parse(game.GetAttribute("numberOfPlays"));
					data.totalSecsPlayed = int.Parse(game.GetAttribute("totalSecsPlayed"));
					data.skillLevel = int.Parse(game.GetAttribute("skillLevel"));
					data.unlockRequired = bool.Parse(game.GetAttribute("unlockRequired"));
					profile.gameData.Add(data);
				}
				foreach (XmlElement pack in root.SelectNodes("pack"))
				{
					// Ids and values are kept as the strings read from the file.
					profile.installedIAPPacks.SetKeyValue(pack.GetAttribute("id"), pack.GetAttribute("value"));
				}
				// a "custom" picture is the profile's photo, saved as "custom" plus the profile id
				if (profile.avatarId == "custom") profile.customProfilePic = SB_CameraImage.LoadTexture("custom" + profileId);
			}

			// Runs for both loaded and new profiles. Games already recorded keep their data, and
			// records for games no longer in the config stay.
			AddMissingGames(profile);
			return profile;
		}

		private void AddMissingGames(SB_ProfileVO profile)
		{
			foreach (XmlNode game in SB_Globals.CONFIG_XML.GetNodeList("config/games/game"))
			{
				int id = int.Parse(game.Attributes["id"].Value);
				// Skipping ids already present stops a second record being added for the same
				// game.
				if (profile.gameData.Exists(g => g.id == id)) continue;
				GameDataVO data = new GameDataVO();
				data.id = id;
				profile.gameData.Add(data);
			}
		}

		public void SaveProfileData(SB_ProfileVO profile)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement root = doc.CreateElement("profile");
			doc.AppendChild(root);
			root.SetAttribute("id", profile.profileId.ToString());
			root.SetAttribute("name", profile.name);
			root.SetAttribute("avatarId", profile.avatarId);
			root.SetAttribute("collectedStickers", profile.collectedStickers);
			root.SetAttribute("unlockedPacks", profile.unlockedPacks);
			root.SetAttribute("tutorialNum", profile.tutorialNum.ToString());
			foreach (GameDataVO data in profile.gameData)
			{
				XmlElement game = doc.CreateElement("game");
				game.SetAttribute("id", data.id.ToString());
				game.SetAttribute("hasBeenPlayed", data.hasBeenPlayed.ToString());
				game.SetAttribute("numberOfPlays", data.numberOfPlays.ToString());
				game.SetAttribute("totalSecsPlayed", data.totalSecsPlayed.ToString());
				game.SetAttribute("skillLevel", data.skillLevel.ToString());
				game.SetAttribute("unlockRequired", data.unlockRequired.ToString());
				root.AppendChild(game);
			}
			foreach (string id in profile.installedIAPPacks.Keys)
			{
				XmlElement pack = doc.CreateElement("pack");
				pack.SetAttribute("id", id);
				pack.SetAttribute("value", profile.installedIAPPacks.GetValue(id).ToString());
				root.AppendChild(pack);
			}

			string folder = GetProfileFolder(profile.profileId);
			// Needed before the first save of a new slot; an existing folder is left as it is.
			Directory.CreateDirectory(folder);
			doc.Save(Path.Combine(folder, "profile.xml"));
		}

		/// <summary>
		/// Empties the slot on disk, with everything saved in its folder, and returns the empty slot.
		/// </summary>
		public SB_ProfileVO DeleteProfileData(SB_ProfileVO profile)
		{
			string folder = GetProfileFolder(profile.profileId);
			// Recursive, so everything else in the folder goes as well.
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
			// No file is left, so this returns a free slot with fresh game records.
			return GetProfileVO(profile.profileId);
		}

		//////////////// PACKS UNLOCKED BY CODE (current profile) ////////////////

		public bool PackIsUnlocked(int packId)
		{
			// Entries match only as whole ids, so with "12,3" pack 1 is not unlocked. An empty
			// list splits into one empty entry, which matches no id.
			return new List<string>(CurrentProfile.unlockedPacks.Split(',')).Contains(packId.ToString());
		}

		public void UnlockPack(int packId)
		{
			if (PackIsUnlocked(packId)) return;
			// The comma goes in only after the first id: "" with 5 gives "5", and then 7 gives
			// "5,7".
			CurrentProfile.unlockedPacks += (CurrentProfile.unlockedPacks.Length > 0 ? "," : "") + packId;
			SaveProfileData(CurrentProfile);
		}

		public void ResetPacks()
		{
			CurrentProfile.unlockedPacks = string.Empty;
			SaveProfileData(CurrentProfile);
		}
	}
}
