using UnityEngine;

namespace ValnoNor.Base
{
	/// <summary>
	/// A view that counts time: StartTimer runs it for a duration, UpdateTick runs every frame while it
	/// counts and UpdateFinished once the duration has passed.
	/// </summary>
	public class SB_Timer : SB_BaseView
	{
		protected float _duration;
		protected float _elapsed;

		private bool _running;

		public SB_Timer()
		{
		}

		public virtual void StartTimer(float duration = 0)
		{
			_duration = duration;
			_elapsed = 0;
			_running = true;
		}

		protected override void Update()
		{
			base.Update();

			if (!_running) return;

			_elapsed += Time.deltaTime;
			UpdateTick();

			if (_elapsed >= _duration)
			{
				_running = false;
				UpdateFinished();
			}
		}

		protected virtual void UpdateTick()
		{
		}

		protected virtual void UpdateFinished()
		{
		}
	}
}
