/*
 * A help screen that fills five pages' text from the config XML. SetupPages calls the base first
 * and then, for each page, finds "panel/PageN" and sets the Title and TextN labels from
 * "config/help/monster_maker/pageN/text", keyed by the node's "id" attribute. Start and OnDestroy
 * only forward to the base. Every named child must exist in the hierarchy: Transform.Find returns
 * null for a missing one, and reading .gameObject from it throws a NullReferenceException.
 */
using UnityEngine;
using ValnoNor.Utils;
using ValnoNor.CALVOZO;
using UnityEngine.UI;
using ValnoNor.Controls;

namespace ValnoNor.Games.Common
{
	public class MonsterMakerHelp : Help
	{
	
		/// <summary>
		/// Nothing is set up here; page text is filled in SetupPages.
		/// </summary>
		public MonsterMakerHelp()
		{
		}
	
		protected override void Start()
		{
			base.Start();
		}
		
		protected override void SetupPages()
		{
			// The base setup runs before the labels are written.
			base.SetupPages();

			//Page 1
			GameObject page = transform.Find("panel/Page1").gameObject;
			// For example, the title label takes the config value whose "id" is "title" under
			// page1/text.
			page.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page1/text", "title", "id");
			page.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page1/text", "text1", "id");
		
			//Page 2
			page = transform.Find("panel/Page2").gameObject;
			page.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page2/text", "title", "id");
			page.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page2/text", "text1", "id");
		
			//Page 3
			page = transform.Find("panel/Page3").gameObject;
			page.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page3/text", "title", "id");
			page.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page3/text", "text1", "id");
		
			//Page 4
			page = transform.Find("panel/Page4").gameObject;
			page.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page4/text", "title", "id");
			page.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page4/text", "text1", "id");
		
			//Page 5
			page = transform.Find("panel/Page5").gameObject;
			// Page 5 is the only page with four text labels after its title, and each needs a
			// matching id in the config.
			page.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page5/text", "title", "id");
			page.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page5/text", "text1", "id");
			page.transform.Find("Text2").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page5/text", "text2", "id");
			page.transform.Find("Text3").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page5/text", "text3", "id");
			page.transform.Find("Text4").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_maker/page5/text", "text4", "id");
		}
	
	
	
		/// <summary>
		/// Only forwards to the base, so the base cleanup still runs.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
		}
	}
}
