using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using ValnoNor.InAppPurchasing.Local;

namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// The packs installed on the device, one SB_PackItem a pack, in pack id order.
	/// </summary>
	public class SB_PackManager
	{
		private static SB_PackManager _instance;

		private string _dataPath;
		private List<SB_PackItem> _packs = new List<SB_PackItem>();

		public static SB_PackManager instance
		{
			get
			{
				// A new data folder (a test's) starts a new manager.
				if (_instance == null || _instance._dataPath != Application.persistentDataPath)
				{
					_instance = new SB_PackManager();
					_instance._dataPath = Application.persistentDataPath;
					_instance.CheckDownloadedPacks();
				}
				return _instance;
			}
		}

		/// <summary>
		/// The id of the pack that ships with the app (config/content_packs/default_pack).
		/// </summary>
		public string DefaultPackId
		{
			get { return SB_Globals.CONFIG_XML.GetNode("config/content_packs/default_pack").Attributes["id"].Value; }
		}

		/// <summary>
		/// Builds the list again from the packs installed now.
		/// </summary>
		public void CheckDownloadedPacks()
		{
			_packs.Clear();
			foreach (string packId in SB_LocalPackManager.instance.GetPackIds())
			{
				XmlElement pack = SB_LocalPackManager.instance.GetPackXML(packId).DocumentElement;
				_packs.Add(new SB_PackItem(packId, pack.GetAttribute("name"), packId != DefaultPackId));
			}
		}

		public int PackItemCount()
		{
			return _packs.Count;
		}

		public SB_PackItem GetPackItemAtIndex(int index)
		{
			return _packs[index];
		}
	}
}
