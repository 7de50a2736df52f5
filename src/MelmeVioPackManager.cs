using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.User;

/// <summary>
/// The app's content: installs the default pack on the first run, and hands out the assets of the installed packs by
/// type. An asset is locked when its pack XML says so, or when its pack is not the default pack and the current
/// profile has not installed it (installedIAPPacks); nothing here unlocks an asset.
/// </summary>
public class MelmeVioPackManager
{
	private const string PACK_XML_FILENAME = "pack.xml";
	private const string THUMBNAIL_PREFIX = "c_";
	private const int THUMBNAIL_MAX_SIZE = 256;
	private const int INSTALL_FILES_PER_FRAME = 4;

	private static MelmeVioPackManager _instance;

	private string _dataPath;
	private MonoBehaviour _installer;
	private List<MelmeVioPackManagerQueuedCall> _queuedCalls = new List<MelmeVioPackManagerQueuedCall>();

	public static MelmeVioPackManager instance
	{
		get
		{
			// A new data folder (a test's) starts a new manager.
			if (_instance == null || _instance._dataPath != Application.persistentDataPath)
			{
				_instance = new MelmeVioPackManager();
				_instance._dataPath = Application.persistentDataPath;
			}
			return _instance;
		}
	}

	//////////////// DEFAULT PACK ////////////////

	/// <summary>
	/// True when the default pack is installed. Otherwise starts installing it, in the background on the caller (a
	/// coroutine, a few files a frame), and returns false; DefaultPackInstalled turns true when it is done.
	/// </summary>
	public bool CheckDefaultPackInstalled(MonoBehaviour caller)
	{
		if (DefaultPackInstalled())
		{
			return true;
		}

		// An install whose caller has gone ended with it; the new caller starts it again.
		if (_installer == null)
		{
			_installer = caller;
			caller.StartCoroutine(InstallDefaultPack());
		}
		return false;
	}

	public bool DefaultPackInstalled()
	{
		return SB_LocalPackManager.instance.HasPackXML(SB_PackManager.instance.DefaultPackId);
	}

	/// <summary>
	/// Copies the files of StreamingAssets/&lt;default pack id&gt;/ into the local asset folder, then saves its
	/// pack.xml, which marks the pack installed, and answers the calls that waited for it.
	/// </summary>
	private IEnumerator InstallDefaultPack()
	{
		string packId = SB_PackManager.instance.DefaultPackId;
		string source = Path.Combine(Application.streamingAssetsPath, packId);
		string target = SB_ShopUtils.GetLocalAssetDirectoryPath();
		Debug.Log("Installing the default pack " + packId);

		string[] files = Directory.GetFiles(source, "*", SearchOption.AllDirectories);
		for (int i = 0; i < files.Length; i++)
		{
			string relativePath = files[i].Substring(source.Length + 1);
			if (relativePath != PACK_XML_FILENAME)
			{
				string destination = Path.Combine(target, relativePath);
				Directory.CreateDirectory(Path.GetDirectoryName(destination));
				File.Copy(files[i], destination, true);
			}
			if (i % INSTALL_FILES_PER_FRAME == INSTALL_FILES_PER_FRAME - 1)
			{
				yield return null;
			}
		}

		XmlDocument packXML = new XmlDocument();
		packXML.Load(Path.Combine(source, PACK_XML_FILENAME));
		SB_LocalPackManager.instance.SavePackXML(packId, packXML);
		SB_PackManager.instance.CheckDownloadedPacks();
		_installer = null;
		Debug.Log("Default pack " + packId + " installed");

		foreach (MelmeVioPackManagerQueuedCall call in _queuedCalls.ToArray())
		{
			_queuedCalls.Remove(call);
			if (call.function == "GetPackAsset")
			{
				GetPackAsset(call.assetType, call.filterById, call.callback);
			}
			else
			{
				GetPackAssetList(call.assetType, call.callback, call.filterById);
			}
		}
	}

	/// <summary>
	/// While the default pack installs, a request waits for it.
	/// </summary>
	private bool QueueWhileInstalling(string function, MelmeVioAssetType assetType, Action<List<MelmeVioPackAsset>> callback, string filterById)
	{
		if (_installer == null)
		{
			return false;
		}
		MelmeVioPackManagerQueuedCall call = new MelmeVioPackManagerQueuedCall();
		call.function = function;
		call.assetType = assetType;
		call.monobehaviour = _installer;
		call.callback = callback;
		call.filterById = filterById;
		_queuedCalls.Add(call);
		return true;
	}

	//////////////// ASSETS ////////////////

	/// <summary>
	/// The assets of a type from every installed pack, lower priority first; with filterById, only the assets of that
	/// id (e.g. the poses of one character). Each call hands out new assets.
	/// </summary>
	public void GetPackAssetList(MelmeVioAssetType assetType, Action<List<MelmeVioPackAsset>> callback, string filterById = "")
	{
		if (QueueWhileInstalling("GetPackAssetList", assetType, callback, filterById))
		{
			return;
		}

		List<MelmeVioPackAsset> assets = LoadAssets(assetType);
		if (filterById.Length > 0)
		{
			assets = assets.FindAll(asset => asset.id == filterById);
		}
		callback(assets);
	}

	/// <summary>
	/// The assets of a type whose assetName is file (the name a story file saves).
	/// </summary>
	public List<MelmeVioPackAsset> GetPackAssetList(MelmeVioAssetType assetType, string file)
	{
		return LoadAssets(assetType).FindAll(asset => asset.assetName == file);
	}

	/// <summary>
	/// The assets of a type whose id or assetName is assetId.
	/// </summary>
	public void GetPackAsset(MelmeVioAssetType assetType, string assetId, Action<List<MelmeVioPackAsset>> callback)
	{
		if (QueueWhileInstalling("GetPackAsset", assetType, callback, assetId))
		{
			return;
		}
		callback(LoadAssets(assetType).FindAll(asset => asset.id == assetId || asset.assetName == assetId));
	}

	private List<MelmeVioPackAsset> LoadAssets(MelmeVioAssetType assetType)
	{
		string defaultPackId = SB_PackManager.instance.DefaultPackId;
		List<string> packIds = SB_LocalPackManager.instance.GetPackIds();
		// The default pack's assets come first among those of one priority.
		if (packIds.Remove(defaultPackId))
		{
			packIds.Insert(0, defaultPackId);
		}

		List<MelmeVioPackAsset> assets = new List<MelmeVioPackAsset>();
		foreach (string packId in packIds)
		{
			MelmeVioPackContents contents = new MelmeVioPackContents(SB_LocalPackManager.instance.GetPackXML(packId));
			bool packInstalled = packId == defaultPackId || IsInstalledForCurrentProfile(packId);
			foreach (MelmeVioPackAsset asset in GetAssetsOfType(contents, assetType))
			{
				if (!packInstalled)
				{
					asset.locked = true;
				}
				assets.Add(asset);
			}
		}
		return assets.OrderBy(asset => asset.priority).ToList();
	}

	private bool IsInstalledForCurrentProfile(string packId)
	{
		SB_ProfileVO profile = SB_UserProfileManager.instance.CurrentProfile;
		return profile != null && "true".Equals(profile.installedIAPPacks.GetValue(packId));
	}

	/// <summary>
	/// The pack's list for a type; empty for a type that no pack group holds (monster creations, subtypes).
	/// </summary>
	private ArrayList GetAssetsOfType(MelmeVioPackContents contents, MelmeVioAssetType assetType)
	{
		switch (assetType)
		{
			case MelmeVioAssetType.Background: return contents.Backgrounds;
			case MelmeVioAssetType.ColouringIn: return contents.ColourIn;
			case MelmeVioAssetType.AllCharacters: return contents.Characters;
			case MelmeVioAssetType.Doctor: return contents.Doctors;
			case MelmeVioAssetType.Companion: return contents.Companions;
			case MelmeVioAssetType.Monster: return contents.Monsters;
			case MelmeVioAssetType.Prop: return contents.Props;
			case MelmeVioAssetType.VisualEffect: return contents.VisualEffects;
			case MelmeVioAssetType.SoundEffect: return contents.Sounds;
			case MelmeVioAssetType.SpeechBubble: return contents.SpeechBubbles;
			case MelmeVioAssetType.Biography: return contents.Bios;
			case MelmeVioAssetType.MonsterMakerParts: return contents.MonsterMakerParts;
			default: return new ArrayList();
		}
	}

	//////////////// THUMBNAILS ////////////////

	/// <summary>
	/// The thumbnail of an image asset (full path): c_&lt;name&gt;.png beside it, no bigger than THUMBNAIL_MAX_SIZE
	/// a side. It is made from the asset when it is missing and the asset is there.
	/// </summary>
	public string GetCarouselImageFilename(string assetPath)
	{
		string thumbnail = Path.Combine(Path.GetDirectoryName(assetPath), THUMBNAIL_PREFIX + Path.GetFileNameWithoutExtension(assetPath) + ".png");
		if (!File.Exists(thumbnail) && File.Exists(assetPath))
		{
			Texture2D image = new Texture2D(2, 2);
			image.LoadImage(File.ReadAllBytes(assetPath));
			File.WriteAllBytes(thumbnail, Shrink(image).EncodeToPNG());
		}
		return thumbnail;
	}

	private Texture2D Shrink(Texture2D image)
	{
		int longestSide = Math.Max(image.width, image.height);
		if (longestSide <= THUMBNAIL_MAX_SIZE)
		{
			return image;
		}

		float scale = (float)THUMBNAIL_MAX_SIZE / longestSide;
		int width = Math.Max(1, (int)(image.width * scale));
		int height = Math.Max(1, (int)(image.height * scale));
		Color[] pixels = image.GetPixels();
		Color[] thumbnailPixels = new Color[width * height];
		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				thumbnailPixels[y * width + x] = pixels[(int)(y / scale) * image.width + (int)(x / scale)];
			}
		}
		Texture2D thumbnailImage = new Texture2D(width, height);
		thumbnailImage.SetPixels(thumbnailPixels);
		thumbnailImage.Apply();
		return thumbnailImage;
	}
}
