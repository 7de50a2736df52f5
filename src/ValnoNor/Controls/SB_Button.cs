using UnityEngine;
using ValnoNor.Utils;

namespace ValnoNor.Controls
{
	/// <summary>
	/// A pressable button. The engine sends OnMouseDown/OnMouseUp through the object's 2D collider,
	/// and the button passes them on to its listeners as "MouseDown"/"MouseUp" while it is active.
	/// </summary>
	public class SB_Button : MonoBehaviour
	{
		//////////////// CONSTS ////////////////
		public const string BUTTON_DOWN = "MouseDown";
		public const string BUTTON_UP = "MouseUp";

		//////////////// EVENTS AS DELEGATES ////////////////
		public delegate void ButtonDelegate(SB_Button btn, string eventType);
		public event ButtonDelegate OnButtonDown;
		public event ButtonDelegate OnButtonUp;

		//////////////// VARIABLES ////////////////
		protected bool _isActive = true;
		protected string _label = string.Empty;
		protected GameObject _labelGameObject;

		private void Awake()
		{
			// The mouse messages only reach objects with a 2D collider.
			GetComponent<BoxCollider2D>();
		}

		/// <summary>
		/// An inactive button reports no presses.
		/// </summary>
		public bool isActive
		{
			get { return _isActive; }
			set { _isActive = value; }
		}

		/// <summary>
		/// The child "label"; null when the button has none.
		/// </summary>
		public GameObject LabelGameObject
		{
			get
			{
				if (_labelGameObject == null)
				{
					Transform labelTransform = transform.Find("label");
					if (labelTransform != null) _labelGameObject = labelTransform.gameObject;
				}
				return _labelGameObject;
			}
		}

		/// <summary>
		/// The button's text; it is shown by the SB_TextField of the label child, when there is one.
		/// </summary>
		public string label
		{
			get { return _label; }
			set
			{
				_label = value;
				if (LabelGameObject != null) LabelGameObject.GetComponent<SB_TextField>().text = value;
			}
		}

		/// <summary>
		/// Plays a state of the button's Animator.
		/// </summary>
		public void PlayAnimation(string clipName)
		{
			GetComponent<Animator>().Play(clipName);
		}

		private void OnMouseDown()
		{
			if (_isActive && OnButtonDown != null) OnButtonDown(this, BUTTON_DOWN);
		}

		private void OnMouseUp()
		{
			if (_isActive && OnButtonUp != null) OnButtonUp(this, BUTTON_UP);
		}
	}
}
