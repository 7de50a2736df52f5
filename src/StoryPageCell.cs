/*
 * Builds one story page from asset data and writes it back out as XML. AddAsset creates a child
 * canvas sprite for each asset and starts loading its image. The load callbacks, OnSpriteLoaded
 * and OnBackgroundLoaded, count down _spritesLoading, record successful sprites in _items, build a
 * speech bubble's text field and position the sound effect icon. PlaySoundEffect downloads the
 * sound effect's audio in a coroutine and plays it on a channel from the sound manager. _items is
 * created in Start, so Start must run before AddAsset or a load callback uses the list.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using ValnoNor;
using ValnoNor.Base;
using ValnoNor.CALVOZO;
using ValnoNor.Utils;
using ValnoNor.Sound;


using ValnoNor.MelmeVio.Games;
using ValnoNor.MelmeVio.Games.StoryCreator;

public class StoryPageCell : SB_Base
{
    /// <summary>
    /// Holds only sprites that finished loading successfully, the sound effect too; failed loads
    /// are never added here, and a replaced background or sound effect is taken out.
    /// </summary>
    private ArrayList _items;

    /// <summary>
    /// The channel that got the most recent successfully downloaded clip; StopSoundEffect stops it
    /// and forgets it.
    /// </summary>
    AudioSource _audioSource;

    /// <summary>
    /// Raised once for each speech bubble whose image loaded, after its text field has been built
    /// and placed.
    /// </summary>
    public Action<CALVOZOCanvasSprite> OnTextAssetCreated;

    /// <summary>
    /// Number of image loads that AddAsset started and whose callback has not run yet; backgrounds,
    /// speech bubbles and other sprites each add one, sound effects add none. For example, a
    /// background plus two sprites gives 3, and SpritesLoaded stays false until all three callbacks
    /// have run.
    /// </summary>
    private int _spritesLoading = 0;

    /// <summary>
    /// Holds the readable flag of the latest AddAsset call; OnSpriteLoaded reads it when it places
    /// a sound icon, so a later AddAsset can change it before an earlier load finishes.
    /// </summary>
    bool _readable = true;

    public StoryPageCell()
    {
    }    

    void Start()
    {
        _items = new  ArrayList();
    }

    public ArrayList Items
    {
        get { return _items; }
    }

    public float Width
    {
        // Taken from the RectTransform's rect, so Size matches the cell's laid-out area.
        get { return this.transform.GetComponent<RectTransform>().rect.width; }
    }
    
    public float Height
    {
        get { return this.transform.GetComponent<RectTransform>().rect.height; }
    }

    public Vector2 Size
    {
        get { return new Vector2(Width, Height); }
    }
    
    public string CellName
    {
        get { return gameObject.name; }
    }
    
    /// <summary>
    /// Returns the sprite at once, before its image is loaded; the sprite only enters _items when
    /// its callback sees a successful load. Backgrounds and sound effects replace any child of the
    /// same name, so a cell keeps one of each, while "Speech" and "Sprite" children can pile up.
    /// </summary>
    public CALVOZOCanvasSprite AddAsset(MelmeVioPackAsset assetData, bool readable = true)
    { 
        _readable = readable;

        string gameObjectName = "Sprite";        
        Action<CALVOZOSprite> onTextureLoadComplete = OnSpriteLoaded;

        // background
        if (assetData.type == MelmeVioAssetType.Background)
        {
            onTextureLoadComplete = OnBackgroundLoaded;
            gameObjectName = "Background";

            Transform backgroundTransform = gameObject.transform.FindChild("Background");
            if (backgroundTransform != null)
            {
                // The old child is taken out of _items before it is destroyed, so the list never
                // keeps the replaced sprite.
                _items.Remove(backgroundTransform.GetComponent<CALVOZOCanvasSprite>());
                Destroy(backgroundTransform.gameObject);
            }
            
            ++_spritesLoading;
        }// we can have ONE audio FX per page
        else if (assetData.type == MelmeVioAssetType.SoundEffect)
        {
            gameObjectName = "SoundEffect";

            // this is not needed
            assetData.flipX = false;
            // These options on the sound effect's asset data are turned off before the sprite is
            // made from that data.
            assetData.flipY = false;
            assetData.scaleX = false;
            assetData.scaleY = false;
            assetData.rotate = false;
            assetData.draggable = false;

            Transform soundFX_Transform = gameObject.transform.FindChild("SoundEffect");
            if (soundFX_Transform != null)
            {
                _items.Remove(soundFX_Transform.GetComponent<CALVOZOCanvasSprite>());
                Destroy(soundFX_Transform.gameObject);
            }
        }
        else if (assetData.type == MelmeVioAssetType.SpeechBubble)
        {
            gameObjectName = "Speech";

            ++_spritesLoading;
        }
        else
        {
            ++_spritesLoading;
        }
                             
        CALVOZOCanvasSprite spr = CALVOZOSpriteMaker.CreateCanvasSprite(this.gameObject, gameObjectName, assetData, onTextureLoadComplete);
        spr.AssetName = assetData.assetName;
        
        if (assetData.type == MelmeVioAssetType.SoundEffect)
        {
            // The sound effect sprite shows the AudioImageFileName icon, while its FileName is the
            // audio that PlaySoundEffect downloads later.
            spr.LoadReadableImage(assetData.AudioImageFileName);
        }
        else
        {
            if (readable) spr.LoadReadableImage(assetData.FileName);
            else spr.LoadImage(assetData.FileName);

            Debug.LogError("RELOADING "+assetData.FileName);
        }
        
        return spr;
    }
    
    /// <summary>
    /// Acts only on sprites in _items, so a sprite whose image is still loading or failed to load
    /// is left alone.
    /// </summary>
    public void RemoveAsset(CALVOZOSprite spr)
    {
        if (_items.Contains(spr))
        {
            Destroy(spr.gameObject);
            _items.Remove(spr);
        }
    }

    public bool SpritesLoaded()
    {
        // Returns true when the counter is zero or below.
        if (_spritesLoading > 0)
        {
            return false;
        }
        
        return true;
    }

    void OnSpriteLoaded(CALVOZOSprite spr)
    {
        // The cast holds because every callback here comes from a sprite made by
        // CreateCanvasSprite.
        CALVOZOCanvasSprite calvozoSpr = (CALVOZOCanvasSprite)spr;
        
        // Decremented whether or not the load succeeded, so a failed image never blocks
        // SpritesLoaded(); a sound effect was never counted, so it is not counted down.
        if (((MelmeVioPackAsset)spr.Data).type != MelmeVioAssetType.SoundEffect) --_spritesLoading;
        
        if (spr.LoadedSuccessfully)
        {
            Debug.LogError("OnSpriteLoaded "+spr.AssetFileName+", w: "+spr.Texture.width+", h: "+spr.Texture.height);

            _items.Add(calvozoSpr);

            MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;

            if (assetData.type == MelmeVioAssetType.SpeechBubble)
            {
                string prefabLocation = "Prefabs/StoryCreator/TextAreaPrefab";
                // A non-empty BodyFontPrefab replaces the default with a prefab of that name in
                // the same folder, e.g. "X" gives "Prefabs/StoryCreator/X".
                if (assetData.BodyFontPrefab.Length > 0)
                {
                    prefabLocation = "Prefabs/StoryCreator/" + assetData.BodyFontPrefab;
                }
                GameObject textAreaGameObj = (GameObject)Resources.Load(prefabLocation, typeof(GameObject));
                GameObject textField = (GameObject)Instantiate(textAreaGameObj);
                // Attached with its world position kept, then its local position is set to zero so
                // it starts at the bubble's centre.
                textField.transform.SetParent(spr.transform, true);
                textField.transform.localPosition = Vector3.zero;
                
                Quaternion q = textField.transform.localRotation;
                q.z = 0;
                textField.transform.localRotation = q;

                // Each axis where the bubble's scale is negative gets -1 here, so the two signs
                // cancel and the text reads the right way round. A bubble at (-1, 1) gives text at
                // (-1, 1), a net world scale of (1, 1).
                Vector2 txtScale = Vector2.one;
                if (spr.transform.localScale.x < 0) txtScale.x *= -1;
                if (spr.transform.localScale.y < 0) txtScale.y *= -1;
                textField.transform.localScale = txtScale;

                Text t = textField.transform.GetComponent<Text>();
                t.text = assetData.bodyText;
                t.fontSize = assetData.BodyFontSize;
                t.resizeTextMinSize = assetData.BodyFontMinSize;
                t.resizeTextMaxSize = assetData.BodyFontMaxSize;
                t.color = SB_Utils.HexToColour(assetData.BodyFontColourHex);

                // Logs the colour, its hex form and that hex read back, to compare the colour
                // conversion both ways.
                error("textField.color : " + t.color);
                string tColHex = SB_Utils.ColourToHex(t.color);
                error("textField rgbHex : " + tColHex);
                Color col = SB_Utils.HexToColour(tColHex);
                error("textField rgb : " + col);

                RectTransform textRect = textField.GetComponent<RectTransform>();
                Vector2 textAreaSize = calvozoSpr.RectTransform.sizeDelta;
                // The text area is a fraction of the bubble's size, and Abs drops any negative
                // sign. With sizeDelta 400x200, width percent 0.8 and height percent 0.5, the area
                // is 320x100. A BodyFontMaxSize of 120 raises the height to 120.
                float textAreaWidth = Mathf.Abs(textAreaSize.x * assetData.BodyFontWidthPercent);
                float textAreaHeight = Mathf.Abs(textAreaSize.y * assetData.BodyFontHeightPercent);
                if (textAreaHeight < assetData.BodyFontMaxSize)
                {
                    textAreaHeight = assetData.BodyFontMaxSize;
                }
                textRect.sizeDelta = new Vector2(textAreaWidth, textAreaHeight);


                // The offset is negated on mirrored axes so that, after the parent's flip, the
                // text lands on the same side as on an unflipped bubble.
                Vector3 pos = new Vector3(assetData.XPos, assetData.YPos, textRect.localPosition.z);
                if (spr.transform.localScale.x < 0) pos.x *= -1;
                if (spr.transform.localScale.y < 0) pos.y *= -1;
                textRect.localPosition = pos;

                // notify that speech bubble is ready to update with users text
                if (OnTextAssetCreated != null)
                {
                    OnTextAssetCreated(calvozoSpr);
                }
            }else if (assetData.type == MelmeVioAssetType.SoundEffect)
            {
                float soundY = 0;

                if (!_readable)
                {
                    soundY = 1000;
                }

                // Centres the icon across the cell and then moves it 25 left; a cell 800 wide and
                // an icon 50 wide give x = 375 - 25 = 350. The y is 0 for readable loads and 1000
                // otherwise.
                Vector2 soundPos = new Vector2((Width - calvozoSpr.Width) * 0.5f, soundY);
                soundPos.x -= 25;

                calvozoSpr.Position = soundPos;
            }
        }else{
            error("Failed to load sprite "+spr.AssetFileName);
        }
    }

    void OnBackgroundLoaded(CALVOZOSprite spr)
    {
        // Counted down before the success check, so a failed background does not keep
        // SpritesLoaded false.
        --_spritesLoading;
        
        if (spr.LoadedSuccessfully)
        {
            log("OnBackgroundLoaded "+spr.AssetFileName+", w: "+spr.Texture.width+", h: "+spr.Texture.height);
            
            // The factors from ResizeToFit, measured from the sprite's size against the cell's
            // size, are multiplied into the sprite's width and height.
            Vector2 s = SB_Utils.ResizeToFit(spr.Size, Size);
            
            CALVOZOCanvasSprite calvozoSpr = (CALVOZOCanvasSprite)spr;
            calvozoSpr.Width *= s.x;
            calvozoSpr.Height *= s.y;
            
            // UI children draw in sibling order, so the first sibling is the background drawn
            // behind every other sprite.
            calvozoSpr.transform.SetAsFirstSibling();

            _items.Add(calvozoSpr);
        }else{
            error("Failed to load background sprite "+spr.AssetFileName);
        }
    }

    public void PlaySoundEffect()
    {
        // Transform lookup by name also finds inactive children, so an icon hidden by
        // SoundFXIconVisible can still be played.
        Transform soundFX_Transform = gameObject.transform.FindChild("SoundEffect");
        if (soundFX_Transform != null)
        {                   
            CALVOZOCanvasSprite spr = soundFX_Transform.GetComponent<CALVOZOCanvasSprite>();
            MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;

            warn("PlaySoundEffect -- "+assetData.ToString());

            // Each call starts a new download; _audioSource is then set to the channel of
            // whichever download finishes last.
            StartCoroutine(LoadAudioClip(assetData.FileName, false, assetData.loop));
        }
    }

    public void StopSoundEffect()
    {
        if (_audioSource != null)
        {
            _audioSource.Stop();
        }        
        _audioSource = null;
    }

    public void SoundFXIconVisible(bool val)
    {
        Transform soundFX_Transform = gameObject.transform.FindChild("SoundEffect");
        if (soundFX_Transform != null)
        {
            soundFX_Transform.gameObject.SetActive(val);
        }
    }

    IEnumerator LoadAudioClip(string filePath, bool stream = false, bool loop = false, AudioType audioType = AudioType.MPEG)
    {
        warn("LoadAudioClip " + filePath);

        WWW www = new WWW(filePath);
        // Suspends the coroutine until the download has finished or failed.
        yield return www;

        warn("about to play audio clip " + filePath);

        // A failed download plays nothing; the download is released below either way.
        if (www.error == null)
        {
            _audioSource = SB_SoundManager.instance.GetSoundChannel(SB_Globals.CH_GAME_B);

            // The clip is made 2D, and its streaming flag and audio type come from the parameters,
            // MPEG by default.
            _audioSource.clip = www.GetAudioClip(false, stream, audioType);
            _audioSource.loop = loop;
            _audioSource.Play();

            warn("_audioSource.clip: " + _audioSource.clip.length);
        }
        
        // cleanup
        www.Dispose();
        www = null;
    }

    // xml output string for generating a story1.xml definition
    public string ToXml()
    {
        string xmlOut = string.Empty;
        xmlOut += "\t\t" + "<cell name=\"" + this.CellName + "\">" + "\n";
        
        // Goes through direct children in sibling order, so the XML lists sprites in drawing
        // order; children without a canvas sprite are skipped.
        for (int ii = 0; ii < transform.childCount; ++ii)
        {
            Transform t = transform.GetChild(ii);
            RectTransform r = t.GetComponent<RectTransform>();

            CALVOZOCanvasSprite spr = t.GetComponent<CALVOZOCanvasSprite>();
            
            if (spr != null)
            {
                MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;

                string addToXml = string.Empty;
                addToXml += "\t\t\t\t" + "<cell>" + this.CellName + "</cell>" + "\n";
                addToXml += "\t\t\t\t" + "<type>" + assetData.type + "</type>" + "\n";
                
                if (assetData.type == MelmeVioAssetType.SpeechBubble)
                {
                    addToXml += "\t\t\t\t" + "<text size=\"" + assetData.BodyFontSize + "\" sizeMin=\"" + assetData.BodyFontMinSize + "\" sizeMax=\"" + assetData.BodyFontMaxSize + "\" colour=\"" + assetData.BodyFontColourHex + "\">";
                    // Body text sits in CDATA so markup characters in user text need no escaping; a
                    // "]]>" in the text is split across two CDATA sections so it cannot end the first.
                    addToXml += "<![CDATA[" + assetData.bodyText.Replace("]]>", "]]]]><![CDATA[>") + "]]>";
                    addToXml += "</text>" + "\n";
                }                     
                
                // The sprite's own ToXML receives the cell name, the asset type and, for speech
                // bubbles, the text element as extra content.
                xmlOut += spr.ToXML(addToXml);
            }
        }      
        
        xmlOut += "\t\t" + "</cell>" + "\n";
        return xmlOut;
    }

    public void UpdateItemOrdering()
    {
        // This also returns nested canvas sprites, not only direct children.
        CALVOZOCanvasSprite[] children = GetComponentsInChildren<CALVOZOCanvasSprite>();

        // Speech bubbles are moved to the end first and the sound effect after them, so the icon
        // ends up drawn on top and the bubbles sit above other sprites. Each group keeps its
        // relative order; for example, [Bg, Speech, Sprite] becomes [Bg, Sprite, Speech].
        foreach (CALVOZOCanvasSprite spr in children)
        {
            MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;
            if (assetData.type == MelmeVioAssetType.SpeechBubble)
            {
                spr.transform.SetAsLastSibling();
            }
        }

        foreach (CALVOZOCanvasSprite spr in children)
        {
            MelmeVioPackAsset assetData = (MelmeVioPackAsset)spr.Data;
            if (assetData.type == MelmeVioAssetType.SoundEffect)
            {
                spr.transform.SetAsLastSibling();
            }
        }
    }

    // string output for debugging
    public string ToString()
    {
        string str = string.Empty;
        
        // Joins the ToString of each child's sprite with "|", with no separator before the first
        // one.
        for (int ii = 0; ii < transform.childCount; ++ii)
        {
            Transform t = transform.GetChild(ii);
            RectTransform r = t.GetComponent<RectTransform>();

            CALVOZOCanvasSprite spr = t.GetComponent<CALVOZOCanvasSprite>();
            
            if (spr != null)
            {
                spr.ToString();
                if (str.Length > 0)
                {
                    str += "|";
                }
                str += spr.ToString();
            }
        }

        return str;
    }

    void OnDestroy()
    {
        // Clears the list, drops the text callback's subscribers and stops any playing sound, so
        // the destroyed cell keeps no references to them.
        if (_items != null)
        {
            _items.Clear();
            _items = null;
        }
        
        OnTextAssetCreated = null;
        
        StopSoundEffect();
        _audioSource = null;
        
    }
}
