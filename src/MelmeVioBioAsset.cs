/*
 * Fills a bio pack asset from one XML element. The optional id, priority, subtype and locked
 * attributes are read first. The text of the image, body and title child elements then becomes the
 * asset name, body text and title.
 */
using UnityEngine;
using System.Xml;
using ValnoNor;
using ValnoNor.Utils;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.InAppPurchasing.Shop;

public class MelmeVioBioAsset : MelmeVioPackAsset
{
	public MelmeVioBioAsset () {}
	
	public override void ParseXML(XmlNode xmlNode)
	{
		if(null != xmlNode.Attributes.GetNamedItem("id"))
		{
			id = xmlNode.Attributes.GetNamedItem("id").Value;	
		}
		if(null != xmlNode.Attributes.GetNamedItem("priority"))
		{
			// int.Parse throws on a non-numeric priority, so a bad value aborts the whole parse.
			priority = int.Parse(xmlNode.Attributes.GetNamedItem("priority").Value);	
		}
		
		if(null != xmlNode.Attributes.GetNamedItem("subtype"))
		{
			string type = xmlNode.Attributes.GetNamedItem("subtype").Value;
			
			// Matching is case-sensitive, and any other subtype string leaves the current subtype
			// untouched.
			if(type == "Doctor")
			{
				subtype = MelmeVioAssetType.Doctor;
			}
			else if(type == "Companion")
			{
				subtype = MelmeVioAssetType.Companion;
			}
			else if(type == "Monster")
			{
				subtype = MelmeVioAssetType.Monster;
			}
			else if(type == "Prop")
			{
				subtype = MelmeVioAssetType.Prop;
			}
			
		}
		
		if(null != xmlNode.Attributes.GetNamedItem("locked"))
		{
			
			string isLocked = xmlNode.Attributes.GetNamedItem("locked").Value.ToLower();
			
			// Only "no" or "false", in any letter case, unlock the asset; any other value, such as
			// "yes" or "1", locks it.
			if(isLocked == "no" || isLocked == "false")
			{
				locked = false;
			}
			else
			{
				locked = true;	
			}
		}
		
		// SelectSingleNode returns null for a missing child, so all three elements must be present
		// or the parse throws.
		assetName = xmlNode.SelectSingleNode("image").InnerText;
		bodyText = xmlNode.SelectSingleNode("body").InnerText;
		titleText = xmlNode.SelectSingleNode("title").InnerText;
	}
}
