using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using UnityEngine;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.InAppPurchasing.Shop;

namespace ValnoNor.InAppPurchasing.PackDownloader
{
	/// <summary>
	/// Downloads packs from the pack server (config/content_packs/server: a URL, or a folder beside the app) one at a
	/// time, in the order asked. A pack is the archive &lt;server&gt;/&lt;pack id&gt;.zip: its pack.xml is saved by
	/// SB_LocalPackManager, its other files are unpacked into the local asset folder. Each pack's result goes to its
	/// callback; when the queue has run out, the last callback also gets DOWNLOAD_QUEUE_EMPTY with the batch's errors.
	/// </summary>
	public class SB_PackDownloader : MonoBehaviour
	{
		private const string PACK_FILE_EXTENSION = ".zip";
		private const string PACK_XML_FILENAME = "pack.xml";

		private List<KeyValuePair<string, Action<SB_PackDownloaderResponse>>> _queue = new List<KeyValuePair<string, Action<SB_PackDownloaderResponse>>>();
		private bool _downloading = false;

		/// <summary>
		/// The packs waiting or downloading: a pack leaves the queue after its result has been handed out.
		/// </summary>
		protected int QueueLength
		{
			get { return _queue.Count; }
		}

		public void DownloadPack(string packId, Action<SB_PackDownloaderResponse> callback)
		{
			_queue.Add(new KeyValuePair<string, Action<SB_PackDownloaderResponse>>(packId, callback));
			if (!_downloading)
			{
				StartCoroutine(DownloadQueue());
			}
		}

		private string ServerURL
		{
			get
			{
				string server = SB_Globals.CONFIG_XML.GetNode("config/content_packs/server").InnerText;
				// A plain folder name is a folder beside the app.
				if (server.IndexOf("://") < 0)
				{
					server = "file://" + Path.Combine(Application.dataPath, server);
				}
				return server;
			}
		}

		private IEnumerator DownloadQueue()
		{
			_downloading = true;
			List<string> batchErrors = new List<string>();
			string packId = null;
			Action<SB_PackDownloaderResponse> callback = null;

			while (_queue.Count > 0)
			{
				packId = _queue[0].Key;
				callback = _queue[0].Value;
				SB_PackDownloaderResponse response;

				if (SB_LocalPackManager.instance.HasPackXML(packId))
				{
					response = new SB_PackDownloaderResponse(SB_PackDownloaderResponse.PACK_ALREADY_DOWNLOADED, packId, new List<string>(), SB_LocalPackManager.instance.GetPackXML(packId));
				}
				else
				{
					WWW www = new WWW(ServerURL + "/" + packId + PACK_FILE_EXTENSION);
					yield return www;

					if (string.IsNullOrEmpty(www.error) && www.bytes.Length > 0)
					{
						response = new SB_PackDownloaderResponse(SB_PackDownloaderResponse.PACK_DOWNLOAD_SUCCESS, packId, new List<string>(), Unpack(packId, www.bytes));
					}
					else
					{
						List<string> errors = new List<string>();
						errors.Add("Pack " + packId + " could not be downloaded (" + www.error + ")");
						response = new SB_PackDownloaderResponse(SB_PackDownloaderResponse.PACK_DOWNLOAD_ERROR, packId, errors, null);
					}
					www.Dispose();
				}

				batchErrors.AddRange(response.Errors);
				callback(response);
				_queue.RemoveAt(0);
			}

			_downloading = false;
			callback(new SB_PackDownloaderResponse(SB_PackDownloaderResponse.DOWNLOAD_QUEUE_EMPTY, packId, batchErrors, null));
		}

		/// <summary>
		/// Unpacks the pack's files into the local asset folder and saves its pack XML (which marks it installed).
		/// </summary>
		private XmlDocument Unpack(string packId, byte[] bytes)
		{
			XmlDocument packXML = new XmlDocument();
			string target = SB_ShopUtils.GetLocalAssetDirectoryPath();

			using (ZipArchive archive = new ZipArchive(new MemoryStream(bytes)))
			{
				foreach (ZipArchiveEntry entry in archive.Entries)
				{
					if (entry.FullName == PACK_XML_FILENAME)
					{
						using (Stream stream = entry.Open())
						{
							packXML.Load(stream);
						}
					}
					else if (entry.Name.Length > 0)
					{
						string destination = Path.Combine(target, entry.FullName);
						Directory.CreateDirectory(Path.GetDirectoryName(destination));
						entry.ExtractToFile(destination, true);
					}
				}
			}

			SB_LocalPackManager.instance.SavePackXML(packId, packXML);
			return packXML;
		}

		protected virtual void OnDestroy()
		{
			_queue.Clear();
		}
	}
}
