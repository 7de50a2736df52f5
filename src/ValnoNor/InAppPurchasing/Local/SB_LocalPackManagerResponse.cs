namespace ValnoNor.InAppPurchasing.Local
{
	/// <summary>
	/// The answer to SB_LocalPackManager.LoadPackXML: whether the pack's XML is on the device.
	/// </summary>
	public class SB_LocalPackManagerResponse
	{
		public const string packXMLLoadSuccess = "packXMLLoadSuccess";
		public const string packXMLLoadError = "packXMLLoadError";

		private string _status;
		private string _packId;

		public SB_LocalPackManagerResponse(string status, string packId)
		{
			_status = status;
			_packId = packId;
		}

		/// <summary>
		/// packXMLLoadSuccess or packXMLLoadError.
		/// </summary>
		public string Status
		{
			get { return _status; }
		}

		public string PackId
		{
			get { return _packId; }
		}
	}
}
