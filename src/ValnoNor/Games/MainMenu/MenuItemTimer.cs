/*
 * Timer that moves an animation through groups of menu items. Each time the timer runs out, the
 * previous group goes back to Idle, the next group plays animToPlay, and the timer restarts.
 * Groups are added with AddItemGroup as lists of GameObjects, and each object needs an Animator.
 * StartTimerWith sets one interval for the first pass through the groups and another for later
 * passes.
 */
using System.Collections;
using ValnoNor.Base;
using ValnoNor.Sound;
using ValnoNor.Games.Common.UI;
using KeyboardKeys = ValnoNor.Utils.SB_Keyboard_Keys;
using UnityEngine;

namespace ValnoNor.Games.MainMenu
{
    public class MenuItemTimer : SB_Timer
    {

        public string animToPlay = "Wiggle";
        public float timerDurationSecs = 2;

        float _firstDurationSecs;
        float _secondDurationSecs;

        ArrayList _menuItemGroups = new ArrayList();
        ArrayList _currentMenuItemGroup;

        int _currentAnimatingMenuItemsIndex = -1;
        
        /// <summary>
        /// -1 means no duration has been chosen yet, so StartTimer falls back to timerDurationSecs.
        /// </summary>
        float _currentTimerDurationSecs = -1;

        public MenuItemTimer()
            : base()
        {
        }

        public void StartTimer()
        {
			if(_currentTimerDurationSecs < 0) _currentTimerDurationSecs = timerDurationSecs;
            base.StartTimer(_currentTimerDurationSecs);
        }

		public void StartTimerWith(float first, float second)
		{
			_firstDurationSecs = first;
			_secondDurationSecs = second;
			_currentTimerDurationSecs = first;
			StartTimer();
		}

		public int currentAnimatingMenuItemsIndex {
			get {return _currentAnimatingMenuItemsIndex;}
		}

        public void AddItemGroup(ArrayList items)
        {
            _menuItemGroups.Add(items);
        }

        /// <summary>
        /// At least one group must have been added, or the indexing below fails once the index
        /// wraps to 0.
        /// </summary>
        public void AnimateMenuItems(int n)
        {
            _currentAnimatingMenuItemsIndex = n;

				// Wrap example with three groups: n = 3 is past the last index 2, so the index
				// becomes 0. On wrapping, the interval also switches to the second duration when
				// that value is positive.
				if(_currentAnimatingMenuItemsIndex > _menuItemGroups.Count - 1)
				{
					_currentAnimatingMenuItemsIndex = 0;
					if(_secondDurationSecs > 0) _currentTimerDurationSecs = _secondDurationSecs;
				}

            int i = 0;
            GameObject item;
            Animator animator;

            // This is null on the first call, so nothing is set back to Idle then.
            if (_currentMenuItemGroup != null)
            {
                for (i = 0; i < _currentMenuItemGroup.Count; i++)
                {
                    item = (GameObject)_currentMenuItemGroup[i];
                    animator = item.GetComponent<Animator>();
                    animator.Play("Idle");
                }
            }

            _currentMenuItemGroup = (ArrayList)_menuItemGroups[_currentAnimatingMenuItemsIndex];
            for (i = 0; i < _currentMenuItemGroup.Count; i++)
            {
                item = (GameObject)_currentMenuItemGroup[i];
                animator = item.GetComponent<Animator>();
                animator.Play(animToPlay);
            }
        }

        override protected void UpdateFinished()
        {
            base.UpdateFinished();
            // The index starts at -1, so the first time the timer runs out it animates group 0.
            AnimateMenuItems(_currentAnimatingMenuItemsIndex + 1);
            // Restarts with the current duration, which after the first full cycle may be the
            // second duration from StartTimerWith.
            StartTimer(_currentTimerDurationSecs);
        }

        protected override void OnDestroy()
        {
            // Each group list is cleared as it is removed, so this timer no longer holds any
            // GameObject references.
            while (_menuItemGroups.Count > 0)
            {
                ArrayList menuItemGroup = (ArrayList)_menuItemGroups[0];
                _menuItemGroups.RemoveAt(0);
                menuItemGroup.Clear();
                menuItemGroup = null;
            }
            _menuItemGroups = null;
            _currentMenuItemGroup = null;
            base.OnDestroy();
        }

    }
}
