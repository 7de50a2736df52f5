using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Xml;
using ValnoNor.Cam;

namespace ValnoNor.Utils
{
	//Class containing useful static helper functions
	public class SB_Utils 
	{
		/** 
		 *Formats XML with tabs and newline characters 
		 */
		public static string BeautifyXML(XmlDocument doc)
		{
			StringBuilder sb    = new StringBuilder();		
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent            = true;
			settings.IndentChars       = "\t";
			settings.NewLineChars      = "\r\n";
			settings.NewLineHandling   = NewLineHandling.Replace;
			settings.Encoding          = System.Text.Encoding.UTF8;
			
			using ( XmlWriter writer = XmlWriter.Create(sb,settings))
				doc.Save(writer);	
			
			return sb.ToString();
		}

		//Gets a node's inner text from the Config
		public static string GetNodeValueFromConfigXML(string nodePath, string attributeId, string attributeName ="id")
		{
			// "x" is returned when no config is loaded or no node matches, so callers get a
			// placeholder rather than null.
			string value = "x";

			if (SB_Globals.CONFIG_XML == null) {
				return value;
			}

			// Builds an XPath such as config/links/link[@id='parents_promo_webview'] and returns
			// the first match.
			XmlNode node = SB_Globals.CONFIG_XML.GetNode(nodePath+"[@"+attributeName+"='"+attributeId+"']");

			if (node != null) {
				return node.InnerText;
			}
			
			return value;
		}

		public static System.Collections.Generic.List<GameObject> GetChildrenWithTagType(GameObject parentObject, string tagType, bool recursive = false)
		{
			System.Collections.Generic.List<GameObject> taggedNodes = new System.Collections.Generic.List<GameObject>();

			foreach (Transform trans in parentObject.transform) {
				if (trans.tag == tagType) {
					taggedNodes.Add(trans.gameObject);
				}

				// With recursive set, every child is searched whether or not it matched, and a
				// parent appears in the list before its descendants.
				if (trans.childCount > 0 && recursive) {
					taggedNodes.AddRange(GetChildrenWithTagType(trans.gameObject, tagType, recursive));
				}
			}

			return taggedNodes;
		}

		// curTime = current time of tweening in seconds
		// startVal = start value of tweening var
		// changeVal = total change to tween while running
		// duration = duration of tween in seconds
		public static float EaseInOut(float curTime, float startVal, float changeVal, float duration) 
		{
			// Time is measured in half-durations, so the first half eases in and the second eases
			// out. At curTime = duration/2 the result is startVal + changeVal/2.
			curTime /= duration/2;
			if (curTime < 1) return changeVal/2*curTime*curTime + startVal;
			curTime--;
			return -changeVal/2 * (curTime*(curTime-2) - 1) + startVal;
		}

		//Returns the distance between two points
		public static float GetDistance(Vector2 vec1, Vector2 vec2)
		{
			float xx = vec1.x - vec2.x;
			float yy = vec1.y - vec2.y;
			return Mathf.Sqrt(xx*xx + yy*yy);
		}

		//Returns the angle between two vector points
		public static float GetAngle( Vector2 start, Vector2 end )
		{
			float deltaX = end.x - start.x;
			float deltaY = end.y - start.y;
			// Result is in degrees from -180 to 180. 0 points along +x and counter-clockwise is
			// positive.
			return (float)(System.Math.Atan2(deltaY, deltaX) * 180.0/System.Math.PI);
		}

		public static float GetRadians( Vector2 start, Vector2 end )
		{
			float deltaX = end.x - start.x;
			float deltaY = end.y - start.y;

			// Unlike GetAngle, this result is in radians, from -π to π.
			return (float)(System.Math.Atan2(deltaY, deltaX));
		}

		//Returns x,y coordinates from a given angle and speed
		public static Vector3 GetXY(float speed, float angle) 
		{
			// 0.017453292519943295 is π/180 and turns the degree angle into radians.
			float xx = (float)(speed * System.Math.Cos(angle * 0.017453292519943295));
			float yy = (float)(speed * System.Math.Sin(angle * 0.017453292519943295));
			
			return new Vector3(xx,yy,0);	
		}

		//Resizes an object up or down at a scale proportional to the object's current size and given new size
		public static Vector2 Resize(Vector2 originalSize, Vector2 newSize)
		{
			Vector2 scale = new Vector2(1,1);
			float xx = originalSize.x, yy = originalSize.y;
			float newXX = newSize.x, newYY = newSize.y;
			float percRatio = newYY/newXX;
			
			// Same test as xx/yy > newXX/newYY. The side that hits the target first sets a uniform
			// scale, so the result fits inside. Example: 200x100 into 100x100 gives 0.5, or
			// 100x50.
			if (xx > yy/percRatio) {
				scale.x = scale.y = newXX/xx;
			} else {
				scale.x = scale.y = newYY/yy;
			}

			return scale;
		}

		//Resizes an object up or down at a scale proportional to the object's current size and given new size
		public static Vector2 ResizeToFit(Vector2 originalSize, Vector2 newSize)
		{
			Vector2 scale = new Vector2(1,1);
			float origWidth = originalSize.x, origHeight = originalSize.y;
			float newWidth = newSize.x, newHeight = newSize.y;
			
			float widthRatio = newWidth/origWidth;
			float heightRatio = newHeight/origHeight;
			
			// The larger ratio makes the result cover the target. Example: 200x100 into 100x100
			// gives 1, keeping 200x100.
			float finalRatio = widthRatio;
			if (heightRatio > widthRatio) {
				finalRatio = heightRatio;
			}
			
			scale.x = scale.y = finalRatio;
			return scale;
		}

		//Converts a string to an array of bytes
		public static byte[] StringToByteArray(string str)
		{
			// Two bytes per UTF-16 char in platform byte order, with no text encoding. Meant to
			// round-trip with ByteArrayToString.
			byte[] bytes = new byte[str.Length*2];
			System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
			return bytes;
		}

		//Converts an array of bytes to a string
		public static string ByteArrayToString(byte[] bytes)
		{
			// Expects an even byte count. With an odd count BlockCopy is asked to copy past the
			// end of chars and throws.
			char[] chars = new char[bytes.Length/2];
			System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
			return new string(chars);
		}

		//Escapes a string and converts spaces to %20 instead of +
		public static string EscapeString(string str, string charToFind="+", string charToReplace="%20")
		{
			// EscapeURL encodes spaces as "+", which the default arguments turn into "%20".
			string result = WWW.EscapeURL(str);
			
			//Replace spaces caused by escape URL with %20
			result = result.Replace(charToFind,charToReplace);
			
			return result;
		}

		//Since the server gets confused with back slash (\) and certain types of ampersand, replace them with different characters
		public static string SanitizeString(string str)
		{
			// Matches the two-character text backslash-n, not an actual newline.
			string sanitizedString = str.Replace("\\n", Environment.NewLine);
			sanitizedString = sanitizedString.Replace("%26","&");
			
			return sanitizedString;
		}

		/// <summary>
		/// Adjusts a point in world space to account for zoom and apply scaling
		/// </summary>
		/// <param name="pt">Point.</param>
		public static float ZoomPoint (float pt)
		{
			// Returns pt unchanged when ZoomFactor equals defaultZoom. Doubling the zoom halves
			// the result.
			return pt * (SB_GameCamera.defaultZoom / tk2dCamera.Instance.ZoomFactor);
		}

		/// <summary>
		/// Create a simple square Mesh
		/// </summary>
		public static Mesh CreateMesh ()
		{
			Mesh mesh = new Mesh();
			// The quad spans -1 to 1, a 2x2 square centred on the origin. Both triangles share the
			// diagonal from vertex 1 to vertex 2.
			Vector3[] vertices = new Vector3[4] {
				new Vector3(1, 1, 0),
				new Vector3(1, -1, 0),
				new Vector3(-1, 1, 0),
				new Vector3(-1, -1, 0)
			};
			Vector2[] uv = new Vector2[4] {
				new Vector2(1, 1),
				new Vector2(1, 0),
				new Vector2(0, 1),
				new Vector2(0, 0)
			};
			int[] triangles = new int[6] { 0, 1, 2, 2, 1, 3 };
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.triangles = triangles;
			mesh.RecalculateNormals();
			return mesh;
		}

		//Converts a Color32 RGB object to a hex string value
		public static string ColourToHex(Color32 color)
		{
			// Alpha is dropped. For example (255,128,0) gives "FF8000".
			string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
			return hex;
		}
		
		//Converts a Hexidecimal value of colour to a Unity Color32
		public static Color HexToColour(string hex)
		{
			if (hex.Length == 0) 
			{
				return new Color(0,0,0);
			}
			
			int startIndex = 0;
			// A leading '#' is optional. At least six hex digits must follow or Substring throws,
			// and any extra characters are ignored.
			if (hex.Substring(0, 1) == "#")
			{
				startIndex = 1;
			}
			
			byte r = byte.Parse(hex.Substring(startIndex, 2), System.Globalization.NumberStyles.HexNumber);
			byte g = byte.Parse(hex.Substring(startIndex + 2, 2), System.Globalization.NumberStyles.HexNumber);
			byte b = byte.Parse(hex.Substring(startIndex + 4, 2), System.Globalization.NumberStyles.HexNumber);
			
			return new Color32(r, g, b, 255); //255 is so that it has full opacity, rather than 0, which is transparent
		}

		//Parses an amazon store link into an http url. Only valid for android version
		public static string ParseAmazonStoreLink(string url)
		{
			string normalizedUrl = url;

			// The rewrite only happens when the device model does not contain "amazon". Those
			// devices get the web form of the store link.
			if (SystemInfo.deviceModel.ToLower().IndexOf("amazon") == -1)
			{	
				string prefix = "amzn://apps/android?";
				int index = normalizedUrl.ToLower().IndexOf(prefix);
				if (index > -1)
				{
					// Takes everything after prefix.Length from the start of url, so the prefix is
					// expected at index 0.
					string suffix = url.Substring(prefix.Length);
					normalizedUrl = "http://www.amazon.com/gp/mas/dl/android?" + suffix;
				}
			}

			return normalizedUrl;
		}
	}
}
