namespace ValnoNor.Appstore
{
	/// <summary>
	/// Where another app is found in the stores: its numeric store id, its Amazon store link (an amzn:// link) and
	/// its package name.
	/// </summary>
	public class AppstoreGameDataVO
	{
		public int androidId;
		public string amazonLink;
		public string amazonPackageName;

		public AppstoreGameDataVO(int androidId, string amazonLink, string amazonPackageName)
		{
			this.androidId = androidId;
			this.amazonLink = amazonLink;
			this.amazonPackageName = amazonPackageName;
		}
	}
}
