namespace ValnoNor.Appstore
{
	/// <summary>
	/// Where another app is found in the stores: its Amazon store link (an amzn:// link) and its package name. The
	/// constructor also takes the numeric store id its callers have; nothing reads it from here.
	/// </summary>
	public class AppstoreGameDataVO
	{
		public string amazonLink;
		public string amazonPackageName;

		public AppstoreGameDataVO(int androidId, string amazonLink, string amazonPackageName)
		{
			this.amazonLink = amazonLink;
			this.amazonPackageName = amazonPackageName;
		}
	}
}
