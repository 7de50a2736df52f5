using UnityEngine;
using ValnoNor.Base;

namespace ValnoNor.Games.Common.UI
{
	/// <summary>
	/// Countdown clock that sweeps a hand and two half-disc masks over the timer duration.
	/// </summary>
	public class CircularClock : SB_Timer
	{
		private GameObject _hand;
		private GameObject _halfLeft;
		private GameObject _halfRight;
		private GameObject _backLeft;
		private GameObject _backRight;
		private float _rotationSpeed;
		private bool _clockPassedHalfway = false;

		public CircularClock()
		{

		}

		protected override void Start()
		{
			base.Start();
			_hand = transform.Find ("hand").gameObject;
			_halfLeft = transform.Find ("half_left").gameObject;
			_halfRight = transform.Find ("half_right").gameObject;
			_backLeft = transform.Find ("back_left").gameObject;
			_backRight = transform.Find ("back_right").gameObject;

			// hide these holders
			_backLeft.SetActive (false);
			_backRight.SetActive (false);
		}

		public override void StartTimer (float duration = 0)
		{
			// Degrees per second, e.g. a 30 second timer turns 12 degrees each second. A duration
			// of zero, the default, divides by zero.
			_rotationSpeed = 360 / duration;
			_clockPassedHalfway = false;

			// reveal back holders
			_backLeft.SetActive (true);
			_backRight.SetActive (true);

			// show both halves again at zero rotation, as a previous run leaves them hidden and turned
			_halfLeft.SetActive (true);
			_halfRight.SetActive (true);
			_halfLeft.transform.rotation = Quaternion.identity;
			_halfRight.transform.rotation = Quaternion.identity;

			base.StartTimer (duration);
		}

		protected override void UpdateTick ()
		{
			base.UpdateTick ();

			// Progress in degrees, from 0 at the start to 360 when elapsed equals duration.
			float currentPosition = _elapsed / _duration * 360f; // 0 - 360
			float delta = _rotationSpeed * Time.deltaTime;

			_hand.transform.Rotate (0, 0, -delta);
			_halfRight.transform.Rotate (0, 0, -delta);

			// If the clock has moved 180 degrees then hide the right hand clock holder,
			// then continue to hide the left holder as it sweeps into the space formerly held by the right holder.

			if (currentPosition > 180) {
				_halfRight.SetActive (false);
				_clockPassedHalfway = true;
				}

			if (_clockPassedHalfway) {
				_halfLeft.transform.Rotate (0, 0, -delta);
				// Quaternion z reaches -1 at a 180 degree turn about z, so the left half hides
				// once it has swept a full half-turn.
				if (_halfLeft.transform.rotation.z <= -1) {
					_halfLeft.SetActive (false);
					_clockPassedHalfway = true;
				}
			}

			if (currentPosition >= 360) {
				_halfLeft.gameObject.SetActive (false);
				_halfRight.gameObject.SetActive (false);
			}

		}

		protected override void UpdateFinished ()
		{
			// reset the clock hand to always end at zero rotation
			_hand.transform.rotation = new Quaternion(0, 0, 0, _hand.transform.rotation.w);
			
			base.UpdateFinished ();
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy();
			
			_hand = null;
			
			_halfLeft = null;
			_halfRight = null;
			
			_backLeft = null;
			_backRight = null;
		}
	}
}
