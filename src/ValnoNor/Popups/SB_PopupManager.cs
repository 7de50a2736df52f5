using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Base;

namespace ValnoNor.Popups
{
	/// <summary>
	/// Opens a scene's popups and passes on what they report through OnPopupEvent: POPUP_STARTED
	/// when one opens, every option it chooses (gatingSuccess and gatingFailed included) while it is
	/// still the current popup, and POPUP_CLOSED once its outro is complete and it is destroyed.
	/// Popups can overlap: one opened from another's option becomes current while the other closes.
	/// </summary>
	public class SB_PopupManager
	{
		//////////////// CONSTS ////////////////
		// events
		public const string POPUP_STARTED = SB_Popup.popupStarted;
		public const string POPUP_CLOSED = SB_Popup.popupClosed;

		//////////////// EVENTS AS DELEGATES ////////////////
		public delegate void PopupEventDelegate(SB_BasePopup popup, string eventType);
		public event PopupEventDelegate OnPopupEvent;

		//////////////// VARIABLES ////////////////
		private Transform _popupHolder;

		// Open popups and their types, oldest first. The last one is the current popup.
		private List<SB_BasePopup> _popups = new List<SB_BasePopup>();
		private List<int> _popupTypes = new List<int>();

		//////////////// CONSTRUCTOR ////////////////
		/// <summary>
		/// Popups are placed under popupHolder (the scene's root) with their prefab layout; with
		/// null they stay at the top of the hierarchy.
		/// </summary>
		public SB_PopupManager(Transform popupHolder)
		{
			_popupHolder = popupHolder;
		}

		//////////////// PROPERTIES ////////////////
		public GameObject CurrentPopupObject
		{
			get { return PopupIsShowing ? CurrentPopupScript.gameObject : null; }
		}

		public SB_BasePopup CurrentPopupScript
		{
			get { return PopupIsShowing ? _popups[_popups.Count - 1] : null; }
		}

		/// <summary>
		/// The type the current popup was shown with, or -1 when none is open.
		/// </summary>
		public int CurrentPopupType
		{
			get { return PopupIsShowing ? _popupTypes[_popupTypes.Count - 1] : -1; }
		}

		public bool PopupIsShowing
		{
			get { return _popups.Count > 0; }
		}

		//////////////// PUBLIC METHODS ////////////////
		/// <summary>
		/// Instantiates popupVO.prefabName and hands the popup its vo before it starts. Without a vo
		/// the popup type's own prefab is used, with an empty vo of that type.
		/// </summary>
		public void ShowPopup(int popupType, SB_PopupVO popupVO = null)
		{
			if (popupVO == null) popupVO = DefaultPopupVO(popupType);

			if (popupVO == null)
			{
				Debug.LogError("SB_PopupManager: no popup prefab for popup type " + popupType);
				return;
			}

			GameObject prefab = (GameObject)Resources.Load(popupVO.prefabName, typeof(GameObject));
			GameObject popupObject = GameObject.Instantiate(prefab);

			if (_popupHolder != null) popupObject.transform.SetParent(_popupHolder, false);

			SB_BasePopup popup = popupObject.GetComponent<SB_BasePopup>();
			popup.vo = popupVO;

			popup.OnOptionChosen += HandlePopupOption;
			popup.OnStateChanged += HandlePopupStateChanged;

			SB_GatingPopup gatingPopup = popup as SB_GatingPopup;
			if (gatingPopup != null)
			{
				gatingPopup.OnGatingSuccess += HandleGatingSuccess;
				gatingPopup.OnGatingFailed += HandlePopupOption;
			}

			_popups.Add(popup);
			_popupTypes.Add(popupType);

			ReportEvent(popup, POPUP_STARTED);
		}

		//////////////// PRIVATE METHODS ////////////////
		/// <summary>
		/// The prefab each popup type opens when no vo is given. Alert types get an alert vo, which
		/// SB_AlertPopup expects.
		/// </summary>
		private SB_PopupVO DefaultPopupVO(int popupType)
		{
			switch (popupType)
			{
				case (int)PopupTypes.GATING:
				case 1:
					// parents' gate, and the gate before a profile is deleted
					return new SB_PopupVO(popupType, "Prefabs/SB_GatingPopup_Prefab");
				case 2:
					return new SB_PopupVO(popupType, "Prefabs/SB_ConfirmProfileDeletePopup_Prefab");
				case 3:
					return new SB_PopupVO(popupType, "Prefabs/SB_GamePausedPopup_Prefab");
				case SB_Popup.HELP:
					return new SB_PopupVO(popupType, "Prefabs/SB_HelpPopup_Prefab");
				case 6:
					return new SB_PopupVO(popupType, "Prefabs/SB_GameQuitPopup_Prefab");
				case 7:
					return new SB_PopupVO(popupType, "Prefabs/SB_CameraPopup_Prefab");
				case (int)PopupTypes.APP_UPDATE:
					return new SB_AlertPopupVO(popupType, "Prefabs/SB_AlertPopup_Prefab", string.Empty, string.Empty);
			}

			return null;
		}

		private void ReportEvent(SB_BasePopup popup, string eventType)
		{
			if (OnPopupEvent != null) OnPopupEvent(popup, eventType);
		}

		/// <summary>
		/// Removes the popup from the open list before reporting POPUP_CLOSED, so the listener sees
		/// whether another popup is still showing.
		/// </summary>
		private void ClosePopup(SB_BasePopup popup)
		{
			int index = _popups.IndexOf(popup);
			if (index < 0) return;

			_popups.RemoveAt(index);
			_popupTypes.RemoveAt(index);

			GameObject.Destroy(popup.gameObject);

			ReportEvent(popup, POPUP_CLOSED);
		}

		#region CALLBACK METHODS
		private void HandlePopupOption(SB_BasePopup popup, string option)
		{
			ReportEvent(popup, option);
		}

		/// <summary>
		/// A passed gate is reported and then closed by its outro, without an OPTION_CLOSE.
		/// </summary>
		private void HandleGatingSuccess(SB_BasePopup popup, string eventType)
		{
			ReportEvent(popup, eventType);

			popup.PlayOutro("Outro");
		}

		private void HandlePopupStateChanged(SB_BaseView view, string state)
		{
			if (state == SB_BaseView.STATE_OUTRO_COMPLETE) ClosePopup((SB_BasePopup)view);
		}
		#endregion
	}
}
