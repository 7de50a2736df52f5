using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;
using ValnoNor;

/// <summary>
/// The comics on the device, one folder a story holding its XML (story.xml) and its page pictures
/// (c_page&lt;N&gt;.jpg). The child's own stories live under the data folder (StoriesRootFolder) and are
/// named "user_&lt;time&gt;"; the bundled (premade) ones ship in the streaming assets' "Stories" folder,
/// one folder a chapter named "&lt;story&gt;_&lt;chapter number&gt;" (e.g. "story_1"; the story's name
/// holds no "_"), with a story_config.xml (see GetStoryConfig) and maybe a locale sub-folder holding a
/// translated story.xml. A user story's id is its folder name; a premade story's id is "/" + its
/// folder name.
/// </summary>
public class StoryManager
{
	public const int MAX_STORIES = 6;
	public const int STORY_MAX_PAGES = 10;
	public const string STORY_IMAGE_FILENAME = "c_page";

	private const string STORIES_FOLDER = "Stories";
	private const string STORY_XML_FILENAME = "story.xml";
	private const string STORY_CONFIG_FILENAME = "story_config.xml";
	private const string USER_STORY_PREFIX = "user_";

	private static StoryManager _instance;

	public static StoryManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new StoryManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// The folder of the child's own stories.
	/// </summary>
	public string StoriesRootFolder
	{
		get { return Application.persistentDataPath + "/" + STORIES_FOLDER; }
	}

	/// <summary>
	/// The folder of the bundled stories.
	/// </summary>
	private string PremadeStoriesRootFolder
	{
		get { return Application.streamingAssetsPath + "/" + STORIES_FOLDER; }
	}

	/// <summary>
	/// Every story folder, premade ones first, each set in name order (user names follow their time of
	/// making).
	/// </summary>
	public string[] StoriesContentFolders
	{
		get
		{
			ArrayList folders = new ArrayList();
			folders.AddRange(GetSubFolders(PremadeStoriesRootFolder));
			folders.AddRange(GetSubFolders(StoriesRootFolder));
			return (string[])folders.ToArray(typeof(string));
		}
	}

	/// <summary>
	/// A user story id that no folder has yet.
	/// </summary>
	public string GenerateUniqueName()
	{
		string name = USER_STORY_PREFIX + DateTime.Now.ToString("yyyyMMddHHmmssfff");
		string uniqueName = name;
		for (int n = 1; Directory.Exists(StoriesRootFolder + "/" + uniqueName); n++)
		{
			uniqueName = name + n;
		}
		return uniqueName;
	}

	/// <summary>
	/// Writes the story XML into its story's folder, made when missing, and returns the file's path. The
	/// text starts with a UTF-8 byte order mark: the readers drop the first character before parsing.
	/// </summary>
	public string SaveStory(string storyXml, string storyId)
	{
		string folder = GetFilePath(storyId);
		Directory.CreateDirectory(folder);

		string path = folder + "/" + STORY_XML_FILENAME;
		File.WriteAllText(path, storyXml, new UTF8Encoding(true));
		return path;
	}

	/// <summary>
	/// The story folders that can be opened. A user story folder without its XML (a broken save) is
	/// deleted; a premade one is left out.
	/// </summary>
	public ArrayList SanitizeFolders()
	{
		ArrayList folders = new ArrayList();
		foreach (string folder in StoriesContentFolders)
		{
			if (File.Exists(folder + "/" + STORY_XML_FILENAME))
			{
				folders.Add(folder);
			}
			else if (IsUserStory(folder))
			{
				Directory.Delete(folder, true);
			}
		}
		return folders;
	}

	/// <summary>
	/// The id of the story in a folder: its name, with a "/" in front for a premade story.
	/// </summary>
	public string GetStoryID(string storyFolder)
	{
		string name = Path.GetFileName(storyFolder.TrimEnd('/', '\\'));
		return IsUserStory(name) ? name : "/" + name;
	}

	/// <summary>
	/// The story XML file in a story folder.
	/// </summary>
	public FileInfo GetStoryXML(string storyFolder)
	{
		return new FileInfo(storyFolder + "/" + STORY_XML_FILENAME);
	}

	/// <summary>
	/// The story XML of an id given with or without its leading "/" (a premade story's translated one when
	/// there is one), or null when that story is not on the device.
	/// </summary>
	public FileInfo GetStoryXMLByID(string storyId)
	{
		string folder = GetFilePath(storyId);
		if (!IsUserStoryId(storyId) && Directory.Exists(folder + GetLocaleSubFolder()))
		{
			folder += GetLocaleSubFolder();
		}

		FileInfo xmlFile = GetStoryXML(folder);
		return xmlFile.Exists ? xmlFile : null;
	}

	/// <summary>
	/// The folder of a story, by id given with or without its leading "/".
	/// </summary>
	public string GetFilePath(string storyId)
	{
		string name = storyId.Replace("/", string.Empty).Replace("\\", string.Empty);
		return (IsUserStoryId(name) ? StoriesRootFolder : PremadeStoriesRootFolder) + "/" + name;
	}

	/// <summary>
	/// The picture of a story's page, e.g. "&lt;story folder&gt;/c_page3.jpg".
	/// </summary>
	public string GetImageFilePath(string storyId, int pageNum, string extension)
	{
		return GetFilePath(storyId) + "/" + STORY_IMAGE_FILENAME + pageNum + extension;
	}

	/// <summary>
	/// Whether a story, given by its folder or its id, is one the child made.
	/// </summary>
	public bool IsUserStory(string storyFolderOrId)
	{
		return Path.GetFileName(storyFolderOrId.TrimEnd('/', '\\')).StartsWith(USER_STORY_PREFIX);
	}

	/// <summary>
	/// Whether a story id is one of the child's own stories.
	/// </summary>
	public bool IsUserStoryId(string storyId)
	{
		return IsUserStory(storyId);
	}

	/// <summary>
	/// The id of a premade story's next chapter (the number after the last "_" plus one), in the form
	/// given; empty when the id has no chapter number.
	/// </summary>
	public string GetNextStoryID(string storyId)
	{
		return GetChapterID(storyId, 1);
	}

	/// <summary>
	/// The id of a premade story's previous chapter, in the form given; empty for a first chapter or an
	/// id with no chapter number.
	/// </summary>
	public string GetPreviousStoryID(string storyId)
	{
		return GetChapterID(storyId, -1);
	}

	private string GetChapterID(string storyId, int step)
	{
		int separator = storyId.LastIndexOf("_");
		int chapter;
		if (separator < 0 || !int.TryParse(storyId.Substring(separator + 1), out chapter) || chapter + step < 1)
		{
			return string.Empty;
		}
		return storyId.Substring(0, separator + 1) + (chapter + step);
	}

	/// <summary>
	/// A premade chapter's story config, read from story_config.xml in its folder:
	/// &lt;story name="The story's name" chapters="2" finalChapter="story_2"/&gt;. Null when the story
	/// has none (user stories).
	/// </summary>
	public StoryConfig GetStoryConfig(string storyId)
	{
		string path = GetFilePath(storyId) + "/" + STORY_CONFIG_FILENAME;
		if (!File.Exists(path))
		{
			return null;
		}

		XmlDocument doc = new XmlDocument();
		doc.Load(path);
		XmlElement root = doc.DocumentElement;

		StoryConfig config = new StoryConfig();
		config.Name = root.GetAttribute("name");
		config.FinalChapterName = root.GetAttribute("finalChapter");
		config.NumChapters = int.Parse(root.GetAttribute("chapters"));
		return config;
	}

	/// <summary>
	/// The sub-folder of a premade story that holds its text in the app's language, to append to the
	/// story's folder: "/" + the locale id.
	/// </summary>
	public string GetLocaleSubFolder()
	{
		return "/" + SB_Globals.LOCALE_ID;
	}

	/// <summary>
	/// The files with the given extension in a story folder (its page pictures), as FileInfo in name
	/// order.
	/// </summary>
	public ArrayList GetStoryImages(string storyFolder, string extension)
	{
		ArrayList images = new ArrayList();
		if (Directory.Exists(storyFolder))
		{
			string[] files = Directory.GetFiles(storyFolder, "*" + extension);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string file in files)
			{
				images.Add(new FileInfo(file));
			}
		}
		return images;
	}

	private string[] GetSubFolders(string root)
	{
		if (!Directory.Exists(root))
		{
			return new string[0];
		}

		string[] folders = Directory.GetDirectories(root);
		Array.Sort(folders, StringComparer.Ordinal);
		return folders;
	}
}
