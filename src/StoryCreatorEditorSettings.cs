/*
 * Holds the story being edited, its file and parsed XML, the page count and the page currently
 * open, shared between the story creator scenes through GameConfig.STORY_EDITOR_SETTINGS.
 */
using UnityEngine;
using System.Xml;
using ValnoNor.MelmeVio.Games.StoryCreator;

public class StoryCreatorEditorSettings
{
	public string StoryID		= string.Empty;
	public string StoryFile		= string.Empty;

	public XmlDocument StoryXML;
	public int NumberOfPages;
	public StoryPageData CurrentPageData = new StoryPageData();

	public StoryCreatorEditorSettings(){}

	/// <summary>
	/// Leaves NumberOfPages as it is; the scenes set it after counting pages.
	/// </summary>
	public void Reset()
	{
		StoryID					= string.Empty;
		StoryFile				= string.Empty;
		StoryXML				= null;

		CurrentPageData.Reset();
	}

	public new string ToString()
	{
		string s				= "[StoryCreatorEditorSettings] ";
		s						+= "\n\t\tStoryID: " 				+ StoryID;
		s						+= "\n\t\tStoryFile: " 				+ StoryFile;
		s						+= "\n\t\tNumberOfPages: " 			+ NumberOfPages;
		s						+= "\n\t\tCurrentPageData: " 			+ CurrentPageData.ToString();

		return s;
	}
}
