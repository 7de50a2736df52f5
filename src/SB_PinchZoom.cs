/*
 * Lets a user scale and rotate a Target transform with a two-finger gesture, reading touches each
 * frame in Update. On the first frame with exactly two touches it captures the finger positions,
 * their distance and angle, and the target's scale and rotation. Later frames derive scale from
 * the distance ratio and rotation from the angle change, both measured against those captured
 * values. When the touch count falls from more than one to one or none, it raises
 * OnMultiTouchEnded and calls Reset, so the next gesture captures fresh start values.
 */
using UnityEngine;
using ValnoNor.Loaders;
using ValnoNor.Utils;
using ValnoNor.Base;
using ValnoNor.CALVOZO;
using ValnoNor.Data;
using System;

public class SB_PinchZoom : MonoBehaviour
{
	/// <summary>
	/// The threshold applies to the absolute change in the touch-pair angle, as returned by
	/// SB_Utils.GetAngle, before rotation begins. The comparison uses &gt;, so a change of exactly
	/// 8 does not count.
	/// </summary>
	public int MINIMUM_ROTATION_DELTA = 8;

    public Transform Target;
    /// <summary>
    /// These are limits on the absolute scale of each axis. A candidate scale outside them on
    /// either axis is rejected as a whole, not clamped.
    /// </summary>
    public Vector2 MinimumScale = new Vector2(0.1f, 0.1f);
    public Vector2 MaximumScale = new Vector2(5f,5f);
    public bool CanScaleX = true;
    public bool CanScaleY = true;
    public bool CanRotate = true;

    private bool _multiTouchStarted = false;
    private Vector2 _touch0StartPos;
    private Vector2 _touch1StartPos;
    private float _touchStartDistance;
    private Vector2 _targetStartScale;
    private Quaternion _targetStartRotation;
    private float _touchStartAngle;
    /// <summary>
    /// This ends up equal to the target's starting z rotation, because it is the start angle minus
    /// _touchStartAngle.
    /// </summary>
    private float _touchStartAngleOffset;
    /// <summary>
    /// This latches true once the threshold is passed and stays true until Reset, so small wobbles
    /// after that still rotate the target.
    /// </summary>
    private bool _isRotating;

    /// <summary>
    /// The maintain aspect ratio.
    /// If true, the pinch will apply same scale value to both x and y
    /// </summary>
    public bool MaintainAspectRatio = false;

    /// <summary>
    /// The on multi touch started.
    /// Called when multitouch events have started (zooming and rotating)
    /// </summary>
    public Action<SB_PinchZoom> OnMultiTouchStarted;

    /// <summary>
    /// The on multi touch ended.
    /// called when multitouch events have finished (zooming and rotating)
    /// </summary>
    public Action<SB_PinchZoom> OnMultiTouchEnded;

    /// <summary>
    /// Gets a value indicating whether this <see cref="SB_PinchZoom"/> multi touch started.
    /// </summary>
    /// <value><c>true</c> if multi touch started; otherwise, <c>false</c>.</value>
    public bool MultiTouchStarted
    {
        get { return _multiTouchStarted; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is rotating.
    /// </summary>
    /// <value><c>true</c> if this instance is rotating; otherwise, <c>false</c>.</value>
    public bool IsRotating
    {
        get { return _isRotating;}
    }

    /// <summary>
    /// Reset this instance.
    /// </summary>
    public void Reset()
    {
        // Only the gesture flags are cleared; the target keeps whatever scale and rotation the
        // gesture left.
        _multiTouchStarted = false;
        _isRotating = false;
    }

    /// <summary>
    /// Holds the previous frame's touch count, used to detect the drop from two fingers to fewer.
    /// </summary>
    private int _numTouches;

    void Update()
    {
        // Only exactly two touches drive the gesture. With three or more touches the target is
        // left alone, but the gesture does not end until the count falls to one or zero.
        if(Input.touchCount ==2)
        {
			if(Target== null)
            {
				return;
			}

            Touch touchZero = Input.GetTouch(0);
		    Touch touchOne = Input.GetTouch(1);

		    if(!_multiTouchStarted)
            {
				_multiTouchStarted = true;

				_touch0StartPos = touchZero.position;
				_touch1StartPos = touchOne.position;

                _touchStartDistance = SB_Utils.GetDistance(_touch0StartPos, _touch1StartPos);
				_targetStartScale = Target.localScale;
				_targetStartRotation = Target.rotation;

				_touchStartAngle = SB_Utils.GetAngle(_touch0StartPos, _touch1StartPos) - _targetStartRotation.eulerAngles.z;
				_touchStartAngleOffset = SB_Utils.GetAngle(_touch0StartPos, _touch1StartPos) - _touchStartAngle;

                if(OnMultiTouchStarted != null)
                {
                    OnMultiTouchStarted(this);    
                }		
			}

		    Vector2 touch0Position = touchZero.position;
		    Vector2 touch1Position = touchOne.position;
			float touchCurrentDistance = SB_Utils.GetDistance(touch0Position, touch1Position);
			
			float touchDistanceDelta = touchCurrentDistance - _touchStartDistance;

			// This is the scale factor relative to the gesture start. Fingers that start 100 apart
			// and are now 150 apart give 1.5, so a start scale of (2, 2) becomes (3, 3).
			float touchDistanceDeltaPercentage = touchCurrentDistance / _touchStartDistance;

			Debug.LogError("_touchStartDistance: " + _touchStartDistance +", touchCurrentDistance: " + touchCurrentDistance +", touchDistanceDelta: " + touchDistanceDelta + ", touchDistanceDeltaPercentage: " + touchDistanceDeltaPercentage);

			Vector2 targetScale = _targetStartScale;

			targetScale.x = touchDistanceDeltaPercentage * _targetStartScale.x;
			targetScale.y = touchDistanceDeltaPercentage * _targetStartScale.y;

		    // A locked axis keeps the target's current value, not its start value.
		    if (!CanScaleX)
		    {
		        targetScale.x = Target.localScale.x;
		    }
		    if (!CanScaleY)
		    {
		        targetScale.y = Target.localScale.y;
		    }

			// The x result is used for both axes, so y follows x even when only y scaling is
			// enabled.
			if(MaintainAspectRatio)
            {
                float magnitude = Math.Abs(targetScale.x);

                targetScale.x = magnitude;
                targetScale.y = magnitude;
			}

            // Mirrored axes stay mirrored: a negative current scale forces the new value negative
            // too.
            if(Target.localScale.x < 0)
            {
                if(targetScale.x > 0)
                {
                    targetScale.x *= -1f;
                }
            }

			if(Target.localScale.y < 0)
			{
                if(targetScale.y > 0)
                {
                    targetScale.y *= -1f;
                }
			}

			Vector2 currentScale = Target.localScale;
			Vector2 absoluteScale = new Vector2(Mathf.Abs(targetScale.x), Mathf.Abs(targetScale.y));
			// Any axis outside its limits rejects the whole step, and the current scale is kept.
			// With MaximumScale 5, a candidate of (5.5, 3) leaves the target unchanged.
			if(absoluteScale.x > MaximumScale.x || absoluteScale.y > MaximumScale.y 
				|| absoluteScale.x < MinimumScale.x || absoluteScale.y < MinimumScale.y)
            {
                targetScale = currentScale;
			}

		    Target.localScale = targetScale;

			// angleDelta equals the start z rotation plus the change in touch angle. Example: a
			// start z of 30 and a start touch angle of 10 give a _touchStartAngle of -20. A
			// current angle of 25 then gives an angleDelta of 45 and a threshold value of 30 - 45
			// = -15. Its size, 15, exceeds 8, so the target is set to z 45.
			float angle = SB_Utils.GetAngle(touch0Position, touch1Position);
		    float angleDelta = angle - _touchStartAngle;

			if(CanRotate)
			{
				if(UserExceededMiniumRotation(_touchStartAngleOffset - angleDelta))
                {
                    _isRotating = true;
                }

			    if (_isRotating)
			    {
			        // The rotation is rebuilt from z alone, so any x or y rotation on the target
			        // is replaced with zero.
			        Target.rotation = Quaternion.Euler(0f, 0f, angleDelta);
			    }
			}
		}

		// This fires on the frame the count drops from two or more to one or zero, because
		// _numTouches still holds the previous frame's count.
		if(_numTouches > 1 && Input.touchCount <= 1)
        {
            Debug.LogError("ROTATION MULTITOUCH STOPPED");
            if(OnMultiTouchEnded != null)
            {
                OnMultiTouchEnded(this);
            }
			Reset();
		}

        _numTouches = Input.touchCount;
	}

    /// <summary>
    /// Check for inside Sprites Bounds
    /// </summary>
    /// <param name="touch">Touch.</param>
    private bool InsideBounds(Touch touch)
    {
		if(Target == null)
        {
			return false;
		}

		// The touch is converted to world space through Camera.main, and the check is left to the
		// per-pixel alpha test. A target without a CALVOZOCanvasSprite never counts as hit.
		var worldPos = (Vector2)Camera.main.ScreenToWorldPoint(touch.position);

		var sprite = Target.gameObject.GetComponent<CALVOZOCanvasSprite>();
		if(sprite != null) return sprite.PixelHitTestPoint(worldPos);

        return false;
	}

    private bool UserExceededMiniumRotation(float angleDelta)
    {
		if(Mathf.Abs(angleDelta) > MINIMUM_ROTATION_DELTA)
        {
            return true;
		}

        return false;
	}

    void OnDestroy()
    {
        // Drops the target and both listeners, so this component no longer references them once
        // destroyed.
        Target = null;

        OnMultiTouchStarted = null;
        OnMultiTouchEnded = null;
    }
}
