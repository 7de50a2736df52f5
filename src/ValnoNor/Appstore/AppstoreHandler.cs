using UnityEngine;

namespace ValnoNor.Appstore
{
	/// <summary>
	/// Opens another app's page in the store of this build: Amazon builds open the Amazon store link, the others the
	/// Google Play page of the app's package.
	/// </summary>
	public class AppstoreHandler
	{
		private const string GOOGLE_PLAY_LINK = "https://play.google.com/store/apps/details?id=";

		private static AppstoreHandler _instance;

		public static AppstoreHandler instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new AppstoreHandler();
				}
				return _instance;
			}
		}

		public void openAppInStore(AppstoreGameDataVO data)
		{
			if (SB_Globals.PLATFORM_ID == SB_BuildPlatforms.Amazon)
			{
				Application.OpenURL(data.amazonLink);
			}
			else
			{
				Application.OpenURL(GOOGLE_PLAY_LINK + data.amazonPackageName);
			}
		}
	}
}
