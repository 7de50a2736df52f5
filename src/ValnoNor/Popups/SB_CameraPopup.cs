/*
 * Popup type that adds only a PHOTO_SAVED string constant to its base.
 */
using UnityEngine;
using ValnoNor.Utils;
using ValnoNor.Controls;
using ValnoNor.Base;

namespace ValnoNor.Popups
{
	public class SB_CameraPopup:SB_BasePopup
	{
		public const string PHOTO_SAVED = "photoSaved";
		
		public SB_CameraPopup():base()
		{
			
		}
	}
}
