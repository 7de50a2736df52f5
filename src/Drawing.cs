/*
 * Saves and restores a colouring picture by reading or replacing the pixels of the texture behind
 * the sprite at DrawAreas/DrawingArea1/DrawingArea. SaveDrawing and IterateLoadDrawing both key
 * the file as the current profile id, an underscore, then drawingName, so the two must agree on
 * drawingName. LoadDrawing instead takes an explicit file name. Loading writes into the existing
 * sprite texture in place, so the picture on screen changes with no sprite swap. ClearMat hands
 * the reset to the DrawingArea component, and IsBuilt reports whether a keyed load succeeded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Utils;
using ValnoNor.User;
using System.IO;
using ValnoNor.InAppPurchasing.Shop;

public class Drawing : MonoBehaviour 
{
	public string	drawingName=string.Empty;
	/// <summary>
	/// Set only by IterateLoadDrawing when its load returns a texture; nothing here sets it back to
	/// false.
	/// </summary>
	public bool		_loaded;
	
	void Start () 
	{
		
	}
		
	
	public void SaveDrawing()
	{
		GameObject drawAreas = transform.Find("DrawAreas").gameObject;
		SpriteRenderer rd 			= drawAreas.transform.Find("DrawingArea1/DrawingArea").gameObject.GetComponent<SpriteRenderer>();
		Texture2D tex					= rd.sprite.texture;
		SB_TextureLoader.SaveTexture(SB_UserProfileManager.instance.CurrentProfile.profileId+"_"+drawingName, tex);
	}
	
	public void LoadDrawing(string filename)
	{
		GameObject drawAreas = transform.Find("DrawAreas").gameObject;
		SpriteRenderer rd 			= drawAreas.transform.Find("DrawingArea1/DrawingArea").gameObject.GetComponent<SpriteRenderer>();
		Texture2D tex				= rd.sprite.texture;
		string fileToLoad			= SB_ShopUtils.GetLocalAssetDirectoryPath()+"/colourin/"+filename;
		// LoadTexture is a coroutine and finishes on later frames, so the texture may not hold the
		// file yet when this method returns.
		StartCoroutine(SB_TextureLoader.LoadTexture(fileToLoad,tex));
	}


	public IEnumerator IterateLoadDrawing()
	{
		GameObject drawAreas 		= transform.Find("DrawAreas").gameObject;
		SpriteRenderer rd 			= drawAreas.transform.Find("DrawingArea1/DrawingArea").gameObject.GetComponent<SpriteRenderer>();
		Texture2D tex				= rd.sprite.texture;
		
		Texture2D mtexture			= null;
		// The callback runs only if the file exists, so a missing file leaves mtexture null and
		// _loaded unchanged.
		yield return StartCoroutine(loadAsset(SB_UserProfileManager.instance.CurrentProfile.profileId+"_"+drawingName, tex, (Texture2D value) => 
		{       
    		mtexture = value;
 		}));	
		
		if(mtexture!=null)
		{
			_loaded = true;
		}
	}

	/// <summary>
	/// Calls result only once a file exists: with the texture on success, or with null after a WWW
	/// error, after 10 seconds or when the file does not decode.
	/// </summary>
	private IEnumerator loadAsset(string fname, Texture2D tex, System.Action<Texture2D> result)
    {
		string fileToLoad			= SB_ShopUtils.GetLocalAssetDirectoryPath()+"/colourin/"+fname;
		Debug.LogError("[MatDrawing] loadAsset() Attempting to load from: "+fileToLoad);
		
		if(File.Exists(fileToLoad))
		{
			fileToLoad = "file://"+fileToLoad;
	        WWW www = new WWW(fileToLoad);
	        const float elapseTimeout = 10.0f;
	        float elapsedTime = 0.0f;
	        while (!www.isDone) 
	        {
	            elapsedTime += Time.deltaTime;
	            // The timeout counts frame time, so a paused or very slow frame rate stretches the
	            // real wait.
	            if (elapsedTime >= elapseTimeout) 
	            {
	                break;
	            }
	            yield return null; // this is a coroutine
	        }
	
	        if (!www.isDone || !string.IsNullOrEmpty(www.error)) 
	        {
	            www.Dispose();
	            result(null);
	            yield break;
	        }

	        byte[] bytes = www.bytes;
	        // LoadImage replaces tex's contents with the decoded image, and it returns false when
	        // the bytes do not decode.
	        bool loaded = tex.LoadImage(bytes);
			www.Dispose();
			www = null;
	        result(loaded ? tex : null);
		}
		else
		{
			yield return null; // this is a coroutine
		}
    }
	
	public void ClearMat()
	{
		GameObject drawAreas 		= transform.Find("DrawAreas").gameObject;
		DrawingArea area 			= drawAreas.transform.Find("DrawingArea1/DrawingArea").gameObject.GetComponent<DrawingArea>();
		area.resetArea();
	}
	
	public bool IsBuilt()
	{
		return _loaded;
	}
}
