/*
 * After the base setup, fills the first help page's title and two text fields from the config XML.
 */
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Utils;

namespace ValnoNor.Games.Common
{
	public class GenericSwipeHelp : Help
	{
		protected override void SetupPages ()
		{
			base.SetupPages ();
			
			GameObject page1 = transform.Find ("panel").Find ("Page1").gameObject;
			// Each lookup reads the config/help/generic_swipe/page1/text node by id. Page1 must
			// hold Title, Text1 and Text2, each with a Text component.
			page1.transform.Find ("Title").gameObject.GetComponent<Text> ().text = SB_Utils.GetNodeValueFromConfigXML ("config/help/generic_swipe/page1/text", "title", "id");
			GameObject txt = page1.transform.Find ("Text1").gameObject;
			txt.GetComponent<Text> ().text = SB_Utils.GetNodeValueFromConfigXML ("config/help/generic_swipe/page1/text", "text1", "id");
			
			txt = page1.transform.Find ("Text2").gameObject;
			txt.GetComponent<Text> ().text = SB_Utils.GetNodeValueFromConfigXML ("config/help/generic_swipe/page1/text", "text2", "id");
		}
	}
}
