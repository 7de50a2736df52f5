/*
 * Holds the state of one story page: its number, layout type, chosen cell, XML element, and
 * whether the cell items are loaded. Reset differs from the field defaults: it sets PageLayoutType
 * to "Page0", whereas a new instance starts with an empty string.
 */
using System.Xml;

namespace ValnoNor.MelmeVio.Games.StoryCreator
{
	/// <summary>
	/// STORY page data for StoryCreator game.
	/// </summary>
	public class StoryPageData
	{
		public int PageNum = 0;
		public string PageLayoutType = "";
		/// <summary>
		/// -1 means no cell chosen, both at construction and after Reset.
		/// </summary>
		public int ChosenCell = -1;
		public XmlElement PageXML;
		public bool CellItemsLoaded = false;

        public void Reset()
        {
            PageNum = 0;
            PageLayoutType = "Page0";
            ChosenCell = -1;
            PageXML = null;
            CellItemsLoaded = false;
        }

        public string ToString()
        {
            string output = "[StoryPageData] ";
            output += "\n\tPageNum: " + PageNum;
            output += "\n\tPageLayoutType: " + PageLayoutType;
            output += "\n\t\tChosenCell: " + ChosenCell;
            // The XML is written out only when a page element is attached.
            if (PageXML != null)
                output += "\n\tPageXML: " + PageXML.OuterXml;
            output += "\n\t\tCellItemsLoaded: " + CellItemsLoaded;

            return output;
        }

    }
}
