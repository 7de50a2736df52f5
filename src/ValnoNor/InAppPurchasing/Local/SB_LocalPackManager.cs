using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

namespace ValnoNor.InAppPurchasing.Local
{
	/// <summary>
	/// The XML of every pack installed on the device, kept as packs/&lt;pack id&gt;.xml under the app's data folder.
	/// A pack counts as installed once its XML is saved here.
	/// </summary>
	public class SB_LocalPackManager
	{
		private const string PACKS_FOLDER = "packs";
		private const string PACK_XML_EXTENSION = ".xml";

		private static SB_LocalPackManager _instance;

		private string _dataPath;
		private Dictionary<string, XmlDocument> _packXMLs = new Dictionary<string, XmlDocument>();

		public static SB_LocalPackManager instance
		{
			get
			{
				// A new data folder (a test's) starts a new manager.
				if (_instance == null || _instance._dataPath != Application.persistentDataPath)
				{
					_instance = new SB_LocalPackManager();
					_instance._dataPath = Application.persistentDataPath;
				}
				return _instance;
			}
		}

		private string GetPackXMLPath(string packId)
		{
			return Path.Combine(_dataPath, PACKS_FOLDER, packId + PACK_XML_EXTENSION);
		}

		/// <summary>
		/// Reads the pack's XML and answers packXMLLoadSuccess, or packXMLLoadError when the pack is not installed;
		/// GetPackXML then hands out the document.
		/// </summary>
		public void LoadPackXML(string packId, Action<SB_LocalPackManagerResponse> callback)
		{
			string status = GetPackXML(packId) != null ? SB_LocalPackManagerResponse.packXMLLoadSuccess : SB_LocalPackManagerResponse.packXMLLoadError;
			callback(new SB_LocalPackManagerResponse(status, packId));
		}

		/// <summary>
		/// The pack's XML, or null when the pack is not installed.
		/// </summary>
		public XmlDocument GetPackXML(string packId)
		{
			if (!_packXMLs.ContainsKey(packId))
			{
				if (!HasPackXML(packId))
				{
					return null;
				}
				XmlDocument xml = new XmlDocument();
				xml.Load(GetPackXMLPath(packId));
				_packXMLs[packId] = xml;
			}
			return _packXMLs[packId];
		}

		public bool HasPackXML(string packId)
		{
			return File.Exists(GetPackXMLPath(packId));
		}

		public void SavePackXML(string packId, XmlDocument xml)
		{
			string file = GetPackXMLPath(packId);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			xml.Save(file);
			_packXMLs[packId] = xml;
		}

		/// <summary>
		/// Forgets the pack: it counts as not installed until its XML is saved again. Its asset files stay.
		/// </summary>
		public void DeletePackXML(string packId)
		{
			_packXMLs.Remove(packId);
			if (HasPackXML(packId))
			{
				File.Delete(GetPackXMLPath(packId));
			}
		}

		/// <summary>
		/// The ids of the installed packs, in name order.
		/// </summary>
		public List<string> GetPackIds()
		{
			List<string> packIds = new List<string>();
			string folder = Path.Combine(_dataPath, PACKS_FOLDER);
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*" + PACK_XML_EXTENSION))
				{
					packIds.Add(Path.GetFileNameWithoutExtension(file));
				}
			}
			packIds.Sort(StringComparer.Ordinal);
			return packIds;
		}
	}
}
