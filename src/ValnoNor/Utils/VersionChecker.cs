using System;
using System.Collections;
using System.IO;
using System.Xml;
using UnityEngine;

namespace ValnoNor.Utils
{
	/// <summary>
	/// Asks the version server whether a newer build of the app exists and reports the answer through
	/// OnEvent: UPDATE_REQUIRED or BUILD_UP_TO_DATE with the server's VersionInfoVO, or CHECK_FAILED
	/// with none. The server is config link "version_check": a URL, or a
	/// folder beside the app (the stand-in server in stubs/VersionServer), answering a version file, e.g.
	/// &lt;version latest="1.1.0" date="2016-06-01"&gt;&lt;message&gt;...&lt;/message&gt;&lt;/version&gt;.
	/// The build's own version is config/build/text "version". The checker lives on an object kept
	/// across scenes, made on first use.
	/// </summary>
	public class VersionChecker : MonoBehaviour
	{
		//////////////// CONSTS ////////////////
		// events
		public const string UPDATE_REQUIRED = "updateRequired";
		public const string BUILD_UP_TO_DATE = "buildUpToDate";
		public const string CHECK_FAILED = "checkFailed";

		//////////////// EVENTS AS DELEGATES ////////////////
		public delegate void EventDelegate(VersionChecker versionChecker, string eventType, VersionInfoVO versionInfo);
		public event EventDelegate OnEvent;

		//////////////// VARIABLES ////////////////
		private static VersionChecker _instance;

		public static VersionChecker instance
		{
			get
			{
				if (_instance == null)
				{
					GameObject checkerObject = new GameObject("VersionChecker");
					DontDestroyOnLoad(checkerObject);
					_instance = checkerObject.AddComponent<VersionChecker>();
				}
				return _instance;
			}
		}

		//////////////// PUBLIC METHODS ////////////////
		/// <summary>
		/// Starts the check; the answer comes through OnEvent once the server has replied.
		/// </summary>
		public void CheckIfBuildUpToDate()
		{
			StartCoroutine(CheckVersion());
		}

		//////////////// PRIVATE METHODS ////////////////
		private IEnumerator CheckVersion()
		{
			string currentVersion = SB_Utils.GetNodeValueFromConfigXML("config/build/text", "version");
			string versionFile = SB_Utils.GetNodeValueFromConfigXML("config/links/link", "version_check");

			// A server with no scheme is a folder beside the app.
			if (versionFile.IndexOf("://") < 0) versionFile = "file://" + Path.Combine(Application.dataPath, versionFile);

			WWW www = new WWW(versionFile);
			yield return www;

			if (www.error != null)
			{
				Debug.LogWarning("VersionChecker: no answer from the version server: " + www.error);
				ReportEvent(CHECK_FAILED, null);
				yield break;
			}

			XmlDocument xml = new XmlDocument();
			xml.LoadXml(www.text);
			XmlElement root = xml.DocumentElement;
			XmlNode message = root.SelectSingleNode("message");

			VersionInfoVO versionInfo = new VersionInfoVO(currentVersion, root.GetAttribute("latest"), root.GetAttribute("date"), message != null ? message.InnerText : string.Empty);

			if (new Version(versionInfo.LatestVersion) > new Version(currentVersion)) ReportEvent(UPDATE_REQUIRED, versionInfo);
			else ReportEvent(BUILD_UP_TO_DATE, versionInfo);
		}

		private void ReportEvent(string eventType, VersionInfoVO versionInfo)
		{
			if (OnEvent != null) OnEvent(this, eventType, versionInfo);
		}

		//////////////// DESTROY ////////////////
		private void OnDestroy()
		{
			OnEvent = null;
		}
	}
}
