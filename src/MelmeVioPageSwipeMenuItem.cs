/*
 * Builds one swipe-menu entry for a story page. SetupItem makes a jpg path from the current
 * story's folder and the page number, then loads that image as a scaled sprite under the "Content"
 * child, or logs an error if the file is missing. SetupNewBtn hides the delete button.
 * DeletePressed hit-tests a point against that button's collider.
 */
using UnityEngine;
using ValnoNor.UI.SwipeMenu;
using System.IO;
using ValnoNor.CALVOZO;
using ValnoNor.MelmeVio.Games.StoryCreator;

public class MelmeVioPageSwipeMenuItem : SwipeMenuItem
{
	public StoryPageData pageData;
	public string pageName = string.Empty;

    public void SetupItem(StoryPageData data)
    {

        // For page 3 the path is the story folder, then "/", then STORY_IMAGE_FILENAME, then
        // "3.jpg".
        pageName = StoryManager.instance.GetFilePath(ValnoNor.MelmeVio.Games.StoryCreator.GameConfig.STORY_EDITOR_SETTINGS.StoryID) + "/" + StoryManager.STORY_IMAGE_FILENAME + data.PageNum + ".jpg" ;
		pageData = data;
		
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

		// This scale is applied even when no image was loaded.
		transform.Find("Content").gameObject.transform.localScale = new Vector2(0.75f,0.75f);
	}
	public void SetupNewBtn()
	{
		transform.Find("btn_delete").gameObject.SetActive(false);
	}
	public bool DeletePressed(Vector2 pos)
	{
		// After SetupNewBtn, this check makes DeletePressed always return false.
		if(!transform.Find("btn_delete").gameObject.activeSelf)
		{
			return false;
		}
		BoxCollider2D box = transform.Find("btn_delete").gameObject.GetComponent<BoxCollider2D>();
		
		if(box.OverlapPoint(pos))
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
