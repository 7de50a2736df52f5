using System;
using UnityEngine;
using ValnoNor.Controls;

namespace ValnoNor.Utils
{
	/// <summary>
	/// An in-app keyboard. Its key buttons (the SB_Buttons under it, named as SB_Keyboard_Keys names them) build a
	/// string: a character key adds its character while the string is shorter than config.maxLength, space adds a
	/// space, delete removes the last character. Every key press is then reported through OnKeyPressed with the key's
	/// code (SB_Keyboard_Keys.DONE for the done key, which only reports).
	/// </summary>
	public class SB_Keyboard : MonoBehaviour
	{
		//////////////// EVENTS AS DELEGATES ////////////////
		/// <summary>
		/// Called after each key press, with the key's code.
		/// </summary>
		public Action<int> OnKeyPressed;

		//////////////// VARIABLES ////////////////
		private SB_KeyboardStyleConfig _config = new SB_KeyboardStyleConfig();
		private string _string = string.Empty;
		private SB_Button[] _keys;

		//////////////// INIT METHODS ////////////////
		private void Start()
		{
			_keys = GetComponentsInChildren<SB_Button>(true);
			foreach (SB_Button key in _keys)
			{
				key.OnButtonUp += OnKeyUp;
			}
		}

		//////////////// STRING ////////////////
		public SB_KeyboardStyleConfig config
		{
			get { return _config; }
			set { _config = value; }
		}

		public string GetString()
		{
			return _string;
		}

		public void SetString(string s)
		{
			_string = s;
		}

		public void HideKeyboard()
		{
			gameObject.SetActive(false);
		}

		//////////////// KEYS ////////////////
		private void OnKeyUp(SB_Button btn, string eventType)
		{
			int keyCode = SB_Keyboard_Keys.GetKeyCode(btn.name);
			switch (keyCode)
			{
				case 0:
					return;
				case SB_Keyboard_Keys.DONE:
					break;
				case SB_Keyboard_Keys.DELETE:
					if (_string.Length > 0)
					{
						_string = _string.Substring(0, _string.Length - 1);
					}
					break;
				default:
					if (_string.Length < _config.maxLength)
					{
						_string += (char)keyCode;
					}
					break;
			}

			if (OnKeyPressed != null)
			{
				OnKeyPressed(keyCode);
			}
		}

		//////////////// DESTROY ////////////////
		private void OnDestroy()
		{
			if (_keys != null)
			{
				foreach (SB_Button key in _keys)
				{
					if (key != null) key.OnButtonUp -= OnKeyUp;
				}
			}
			OnKeyPressed = null;
		}
	}
}
