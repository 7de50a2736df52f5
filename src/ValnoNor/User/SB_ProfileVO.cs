using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Data;

namespace ValnoNor.User
{
	/// <summary>
	/// One profile slot: the child's name and picture, the games' records, collected stickers, unlocked and installed packs,
	/// and the story creator's tutorial step. An empty name means the slot is free.
	/// </summary>
	public class SB_ProfileVO
	{
		public int profileId;
		public string name = string.Empty;
		public string avatarId = string.Empty;
		public Texture customProfilePic;
		public List<GameDataVO> gameData = new List<GameDataVO>();
		/// <summary>Sticker ids, comma separated.</summary>
		public string collectedStickers = string.Empty;
		/// <summary>Pack ids unlocked by code, comma separated.</summary>
		public string unlockedPacks = string.Empty;
		public KeyValueObject installedIAPPacks = new KeyValueObject();
		public int tutorialNum;
	}
}
