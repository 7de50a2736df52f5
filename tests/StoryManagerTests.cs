/*
 * Checks the story and monster folder managers against real files on disk. Each test writes story
 * or monster files, either through the managers or directly, then asks the managers for ids,
 * paths, folder lists and chapter links. SaveStory is the shared helper: it writes a one-page
 * story under a fresh unique name and returns the saved XML path, from which the tests derive the
 * folder and the id. The chapter test points the bundled-assets root at a test folder and restores
 * it in a finally block.
 */
using System.Collections;
using System.IO;
using System.Xml;
using UnityEngine;
using ValnoNor.User;
using ValnoNor.Utils;
using Xunit;

namespace Tests
{
	public class StoryManagerTests : HostTest
	{
		readonly StoryManager _stories = StoryManager.instance;

		string SaveStory()
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<story><page number=\"0\" layoutType=\"Page0\" /></story>");
			// The story is written as beautified XML. The returned path is the full path of the
			// saved XML file, which the tests compare against FullName from the lookups.
			return _stories.SaveStory(SB_Utils.BeautifyXML(doc), _stories.GenerateUniqueName());
		}

		[Fact]
		public void ASavedStoryReadsAsItsReadersReadItAndIsFoundByIdWithOrWithoutSlash()
		{
			string path = SaveStory();
			string folder = Path.GetDirectoryName(path);
			// The id is taken from the story's folder, not from the XML path. The lookups below
			// accept it with or without a leading slash.
			string id = _stories.GetStoryID(folder);

			// The readers drop the first character of the text, then parse the rest.
			StringReader text = new StringReader(new WWW("file:///" + path).text);
			text.Read();
			XmlDocument read = new XmlDocument();
			read.LoadXml(text.ReadToEnd());
			Assert.Equal("Page0", read.SelectSingleNode("story/page/@layoutType").Value);

			Assert.Equal(path, _stories.GetStoryXMLByID(id).FullName);
			Assert.Equal(path, _stories.GetStoryXMLByID("/" + id).FullName);
			Assert.True(_stories.IsUserStory(folder));
			Assert.True(_stories.IsUserStoryId(id));
			Assert.Equal(folder, _stories.GetFilePath(id));
		}

		[Fact]
		public void SanitizeFoldersDeletesAUserStoryFolderLeftWithoutItsXml()
		{
			string saved = Path.GetDirectoryName(SaveStory());
			// A folder under the stories root that never gets a story XML written into it.
			string broken = _stories.StoriesRootFolder + "/" + _stories.GenerateUniqueName();
			Directory.CreateDirectory(broken);

			// The returned list holds only the folders that remain. The saved story stays, while
			// the XML-less folder is left out and also deleted from disk.
			ArrayList folders = _stories.SanitizeFolders();

			Assert.Contains(saved, folders.ToArray());
			Assert.DoesNotContain(broken, folders.ToArray());
			Assert.False(Directory.Exists(broken));
		}

		[Fact]
		public void APremadeChapterHasASlashedIdItsTranslationItsConfigAndNextAndPreviousChapters()
		{
			string streamingAssets = Engine.StreamingAssetsRoot;
			// Points bundled assets at a folder under the test data, so the chapter written below
			// is the only premade story found. The finally block puts the original root back even
			// if an assertion throws.
			Engine.StreamingAssetsRoot = Path.Combine(Data, "StreamingAssets");
			try
			{
				string chapter = Engine.StreamingAssetsRoot + "/Stories/story_1";
				Directory.CreateDirectory(chapter + "/en");
				File.WriteAllText(chapter + "/story.xml", "\uFEFF<story/>");
				File.WriteAllText(chapter + "/en/story.xml", "\uFEFF<story/>");
				// The config names story_2 as the final chapter, which GetStoryConfig exposes as
				// FinalChapterName further down.
				File.WriteAllText(chapter + "/story_config.xml", "<story name=\"Comic\" chapters=\"2\" finalChapter=\"story_2\"/>");

				string id = _stories.GetStoryID(chapter);
				// Premade ids carry a leading slash, and neither the id nor the folder counts as a
				// user story.
				Assert.Equal("/story_1", id);
				Assert.False(_stories.IsUserStoryId(id));
				Assert.False(_stories.IsUserStory(chapter));
				Assert.Equal(new ArrayList { chapter }, _stories.SanitizeFolders());

				// When an en subfolder exists, the lookup returns the translated XML instead of
				// the root story.xml.
				Assert.Equal(chapter + "/en/story.xml", _stories.GetStoryXMLByID("story_1").FullName);
				// No story_2 folder is ever written, so looking up the next chapter's XML finds
				// nothing.
				Assert.Null(_stories.GetStoryXMLByID("/" + _stories.GetNextStoryID("story_1")));
				Assert.Equal("story_1", _stories.GetPreviousStoryID("story_2"));
				// The first chapter has no previous chapter, and this comes back as an empty
				// string rather than null.
				Assert.Equal(string.Empty, _stories.GetPreviousStoryID("story_1"));
				Assert.Equal("story_2", _stories.GetStoryConfig(id).FinalChapterName);
			}
			finally
			{
				Engine.StreamingAssetsRoot = streamingAssets;
			}
		}

		[Fact]
		public void AMonstersPictureIsListedFromItsFolderUnderTheProfileAndAnEmptyFolderGoes()
		{
			// Profile 0 is made current because the monsters root sits under the current profile's
			// folder, as the PNG path asserted below shows.
			SB_UserProfileManager.instance.CurrentProfile = SB_UserProfileManager.instance.GetProfileVO(0);
			MonsterManager monsters = MonsterManager.instance;
			string monster = monsters.MonstersRootFolder + "/monster1";
			Directory.CreateDirectory(monster);
			// Encoding a 2x2 texture gives a real PNG file, named after its folder.
			File.WriteAllBytes(monster + "/monster1.png", new Texture2D(2, 2).EncodeToPNG());
			Directory.CreateDirectory(monsters.MonstersRootFolder + "/unfinished");

			// After sanitizing, only the folder with a picture is among the content folders; the
			// empty unfinished folder is not listed.
			monsters.SanitizeFolders();

			Assert.Equal(new[] { monster }, monsters.MonstersContentFolders);
			Assert.Equal("monster1", monsters.GetMonsterID(monster));
			FileInfo png = (FileInfo)monsters.GetMonsterPNGs(monster)[0];
			Assert.Equal(SB_UserProfileManager.instance.CurrentProfileFolder + "/monsters/monster1/monster1.png", png.FullName);
		}
	}
}
