/*
 * Fills the first help page of the story reader with a title and two text blocks read from the
 * config XML, after the base class has set up its pages.
 */
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Utils;
using ValnoNor.Controls;

namespace ValnoNor.Games.Common
{
	public class StoryReaderHelp : Help
	{
		public StoryReaderHelp()
		{
			
		}

		protected override void SetupPages ()
		{
			base.SetupPages ();

			// Find returns null when panel/Page1 is missing, and reading gameObject from it then
			// throws, so the prefab must hold Page1 with Title, Text1 and Text2 children that
			// carry Text components.
			GameObject pageRef = transform.Find ("panel/Page1").gameObject;
			pageRef.transform.Find ("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML ("config/help/story_reader/page1/text", "title", "id");
			pageRef.transform.Find ("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML ("config/help/story_reader/page1/text", "text1", "id");
			pageRef.transform.Find ("Text2").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML ("config/help/story_reader/page1/text", "text2", "id");
		}
	}
}
