/*
 * A help screen that fills its two pages' Title and Text labels from
 * "config/help/monster_menu/pageN/text", keyed by each node's "id" attribute. Like the other help
 * screens, it calls the base SetupPages first, and every named child must exist or the lookup
 * throws.
 */
using UnityEngine;
using ValnoNor.Utils;
using ValnoNor.CALVOZO;
using UnityEngine.UI;
using ValnoNor.Controls;

namespace ValnoNor.Games.Common
{
	public class MonsterMenuHelp : Help
	{
		protected override void SetupPages()
		{
			base.SetupPages();

			//Page 1
			GameObject page = transform.Find("panel/Page1").gameObject;
			page.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_menu/page1/text", "title", "id");
			page.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_menu/page1/text", "text1", "id");
			// Page 1 has two text labels, while page 2 has one.
			page.transform.Find("Text2").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_menu/page1/text", "text2", "id");

			//Page 2
			page = transform.Find("panel/Page2").gameObject;
			page.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_menu/page2/text", "title", "id");
			page.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/monster_menu/page2/text", "text1", "id");
        }
	}
}
