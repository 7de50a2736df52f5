/*
 * Fills the story creator help panel with text from the config XML. SetupPages first lets the base
 * class set up its pages, then finds the five page objects from panel/Page1 to panel/Page5. It
 * writes each Title and text label from the matching config/help/story_creator/pageN/text node,
 * looked up by the element name and "id".
 */
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Base;
using ValnoNor.Controls;

using ValnoNor.Utils;

namespace ValnoNor.Games.Common
{
	public class StoryCreatorHelp : Help
	{
		public StoryCreatorHelp() {}

		/// <summary>
		/// Start and OnDestroy only forward to the base class.
		/// </summary>
		protected override void Start()
		{
			base.Start();
		}
		
		protected override void SetupPages()
		{
			base.SetupPages();

			// Each Find path must exist in the prefab, or .gameObject fails with a
			// NullReferenceException before later pages are filled; GetComponent("Text") finds the
			// component by type name and returns Component, hence the casts to Text.
			GameObject page1				= transform.Find("panel/Page1").gameObject;
			
			((Text)page1.transform.Find("Title").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page1/text", "title", "id");
			((Text)page1.transform.Find("Text1").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page1/text", "text1", "id");

			// Pages two to four follow the same pattern, with only the page number changed in both
			// the object path and the config path.
			GameObject page2				= transform.Find("panel/Page2").gameObject;
			
			((Text)page2.transform.Find("Title").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page2/text", "title", "id");
			((Text)page2.transform.Find("Text1").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page2/text", "text1", "id");

			GameObject page3				= transform.Find("panel/Page3").gameObject;
			
			((Text)page3.transform.Find("Title").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page3/text", "title", "id");
			((Text)page3.transform.Find("Text1").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page3/text", "text1", "id");	
			
			GameObject page4				= transform.Find("panel/Page4").gameObject;
			
			((Text)page4.transform.Find("Title").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page4/text", "title", "id");
			((Text)page4.transform.Find("Text1").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page4/text", "text1", "id");

			// Page five has five body labels, Text1 to Text5, each read from its own key under the
			// same node path.
			GameObject page5				= transform.Find("panel/Page5").gameObject;
			
			((Text)page5.transform.Find("Title").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page5/text", "title", "id");
			((Text)page5.transform.Find("Text1").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page5/text", "text1", "id");
			((Text)page5.transform.Find("Text2").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page5/text", "text2", "id");
			((Text)page5.transform.Find("Text3").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page5/text", "text3", "id");
			((Text)page5.transform.Find("Text4").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page5/text", "text4", "id");
			((Text)page5.transform.Find("Text5").gameObject.GetComponent("Text")).text = SB_Utils.GetNodeValueFromConfigXML("config/help/story_creator/page5/text", "text5", "id");
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy();
		}
	}
}
