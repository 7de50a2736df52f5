using System.Xml;
using UnityEngine;

namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// One asset of a content pack, read from its asset node in the pack XML: id, file (the assetName, a path under the
	/// local asset folder), priority (lower first), locked, and what the story editor may do with it (scaleX, scaleY,
	/// rotate, draggable, flipX, flipY, cloneable, maintainAspectRatio), loop (sounds) and SBOnly. An attribute left out
	/// keeps the default shown here.
	/// </summary>
	public class SB_PackAsset : ScriptableObject
	{
		public string id = string.Empty;
		public string assetName = string.Empty;
		public int priority = 0;
		public bool locked = false;
		public bool scaleX = true;
		public bool scaleY = true;
		public bool rotate = true;
		public bool draggable = true;
		public bool flipX = true;
		public bool flipY = true;
		public bool cloneable = true;
		public bool maintainAspectRatio = true;
		public bool loop = false;
		public bool SBOnly = false;

		public SB_PackAsset()
		{
		}

		/// <summary>
		/// The URL of the asset's file (file:///...).
		/// </summary>
		public virtual string FileName
		{
			get { return "file:///" + SB_ShopUtils.GetLocalAssetDirectoryPath() + "/" + assetName; }
		}

		/// <summary>
		/// Flags read "yes" or "true" (in any case) as true and any other value as false; only locked reads any value
		/// but "no" and "false" as true, so a pack can't unlock an asset by a slip.
		/// </summary>
		public virtual void ParseXML(XmlNode xmlNode)
		{
			if (xmlNode.Attributes.GetNamedItem("id") != null)
			{
				id = xmlNode.Attributes.GetNamedItem("id").Value;
			}
			if (xmlNode.Attributes.GetNamedItem("file") != null)
			{
				assetName = xmlNode.Attributes.GetNamedItem("file").Value;
			}
			if (xmlNode.Attributes.GetNamedItem("priority") != null)
			{
				priority = int.Parse(xmlNode.Attributes.GetNamedItem("priority").Value);
			}
			if (xmlNode.Attributes.GetNamedItem("locked") != null)
			{
				string isLocked = xmlNode.Attributes.GetNamedItem("locked").Value.ToLower();
				locked = isLocked != "no" && isLocked != "false";
			}

			scaleX = ReadFlag(xmlNode, "scaleX", scaleX);
			scaleY = ReadFlag(xmlNode, "scaleY", scaleY);
			rotate = ReadFlag(xmlNode, "rotate", rotate);
			draggable = ReadFlag(xmlNode, "draggable", draggable);
			flipX = ReadFlag(xmlNode, "flipX", flipX);
			flipY = ReadFlag(xmlNode, "flipY", flipY);
			cloneable = ReadFlag(xmlNode, "cloneable", cloneable);
			maintainAspectRatio = ReadFlag(xmlNode, "maintainAspectRatio", maintainAspectRatio);
			loop = ReadFlag(xmlNode, "loop", loop);
			SBOnly = ReadFlag(xmlNode, "SBOnly", SBOnly);
		}

		private bool ReadFlag(XmlNode xmlNode, string attributeName, bool defaultValue)
		{
			XmlNode attribute = xmlNode.Attributes.GetNamedItem(attributeName);
			if (attribute == null)
			{
				return defaultValue;
			}
			string value = attribute.Value.ToLower();
			return value == "yes" || value == "true";
		}

		public override string ToString()
		{
			return "id: " + id + ", assetName: " + assetName + ", priority: " + priority;
		}
	}
}
