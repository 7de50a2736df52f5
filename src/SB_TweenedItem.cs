/*
 * Drives one tween on its GameObject: it moves the position, scales it, or fades a
 * SpriteRenderer's alpha over a fixed duration. MoveTo, ScaleTo or AlphaTo sets a constant
 * per-second rate from the current value. Each frame, Update adds that rate times the frame time.
 * Once the accumulated time reaches the duration, the value snaps to the target, the callback
 * fires once and the component destroys itself. OnDestroy then drops it from SB_Tweener's static
 * list. Paused freezes both the motion and the elapsed time.
 */
using UnityEngine;

using ValnoNor;
using ValnoNor.Utils;

public class SB_TweenedItem : MonoBehaviour
{
	private bool _tweenFinished;
	private System.Action<SB_TweenedItem> _tweenFinishedCallback;
	
	/// <summary>
	/// _targetVec holds the end position or the end scale, depending on _tweenType. _targetAlpha is
	/// used only by alpha tweens.
	/// </summary>
	private Vector3 _targetVec;
	private float _targetAlpha = 1;
	/// <summary>
	/// _xVal and _yVal are per-second rates: x and y velocity for Position, and x and y scale
	/// change for Scale. Alpha uses only _xVal, as its alpha change per second.
	/// </summary>
	private float _xVal;
	private float _yVal;
	
	private float _speed;
	private float _angle;
	
	private float _elapsed;
	private float _duration;
	
	private TweenType _tweenType;
	
	public enum TweenType { Position, Scale, Alpha }
	
	public bool Paused;
	
	/// <summary>
	/// Only x and y are animated; z jumps to target.z at the final snap. Calling this again on the
	/// same component restarts the timing and replaces the callback without firing the old one.
	/// </summary>
	public void MoveTo(Vector3 target, float duration, System.Action<SB_TweenedItem> callback = null)
	{
		_tweenType = TweenType.Position;
		_elapsed = 0;
		_targetVec = target;
		_duration = duration;
		_tweenFinishedCallback = callback;
		
		float dist = SB_Utils.GetDistance((Vector2)transform.position, (Vector2)_targetVec);
		_speed = dist / duration;
		_angle = SB_Utils.GetAngle((Vector2)transform.position, (Vector2)_targetVec);
		
		Vector3 deltaPos = SB_Utils.GetXY(_speed, _angle);
		_xVal = deltaPos.x;
		_yVal = deltaPos.y;
		
		Log ("MoveTo " + _targetVec + ", vx: " + _xVal + ", vy: " + _yVal + ", speed: " + _speed + ", angle: " + _angle);
	}
	
	/// <summary>
	/// Example: localScale (1,1,1) to (2,3,1) over 0.5 s gives rates of 2 and 4 per second. z is
	/// set only at the final snap.
	/// </summary>
	public void ScaleTo(Vector3 target, float duration, System.Action<SB_TweenedItem> callback = null)
	{
		_tweenType = TweenType.Scale;
		_elapsed = 0;
		_targetVec = target;
		_duration = duration;
		_tweenFinishedCallback = callback;
		
		Vector3 deltaSc = target - transform.localScale;
		_xVal = deltaSc.x / duration;
		_yVal = deltaSc.y / duration;
	}
	
	/// <summary>
	/// Example: alpha 1 to 0 over 0.25 s gives _xVal = -4 per second. Without a SpriteRenderer the
	/// rate is left unchanged, and UpdateAlpha finishes on its first run.
	/// </summary>
	public void AlphaTo(float target, float duration, System.Action<SB_TweenedItem> callback = null)
	{
		_tweenType = TweenType.Alpha;
		_elapsed = 0;
		_targetAlpha = target;
		_duration = duration;
		_tweenFinishedCallback = callback;
		
		SpriteRenderer sr = transform.GetComponent<SpriteRenderer>();
		if (sr != null)
		{
			float deltaA = _targetAlpha - sr.color.a;
			_xVal = deltaA / duration;
		}
	}
	
	/// <summary>
	/// Object.Destroy removes only this component, at the end of the frame; OnDestroy then drops it
	/// from SB_Tweener's list. The GameObject itself is kept.
	/// </summary>
	public void Kill()
	{
		Object.Destroy(this);
	}
	
	private void Update()
	{
		// Returning before deltaTime is added keeps a paused tween's remaining time intact, so it
		// resumes where it stopped.
		if (Paused) return;
		
		// Per-frame steps only roughly add up to the full change, so each update method snaps to
		// the exact target once _elapsed reaches _duration. A zero duration snaps on the first
		// unpaused frame.
		_elapsed += Time.deltaTime;
		if (_tweenType == TweenType.Position) UpdatePosition();
		if (_tweenType == TweenType.Scale) UpdateScale();
		if (_tweenType == TweenType.Alpha) UpdateAlpha();
	}
	
	private void UpdatePosition()
	{
		if (Paused) return;
		
		Vector3 newPos = transform.position;
		
		newPos.x += _xVal * Time.deltaTime;
		newPos.y += _yVal * Time.deltaTime;
		
		transform.position = newPos;
		float dist = SB_Utils.GetDistance((Vector2)transform.position, (Vector2)_targetVec);
		if (_elapsed >= _duration)
		{
			_xVal = 0;
			_yVal = 0;
			transform.position = _targetVec;
			TweenFinished();
		}
	}
	
	private void UpdateScale()
	{
		Vector3 newScale = transform.localScale;
		
		newScale.x += _xVal * Time.deltaTime;
		newScale.y += _yVal * Time.deltaTime;
		
		transform.localScale = newScale;
		
		if (_elapsed >= _duration)
		{
			_xVal = 0;
			_yVal = 0;
			
			transform.localScale = _targetVec;
			TweenFinished();
		}
	}
	
	private void UpdateAlpha()
	{
		SpriteRenderer sr = transform.GetComponent<SpriteRenderer>();
		if (sr == null)
		{
			TweenFinished();
			return;
		}
		
		Color newCol = sr.color;
		newCol.a += _xVal * Time.deltaTime;
		sr.color = newCol;
		
		if (_elapsed >= _duration)
		{
			newCol.a = _targetAlpha;
			_xVal = 0;
			sr.color = newCol;
			
			TweenFinished();
		}
	}
	
	/// <summary>
	/// The callback runs before Kill, while the component still exists. It is nulled afterwards so
	/// that a later call cannot fire it again.
	/// </summary>
	private void TweenFinished()
	{
		if (_tweenFinishedCallback != null) 
		{
			_tweenFinishedCallback(this);
			_tweenFinishedCallback = null;
		}
		
		_tweenFinished = true;
		Log ("FINISHED!");
		Kill();
	}
	
	private void Log(string msg)
	{
		Debug.Log ("[SB_TweenedItem] " + msg);
	}
	
	/// <summary>
	/// Runs however the component goes away, including through Kill or when its GameObject is
	/// destroyed, so SB_Tweener's list never keeps a destroyed item.
	/// </summary>
	private void OnDestroy()
	{
		ValnoNor.Tweening.SB_Tweener.RemoveTween(this);
	}
}
