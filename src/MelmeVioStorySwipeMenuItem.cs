/*
 * Builds one swipe-menu entry for a whole story. SetupItem records the story's id, file, number
 * and folder. It previews the story with its page-0 image, loaded as a scaled sprite under
 * "Content", or logs an error if that file is missing. The delete-button handling matches the page
 * item: once SetupNewBtn hides the button, DeletePressed reports false, and otherwise it tests the
 * point against the button's BoxCollider2D.
 */
using UnityEngine;
using System.IO;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.CALVOZO;

public class MelmeVioStorySwipeMenuItem : SwipeMenuItem
{
	public string pageName = string.Empty;
	public string storyID = string.Empty;
	public string storyFile = string.Empty;
	public int fileNum = -1;
	public string storyFolder = string.Empty;

    /// <summary>
    /// sstoryFolder is optional and defaults to an empty string.
    /// </summary>
    public void SetupItem(string sstoryID, string sstoryFile, int sfileNum, string sstoryFolder="")
    {
        storyFolder = sstoryFolder;
		storyID	=	sstoryID;
		storyFile = sstoryFile;
		fileNum = sfileNum;
        // Page number 0 is fixed here, so every story shows its first image as the thumbnail.
        pageName = StoryManager.instance.GetFilePath(storyID) + "/" + StoryManager.STORY_IMAGE_FILENAME + "0.jpg";
		
		if(File.Exists(pageName))
		{
			CALVOZOScaledSprite image =  CALVOZOSpriteMaker.CreateScaledSprite(transform.Find("Content").gameObject);
			image.LoadImage("file:///" + pageName);
			GameObject gImage = image.gameObject;
			gImage.transform.parent = transform.Find("Content").gameObject.transform;
			SpriteRenderer renderer =  gImage.GetComponent<SpriteRenderer>();
			renderer.sortingOrder = 14;
		}
		else
		{
			Debug.LogError("NOT FOUND " + pageName);
		}

		// Content is reset to full scale here, while the page item uses 0.75.
		transform.Find("Content").gameObject.transform.localScale = new Vector2(1f,1f);

	}
    public void SetupNewBtn()
    {
        transform.Find("btn_delete").gameObject.SetActive(false);
    }
    public bool DeletePressed(Vector2 pos)
    {
        if (!transform.Find("btn_delete").gameObject.activeSelf)
        {
            return false;
        }
        BoxCollider2D box = transform.Find("btn_delete").gameObject.GetComponent<BoxCollider2D>();

        // OverlapPoint expects a world-space point, so pos must already be converted from screen
        // coordinates.
        if (box.OverlapPoint(pos))
        {
            return true;
        }
        return false;
    }
	protected void OnDestroy()
	{
		base.OnDestroy();
	}
}
