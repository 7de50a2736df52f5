using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Base;
using ValnoNor.Controls;

namespace ValnoNor.Games.Common
{
	/// <summary>
	/// The level picker a game shows before play. Its buttons level1_btn to levelN_btn reach the game scene through
	/// OnButton. When the game's levels are locked, LockButtons locks every level above the profile's skill level: the
	/// button plays "Locked" and its presses are dropped. A level just unlocked plays "Unlock", the others "Idle".
	/// </summary>
	public class DifficultySelect : SB_BaseView
	{
		//////////////// VARIABLES ////////////////
		private List<SB_Button> _lockedButtons = new List<SB_Button>();

		//////////////// PUBLIC METHODS ////////////////
		/// <summary>
		/// skillLevel is the highest playable level, counted from 0 (level1_btn); unlockRequired marks that level as
		/// just unlocked.
		/// </summary>
		public void LockButtons(int skillLevel, bool unlockRequired)
		{
			_lockedButtons.Clear();

			foreach (SB_Button btn in GetComponentsInChildren<SB_Button>(true))
			{
				int level = LevelOf(btn.name);
				if (level < 0) continue;

				if (level > skillLevel)
				{
					_lockedButtons.Add(btn);
					btn.PlayAnimation("Locked");
				}
				else if (unlockRequired && level == skillLevel)
				{
					btn.PlayAnimation("Unlock");
				}
				else
				{
					btn.PlayAnimation("Idle");
				}
			}
		}

		//////////////// PRIVATE METHODS ////////////////
		/// <summary>
		/// The level of a button named levelN_btn, counted from 0; -1 for any other button.
		/// </summary>
		private int LevelOf(string buttonName)
		{
			int level;
			if (buttonName.StartsWith("level") && buttonName.EndsWith("_btn") &&
				int.TryParse(buttonName.Substring(5, buttonName.Length - 9), out level)) return level - 1;

			return -1;
		}

		#region CALLBACK METHODS
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			if (_lockedButtons.Contains(btn)) return;

			base.OnBtnHandler(btn, eventType);
		}
		#endregion

		//////////////// DESTROY ////////////////
		protected override void OnDestroy()
		{
			_lockedButtons.Clear();

			base.OnDestroy();
		}
	}
}
