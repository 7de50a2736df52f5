/*
 * Fills a two-page help popup with text read from the config XML. After the base Help setup runs,
 * the override finds panel/Page1 and panel/Page2. It sets each Text child from a node under
 * config/help/pick_page, passing keys such as "title" or "text1" together with the attribute name
 * "id".
 */
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.Utils;

namespace ValnoNor.Games.Common
{
    public class PickPageHelp : Help
    {
        

        protected override void SetupPages()
        {
            // The base setup runs first, and the text is then written onto the pages it prepared.
            base.SetupPages();

            // Transform.Find returns null for a missing child, so a renamed page makes .gameObject
            // throw NullReferenceException.
            GameObject page1 = transform.Find("panel/Page1").gameObject;
            page1.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_page/page1/text", "title", "id");
            page1.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_page/page1/text", "text1", "id");
            page1.transform.Find("Text2").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_page/page1/text", "text2", "id");
            page1.transform.Find("Text3").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_page/page1/text", "text3", "id");
            
            // The second page only has a title and one text line.
            GameObject page2 = transform.Find("panel/Page2").gameObject;
            page2.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_page/page2/text", "title", "id");
            page2.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_page/page2/text", "text1", "id");
        }
    }
}
