/// <summary>
/// StoryConfig contains the basic info about a story
/// </summary>
public class StoryConfig
{
	public string Name = "";
    public string FinalChapterName = "";
    public int NumChapters;

    /// <summary>
    /// This hides object.ToString, so it is not used when the object is referenced as object.
    /// </summary>
    public string ToString()
    {
        return "[StoryConfig] Name: " + Name + ", NumChapters: " + NumChapters + ", FinalChapterName: " + FinalChapterName;
    }
}
