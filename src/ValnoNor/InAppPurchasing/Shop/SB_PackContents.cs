using System.Collections;
using System.Xml;

namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// The assets of one pack XML (root element pack, with its id and name). A subclass sorts the asset nodes into its
	/// own lists in Init.
	/// </summary>
	public class SB_PackContents
	{
		protected XmlDocument _xml;

		public SB_PackContents()
		{
		}

		protected virtual void Init(XmlDocument xml)
		{
			_xml = xml;
		}

		/// <summary>
		/// Adds an asset for every node that assetPath selects.
		/// </summary>
		protected virtual void SetupPackAssets(string assetPath, ArrayList arr)
		{
			foreach (XmlNode assetNode in _xml.SelectNodes(assetPath))
			{
				SB_PackAsset asset = new SB_PackAsset();
				asset.ParseXML(assetNode);
				arr.Add(asset);
			}
		}

		public override string ToString()
		{
			return "Pack id: " + _xml.DocumentElement.GetAttribute("id") + ", name: " + _xml.DocumentElement.GetAttribute("name") + "\n";
		}
	}
}
