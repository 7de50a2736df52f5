namespace ValnoNor.InAppPurchasing.Shop
{
	/// <summary>
	/// One pack installed on the device, from the id and name on its pack XML. downloaded is true for a pack that
	/// came from the pack server, false for the default pack that ships with the app.
	/// </summary>
	public class SB_PackItem
	{
		public string id;
		public string name;
		public bool downloaded;

		public SB_PackItem(string id, string name, bool downloaded)
		{
			this.id = id;
			this.name = name;
			this.downloaded = downloaded;
		}

		public override string ToString()
		{
			return "SB_PackItem id: " + id + ", name: " + name + ", downloaded: " + downloaded;
		}
	}
}
