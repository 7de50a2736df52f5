using System.Collections.Generic;
using UnityEngine;

namespace ValnoNor.Base
{
	/// <summary>
	/// Plays a view's Animator states by name and tells when a clip has ended. animationStates lists
	/// the states the Animator holds; a clip not in the list is not played. A clip has ended when the
	/// Animator's normalized time reaches 1; a looping clip then starts again.
	/// </summary>
	public class SB_AnimationController
	{
		private Animator _animator;
		private string _currentClip = string.Empty;
		/// <summary>
		/// Plays still to come after the current one; -1 loops until another clip is played.
		/// </summary>
		private int _loops;
		private int _playFrame;

		public List<string> animationStates { get; set; }

		public SB_AnimationController(Animator animator, List<string> states)
		{
			_animator = animator;
			animationStates = states;
		}

		/// <summary>
		/// Plays the clip from its start; loops is the number of extra plays (-1 for ever).
		/// </summary>
		public void PlayAnimation(string clipName, int loops = 0)
		{
			if (_animator == null || !animationStates.Contains(clipName))
			{
				Debug.LogWarning("[SB_AnimationController] No animation state " + clipName);
				return;
			}

			_currentClip = clipName;
			_loops = loops;
			_playFrame = Time.frameCount;
			_animator.Play(clipName, -1, 0f);
		}

		/// <summary>
		/// True while clipName is the clip last played and it has not ended.
		/// </summary>
		public bool IsPlaying(string clipName)
		{
			return _currentClip == clipName;
		}

		/// <summary>
		/// Called by the view every frame. The Animator's time is read from the frame after a play on,
		/// once the play has taken effect.
		/// </summary>
		public void Update()
		{
			if (_currentClip == string.Empty || Time.frameCount == _playFrame) return;
			if (_animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1) return;

			if (_loops == 0)
			{
				_currentClip = string.Empty;
				return;
			}

			if (_loops > 0) _loops--;
			_playFrame = Time.frameCount;
			_animator.Play(_currentClip, -1, 0f);
		}
	}
}
