/*
 * A pack asset that adds a type, a subtype, a position, text and body-font layout settings to
 * SB_PackAsset. ParseXML runs the base parse first and then overwrites a default only when its
 * attribute is present on the node, so absent attributes keep the field initialisers. FileName
 * builds a file URL whose root depends on type: monster maker creations resolve against the
 * current user profile folder, and every other type against the local shop asset directory.
 * ToString appends some of these fields to the base description.
 */
using System;
using System.Globalization;
using System.Xml;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;
using ValnoNor.User;

public class MelmeVioPackAsset : SB_PackAsset
{
    /// <summary>
    /// ParseXML does not read type, so callers set it after parsing, and FileName branches on it.
    /// </summary>
    public MelmeVioAssetType type;
    public MelmeVioAssetType subtype;
    public float XPos=0;
    public float YPos=0;
    public string colourHex = string.Empty;
    public string titleText = string.Empty;
    public string bodyText = string.Empty;
    public string BodyFontPrefab = "TextAreaPrefab";
    public int BodyFontSize = 40;
    public int BodyFontMinSize = 10;
    /// <summary>
    /// Starts equal to BodyFontSize, and ParseXML keeps the two equal whenever fontSize is given.
    /// </summary>
    public int BodyFontMaxSize = 40;
    public string BodyFontColourHex = "#000000";
    public float BodyFontWidthPercent = 0.8f;
    public float BodyFontHeightPercent = 0.6f;


    public MelmeVioPackAsset() : base()
    {
    }
	
	public override string FileName
	{
        get 
        {  
            if (type == MelmeVioAssetType.MonsterMakerCreations)
            {
                return "file:///" + SB_UserProfileManager.instance.CurrentProfileFolder + "/" + assetName;  
            }
            else
            {
                return "file:///"+SB_ShopUtils.GetLocalAssetDirectoryPath() +"/"+ assetName;    
            }
        }
    }

    /// <summary>
    /// Ignores assetName, so every asset gets the same sounds image path unless a subclass
    /// overrides this.
    /// </summary>
    public virtual string AudioImageFileName
    {
        get
        {
            return "file:///" + SB_ShopUtils.GetLocalAssetDirectoryPath() + "/sounds/c_audio.png";
        }
    }	
	
    public override void ParseXML(XmlNode xmlNode)
	{	    
		base.ParseXML(xmlNode);

        if (xmlNode.Attributes.GetNamedItem("subtype") != null)
        {
            string typeStr = xmlNode.Attributes.GetNamedItem("subtype").Value;
            // Enum.Parse is case-sensitive and throws on a name that is not a MelmeVioAssetType
            // member, so one bad subtype stops the whole node from parsing.
            subtype = (MelmeVioAssetType)Enum.Parse(typeof(MelmeVioAssetType), typeStr);
        }

        if (xmlNode.Attributes.GetNamedItem("fontPrefab") != null)
        {
            BodyFontPrefab = xmlNode.Attributes.GetNamedItem("fontPrefab").Value;
        }

        if (xmlNode.Attributes.GetNamedItem("fontColour") != null)
        {   
            // Lower-cased, so "#FF00AA" is stored as "#ff00aa".
            BodyFontColourHex = xmlNode.Attributes.GetNamedItem("fontColour").Value.ToLower();
        }

        if (xmlNode.Attributes.GetNamedItem("fontSize") != null)
        {
            // int.Parse uses the current culture and throws on a non-integer value. A fontSize of
            // "30" sets both the size and the max to 30.
            BodyFontSize = int.Parse(xmlNode.Attributes.GetNamedItem("fontSize").Value);
            BodyFontMaxSize = BodyFontSize;
        }

        if (xmlNode.Attributes.GetNamedItem("fontMinSize") != null)
        {
            // Not checked against the max, so a min above the max is stored as given.
            BodyFontMinSize = int.Parse(xmlNode.Attributes.GetNamedItem("fontMinSize").Value);
        }

        if (xmlNode.Attributes.GetNamedItem("widthPercent") != null)
        {
            // Pack XML writes decimals with a dot, such as "0.8", so they are read in the invariant
            // culture whatever the device's decimal separator.
            BodyFontWidthPercent = float.Parse(xmlNode.Attributes.GetNamedItem("widthPercent").Value, CultureInfo.InvariantCulture);
        }
        
        if (xmlNode.Attributes.GetNamedItem("heightPercent") != null)
        {
            BodyFontHeightPercent = float.Parse(xmlNode.Attributes.GetNamedItem("heightPercent").Value, CultureInfo.InvariantCulture);
        }

        if (xmlNode.Attributes.GetNamedItem("text") != null)
        {
            bodyText = xmlNode.Attributes.GetNamedItem("text").Value;
        }

        if (xmlNode.Attributes.GetNamedItem("x") != null)
        {
            // Like the percents, x and y are read in the invariant culture and throw on a
            // malformed number.
            XPos = float.Parse(xmlNode.Attributes.GetNamedItem("x").Value, CultureInfo.InvariantCulture);
        }

        if (xmlNode.Attributes.GetNamedItem("y") != null)
        {
            YPos = float.Parse(xmlNode.Attributes.GetNamedItem("y").Value, CultureInfo.InvariantCulture);
        }
	}	
	
	public override string ToString()
	{
		// Font and position fields are left out of this description.
		return base.ToString() + ", type: " + type + ", subtype: " + subtype + ", colourHex: " + colourHex + ",\ntitleText: " + titleText + ",\nbodyText: " + bodyText + ", locked: " + locked;
	}
}
