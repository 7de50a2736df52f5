/*
 * Immutable record of current and latest version strings, a date and a message, whose message is
 * sanitized once on construction.
 */
using ValnoNor.Utils;

public class VersionInfoVO
{
	private string _currentVersion = string.Empty;
	private string _latestVersion = string.Empty;
	private string _date = null;
	private string _message = null;

	public VersionInfoVO (string currentVersion, string latestVersion, string date, string message = "")
	{
		_currentVersion = currentVersion;
		_latestVersion = latestVersion;
		_date = date;
		// Sanitizing turns literal \n sequences into real newlines and %26 into &, and the default
		// empty message stays empty.
		_message = SB_Utils.SanitizeString(message);
	}

	public string CurrentVersion
	{
		get{
			return _currentVersion;
		}
	}

	public string LatestVersion
	{
		get{
			return _latestVersion;
		}
	}

	public string Date
	{
		get{
			return _date;
		}
	}

	public string Message
	{
		get{
			return _message;
		}
	}

	public override string ToString()
	{
		return "CurrentVersion: "+CurrentVersion+", LatestVersion: "+LatestVersion+", Date: "+Date+", Message: "+Message;
	}
}
