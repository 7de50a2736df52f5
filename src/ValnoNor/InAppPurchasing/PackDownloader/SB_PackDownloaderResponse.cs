using System.Collections.Generic;
using System.Xml;

namespace ValnoNor.InAppPurchasing.PackDownloader
{
	/// <summary>
	/// One result of SB_PackDownloader: a pack's (with its pack XML when the pack is on the device), or the end of the
	/// queue (with every error of the batch).
	/// </summary>
	public class SB_PackDownloaderResponse
	{
		public const string PACK_DOWNLOAD_SUCCESS = "packDownloadSuccess";
		public const string PACK_ALREADY_DOWNLOADED = "packAlreadyDownloaded";
		public const string PACK_DOWNLOAD_ERROR = "packDownloadError";
		public const string DOWNLOAD_QUEUE_EMPTY = "downloadQueueEmpty";

		private string _status;
		private string _packId;
		private List<string> _errors;
		private XmlDocument _packXML;

		public SB_PackDownloaderResponse(string status, string packId, List<string> errors, XmlDocument packXML)
		{
			_status = status;
			_packId = packId;
			_errors = errors;
			_packXML = packXML;
		}

		public string Status
		{
			get { return _status; }
		}

		/// <summary>
		/// The pack's id; for DOWNLOAD_QUEUE_EMPTY, the last pack's.
		/// </summary>
		public string PackId
		{
			get { return _packId; }
		}

		public List<string> Errors
		{
			get { return _errors; }
		}

		public XmlDocument PackXML
		{
			get { return _packXML; }
		}
	}
}
