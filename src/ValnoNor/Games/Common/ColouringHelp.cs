/*
 * Fills the first help page's title and two text fields with colouring copy taken from the config
 * XML, after the base Help class has set up its pages.
 */
using UnityEngine;
using UnityEngine.UI;
using ValnoNor;
using ValnoNor.Scenes;
using ValnoNor.Base;
using ValnoNor.Utils;
using ValnoNor.Cam;

namespace ValnoNor.Games.Common
{
	public class ColouringHelp : Help
	{
		public ColouringHelp(){}
		
		protected override void SetupPages()
		{
			// The base setup runs first, and then the Page1 labels are looked up and replaced.
			base.SetupPages();
			GameObject page1 = transform.Find("panel/Page1").gameObject;
			page1.transform.Find("Title").gameObject.GetComponent<Text>().text =  SB_Utils.GetNodeValueFromConfigXML("config/help/colouring/page1/text", "title", "id");
			page1.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/colouring/page1/text", "text1", "id");
			page1.transform.Find("Text2").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/colouring/page1/text", "text2", "id");
		}
	}
}
