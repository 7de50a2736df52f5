/*
 * Fills a two-page help popup for story picking with text read from the config XML. After the base
 * Help setup runs, the override locates panel/Page1 and panel/Page2. It sets each Text child from
 * a node under config/help/pick_story, keyed by names like "title" or "text1" with the attribute
 * "id".
 */
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.MelmeVio.Games.StoryCreator;
using ValnoNor.Utils;

namespace ValnoNor.Games.Common
{
    public class PickStoryHelp : Help
    {
        

        protected override void SetupPages()
        {
            base.SetupPages();

            // If a child named here is missing from the prefab, Find returns null and the chained
            // call throws.
            GameObject page1 = transform.Find("panel/Page1").gameObject;
            page1.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_story/page1/text", "title", "id");
            page1.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_story/page1/text", "text1", "id");
            page1.transform.Find("Text2").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_story/page1/text", "text2", "id");
            page1.transform.Find("Text3").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_story/page1/text", "text3", "id");

            // Page2 is filled with only a title and a single text line, not three.
            GameObject page2 = transform.Find("panel/Page2").gameObject;
            page2.transform.Find("Title").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_story/page2/text", "title", "id");
            page2.transform.Find("Text1").gameObject.GetComponent<Text>().text = SB_Utils.GetNodeValueFromConfigXML("config/help/pick_story/page2/text", "text1", "id");
        }
    }
}
