/*
 * Popup data that adds one flag to the base popup fields: whether a cancel button is shown. The
 * flag defaults to true and is fixed at construction.
 */
using UnityEngine;
using ValnoNor.Data;

namespace ValnoNor.Popups
{
	public class SB_AlertPopupVO:SB_PopupVO
	{
		protected bool _showCancelBtn = true;
		
		public SB_AlertPopupVO(int popupType, string prefabType, string title, string body, bool showCancelBtn = true):base(popupType, prefabType, title, body)
		{
			_showCancelBtn = showCancelBtn;
		}
		
		public bool ShowCancelBtn
		{
			get { return _showCancelBtn; }
		}
		
		public override string ToString()
		{
			string str = base.ToString();
			str += ", ShowCancelBtn: " + ShowCancelBtn;
			
			return str;
		}
	}
}
