using System;
using System.Collections;
using System.IO;
using ValnoNor.User;

/// <summary>
/// The child's monsters, kept with the current profile: one folder a monster under
/// "&lt;profile folder&gt;/monsters", named by the monster's id and holding its picture (PNG). A monster's
/// asset name (MelmeVioPackAsset.assetName) is its picture's path below the profile folder,
/// e.g. "monsters/&lt;id&gt;/&lt;id&gt;.png".
/// </summary>
public class MonsterManager
{
	private const string MONSTERS_FOLDER = "monsters";

	private static MonsterManager _instance;

	public static MonsterManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new MonsterManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// The folder of the current profile's monsters.
	/// </summary>
	public string MonstersRootFolder
	{
		get { return SB_UserProfileManager.instance.CurrentProfileFolder + "/" + MONSTERS_FOLDER; }
	}

	/// <summary>
	/// The monster folders, in name order.
	/// </summary>
	public string[] MonstersContentFolders
	{
		get
		{
			if (!Directory.Exists(MonstersRootFolder))
			{
				return new string[0];
			}

			string[] folders = Directory.GetDirectories(MonstersRootFolder);
			Array.Sort(folders, StringComparer.Ordinal);
			return folders;
		}
	}

	/// <summary>
	/// Deletes the monster folders that hold no picture (a monster never finished saving).
	/// </summary>
	public void SanitizeFolders()
	{
		foreach (string folder in MonstersContentFolders)
		{
			if (GetMonsterPNGs(folder).Count == 0)
			{
				Directory.Delete(folder, true);
			}
		}
	}

	/// <summary>
	/// The id of the monster in a folder: the folder's name.
	/// </summary>
	public string GetMonsterID(string monsterFolder)
	{
		return Path.GetFileName(monsterFolder.TrimEnd('/', '\\'));
	}

	/// <summary>
	/// The PNG files in a monster's folder, as FileInfo in name order.
	/// </summary>
	public ArrayList GetMonsterPNGs(string monsterFolder)
	{
		ArrayList pngs = new ArrayList();
		string[] files = Directory.GetFiles(monsterFolder, "*.png");
		Array.Sort(files, StringComparer.Ordinal);
		foreach (string file in files)
		{
			pngs.Add(new FileInfo(file));
		}
		return pngs;
	}
}
