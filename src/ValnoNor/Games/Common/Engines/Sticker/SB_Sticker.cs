/*
 * A draggable sticker sprite. Pressing it enters the dragging state, where Update moves it to the
 * mouse each frame, and each drag event calls MoveSticker to set its depth and scale from its
 * height on screen. Releasing it either raises OnStickerRemoved, if it was dropped below the lower
 * boundary, or enters placing. In placing, a non-floating sticker falls under gravity until it
 * reaches the upper boundary, then goes idle and raises OnStickerPlaced. While idle, the idle clip
 * loops and an animate clip plays after a random delay. SetRegion and SetScale refresh the cached
 * scaling values that ScaleSticker reads.
 */
using System;
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.Utils;
using ValnoNor.Base;
using ValnoNor.Games.Common.Sprites;

namespace ValnoNor.Games.Common.Engines.Sticker
{
	public class SB_Sticker : AnimatedSprite {
		public const string STATE_DRAGGING = "stateDragging"; 	// start dragging
		public const string STATE_PLACING = "statePlacing";		// released from dragging
		public string sprite_name = "Donkey";
		public string sprite_idle = "/Idle";
		public string sprite_animate = "/Animate";
		public delegate void OnStickerPlacedEvent(SB_Sticker stickerReference);
		public delegate void OnStickerRemovedEvent(SB_Sticker stickerReference);
		public delegate void OnStickerMovedEvent(SB_Sticker stickerReference);
		public delegate void OnStickerSelectedEvent(SB_Sticker stickerReference);
		public event OnStickerPlacedEvent OnStickerPlaced;
		public event OnStickerRemovedEvent OnStickerRemoved;
		public event OnStickerMovedEvent OnStickerMoved;
		public event OnStickerSelectedEvent OnStickerSelected;
		/// <summary>
		/// Sticker types form the range 0 to 2, which SetStickerType checks before accepting a
		/// value.
		/// </summary>
		public const int BACKGROUND_STICKER = 0;
		public const int NORMAL_STICKER = 1;
		public const int FLOATING_STICKER = 2;
		private bool _usesGravity = true;
		/// <summary>
		/// Downward acceleration in world units per second squared, applied to _velocity by
		/// UpdateGravity.
		/// </summary>
		private float _gravity = 160;
		private float _scale = 1.0f;
		private Vector3 _velocity = new Vector3();
		private BoxCollider2D _collider;
		/// <summary>
		/// The first animate clip plays after 10 seconds. Later waits are drawn between
		/// _animationMinWait and _animationMaxWait.
		/// </summary>
		private float _animationTimer = 10.0f;
		private float _animationMaxWait = 30.0f;
		private float _animationMinWait = 10.0f;
		private Vector3 _position;
		private int _stickerType = NORMAL_STICKER;
		private bool _startDraggingOnLoad = false;
		private bool _startFunctionCalled = false;
		private float _halfWidth = 0;
		private float _halfHeight = 0;
		/// <summary>
		/// Screen pixels per tk2d world unit, used to turn the mouse position into a world position
		/// while dragging.
		/// </summary>
		private float _unityToTK2DScaleX;
		private float _unityToTK2DScaleY;

		/// <summary>
		/// Both boundaries are fractions of the screen height. A falling sticker stops at the upper
		/// one, and a sticker released below the lower one is removed.
		/// </summary>
		private float _upperBoundary = 0.6f;
		private float _lowerBoundary = 0.25f;
		private float _minimumStickerScale = 0.5f;
		/// <summary>
		/// The scale range added to the minimum, so the default full scale is 0.5 + 0.5 = 1.0.
		/// </summary>
		private float _stickerScaleFactor = 0.5f;

		private float _scalingSpace;
		private float _lowerBoundarySize;
		private float _upperBoundarySize;
		/// <summary>
		/// Scale lost per unit of normalised screen height. With the defaults it is 0.5 / 0.35 ≈
		/// 1.43.
		/// </summary>
		private float _stickerScalingRatio;

		/// <summary>
		/// Setting these properties does not refresh the cached scaling values. SetRegion, SetScale
		/// or SetStickerType does.
		/// </summary>
		public float upper_boundary
		{
			get{ return _upperBoundary; }
			set{ _upperBoundary = value; }
		}
		public float lower_boundary
		{
			get{ return _lowerBoundary; }
			set{ _lowerBoundary = value; }
		}
		public float scale_factor
		{
			get{ return _stickerScaleFactor; }
			set{ _stickerScaleFactor = value; }
		}

		public SB_Sticker () {}

		// Parented here to overcome poor transform settings when sticker is instantiated in native dimensions, which affects the transforms of the parent.
		public void SetParentTransform(GameObject parent)
		{
			transform.parent = parent.transform;
		}

		protected override void Start()
		{
			base.Start();
			// The collider is fetched before PlaySticker, so the collider update inside it can
			// resize the box.
			_collider = GetComponent<BoxCollider2D>();
			_position = transform.position;
	
			PlaySticker();
			if ( _startDraggingOnLoad ){
				SetState( STATE_DRAGGING );
			}
			// Marks Start as done, so later calls to StartDraggingOnLoad switch state at once.
			_startFunctionCalled = true;

			// For example, with a 1024-pixel-wide screen and a camera extent 1024 units wide, the
			// scale is 1.0.
			_unityToTK2DScaleX = Screen.width / tk2dCamera.Instance.ScreenExtents.size.x;
			_unityToTK2DScaleY = Screen.height / tk2dCamera.Instance.ScreenExtents.size.y;
			_halfWidth = tk2dCamera.Instance.ScreenExtents.size.x / 2;
			_halfHeight = tk2dCamera.Instance.ScreenExtents.size.y / 2;

			// subscribe to animation complete event
			_spriteAnimator.AnimationCompleted = OnAnimationComplete;

			// The cached scaling values are first computed here, after the camera extents are
			// known.
			UpdateStickerSettings();
			UpdateStickerCollider();
		}


		/// <summary>
		/// Any value outside 0 to 2 falls back to NORMAL_STICKER with a warning. For example, 5
		/// becomes 1.
		/// </summary>
		public void SetStickerType( int item_type )
		{
			if (item_type >= BACKGROUND_STICKER && item_type <= FLOATING_STICKER)
			{
				_stickerType = item_type;
			}
			else
			{
				warn("item type not valid, setting to normal value");
				_stickerType = NORMAL_STICKER;
			}

			UpdateStickerSettings();
		}

		/// <summary>
		/// Both values are clamped to 0 to 1, and an inverted pair collapses. For example, (0.7,
		/// 0.4) leaves both boundaries at 0.7.
		/// </summary>
		public void SetRegion(float lower_boundary, float upper_boundary)
		{

			// saftey check to reset if needed
			if (lower_boundary < 0){ lower_boundary = 0f; }
			if (upper_boundary > 1){ upper_boundary = 1; }
			if (upper_boundary < lower_boundary){ upper_boundary = lower_boundary; }
			if (lower_boundary > upper_boundary){ lower_boundary = upper_boundary; }

			//assign local values
			_lowerBoundary		= lower_boundary;
			_upperBoundary		= upper_boundary;

			// update local settings
			UpdateStickerSettings();
		}

		/// <summary>
		/// Stores the minimum and the range rather than the maximum. For example, (0.3, 0.9) gives
		/// a minimum of 0.3 and a factor of 0.6, so full scale is 0.9.
		/// </summary>
		public void SetScale(float min_scale, float max_scale)
		{
			// saftey check to reset if needed
			if (min_scale < 0){ min_scale = 0f; }
			if (max_scale > 1){ max_scale = 1f; }
			if (max_scale < min_scale){ max_scale = min_scale; }
			if (min_scale > max_scale){ min_scale = max_scale; }

			_minimumStickerScale = min_scale;
			_stickerScaleFactor = max_scale - min_scale;

			// update local settings
			UpdateStickerSettings();
		}


		/// <summary>
		/// With the defaults (lower 0.25, upper 0.6), _scalingSpace = 1 - (0.25 + 0.4) = 0.35, the
		/// band between the boundaries over which the scale shrinks.
		/// </summary>
		private void UpdateStickerSettings()
		{
			_lowerBoundarySize		= Screen.height * _lowerBoundary;
			_upperBoundarySize		= Screen.height - ( Screen.height * _upperBoundary );
			_scalingSpace			= 1f - ( _lowerBoundary + ( 1f - _upperBoundary ) );
			_stickerScalingRatio	= _stickerScaleFactor / _scalingSpace;
		}


		public void PlaySticker()
		{
			string s = _spriteAnimator == null ? "doesn't exist" : "exists";
			// The clip name is the sticker name plus the suffix, for example "Donkey/Idle".
			_spriteAnimator.Play(sprite_name + sprite_idle);
			UpdateStickerCollider();
		}

		/// <summary>
		/// This only stores the name. It takes effect the next time a clip is played.
		/// </summary>
		public void SetSticker( string sticker_name)
		{
			sprite_name = sticker_name;
		}


		protected override void Update()
		{
			base.Update();
			switch (_state)
			{
				case STATE_DRAGGING:
				UpdateDragging();
				break;
				case STATE_PLACING:
				UpdatePlacing();
				break;
				case STATE_IDLE:
				UpdateIdle();
				break;
			}
		}


		/// <summary>
		/// Before Start has run, the request is kept in a flag, and Start then enters dragging
		/// after its own setup.
		/// </summary>
		public void StartDraggingOnLoad()
		{
			if ( !_startFunctionCalled ){
				_startDraggingOnLoad = true;
			} else {
				SetState( STATE_DRAGGING );
			}
		}


		/// <summary>
		/// On removal the sticker is not destroyed or moved here. What happens to it is left to
		/// OnStickerRemoved subscribers.
		/// </summary>
		public void ReleaseSticker()
		{
			if ( CheckRemove() )
			{
				if (OnStickerRemoved != null)
				{
					OnStickerRemoved(this);
				}
			}
			else
			{
				SetState(STATE_PLACING);
				PositionSticker();
				UpdateStickerCollider();
			}
		}

		private bool CheckRemove()
		{
			// _halfHeight is half the camera height, not the sticker's, so adding it measures y
			// from the bottom of the view. For a height of 768 and lower 0.25, y = -200 gives 184
			// < 192, so the sticker is removed.
			if ( transform.position.y + _halfHeight < tk2dCamera.Instance.ScreenExtents.size.y * _lowerBoundary )
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// Runs on every drag event, after Update has already moved the sticker to the mouse.
		/// </summary>
		public void MoveSticker()
		{
			PositionSticker();
			ScaleSticker();
			UpdateStickerCollider();
			if (OnStickerMoved != null)
			{
				OnStickerMoved(this);
			}
		}

		/// <summary>
		/// Unity sends these mouse callbacks only to objects with a collider, which
		/// UpdateStickerCollider keeps matched to the sprite.
		/// </summary>
		private void OnMouseDown()
		{
			SetState( STATE_DRAGGING );
			if (OnStickerSelected != null)
			{
				OnStickerSelected(this);
			}
		}

		private void OnMouseUp()
		{
			ReleaseSticker();
		}

		private void OnMouseDrag()
		{
			MoveSticker();
		}

		private void UpdateIdle()
		{
			// Counts down only while idle, so time spent dragging or falling does not advance the
			// next animate clip.
			_animationTimer -= Time.deltaTime;
			if (_animationTimer <= 0)
			{
				_animationTimer = UnityEngine.Random.Range(_animationMinWait, _animationMaxWait);
				_spriteAnimator.Play(sprite_name + sprite_animate);
			}
		}

		/// <summary>
		/// Replaces the base handler set in AnimatedSprite.Start. After a clip ends, the idle clip
		/// plays again and the state is left unchanged.
		/// </summary>
		private void OnAnimationComplete(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
		{
			_spriteAnimator.Play(sprite_name + sprite_idle);
		}

		private void UpdatePlacing()
		{
			if ( CheckAirborne() )
			{
				UpdateGravity();
			}
			else
			{
				// Leaving the placing state means OnStickerPlaced fires once per placement.
				SetState(STATE_IDLE);
				if (OnStickerPlaced != null)
				{
					OnStickerPlaced(this);
				}
			}
			UpdateStickerCollider();
		}
		/// <summary>
		/// Floating stickers never fall, so they are placed on the first placing frame. Others fall
		/// while their y plus half the view height is above the upper line. For a height of 768 and
		/// upper 0.6, that means y &gt; 76.8.
		/// </summary>
		private bool CheckAirborne()
		{
			// check for airbone stickers
			if ( _stickerType != FLOATING_STICKER )
			{
				if ( transform.position.y + _halfHeight > tk2dCamera.Instance.ScreenExtents.size.y * _upperBoundary )
				{
					return true;
				}
				return false;
			}
			return false;
		}
		private void UpdateGravity()
		{
			Vector3 pos = transform.position;
			// Velocity is updated before position each frame. At 60 fps the first step gives a
			// velocity of about -2.67 and a move of about -0.044.
			_velocity.y -= _gravity * Time.deltaTime;
			pos.y += _velocity.y * Time.deltaTime;
			if ( pos.y + _halfHeight <= tk2dCamera.Instance.ScreenExtents.size.y * _upperBoundary )
			{
				// Only the velocity is reset at the line; the position is not snapped.
				// CheckAirborne then sees the sticker landed on the next frame.
				_velocity.y = 0;
			}
			transform.position = pos;
		}

		private void UpdateDragging()
		{
			Vector3 pos = transform.position;

			// Mouse pixels become world units with the origin at the view centre. At scale 1 and
			// width 1024, a mouse x of 700 gives 700 - 512 = 188.
			float xpos	= Input.mousePosition.x / _unityToTK2DScaleX - _halfWidth;
			float ypos	= Input.mousePosition.y / _unityToTK2DScaleY - _halfHeight;

			pos.x = xpos;
			pos.y = ypos;
			transform.position = pos;
		}


		private void PositionSticker()
		{
			Vector3 pos = transform.position;
			// bg has lowest depth value
			float zval;
			// set the depth
			if (_stickerType == BACKGROUND_STICKER)
			{
				zval = 1.0f;
			}else{
				// Depth follows height on screen. For a height of 768, y = -192 gives z = -0.25.
				// With the centred origin, on-screen values stay around -0.5 to 0.5, below the
				// background's 1.0.
				zval = 1.0f / tk2dCamera.Instance.ScreenExtents.height * transform.position.y;
			}
			pos.z = zval;
			transform.position = pos;
		}

		/// <summary>
		/// Fits the box to the sprite's untrimmed bounds, so the whole frame is clickable. It does
		/// nothing until Start has fetched the collider.
		/// </summary>
		private void UpdateStickerCollider(){
			if( _tk2dSprite != null) {
				Bounds bounds = _tk2dSprite.GetUntrimmedBounds();
				if(_collider == null)
				{
					return;
				}
				_collider.size = new Vector2(bounds.size.x, bounds.size.y);
				_collider.center = new Vector2(bounds.center.x, bounds.center.y);
			}
		}


		/// <summary>
		/// Floating stickers always get full scale. Others shrink linearly from full scale at the
		/// lower boundary to the minimum at the upper one, following the mouse height. With the
		/// defaults, a mouse at 0.425 of the screen gives 0.5 - 0.175 × 1.43 = 0.25, plus 0.5, for
		/// a scale of 0.75.
		/// </summary>
		private void ScaleSticker()
		{
			float fullScale = _minimumStickerScale + _stickerScaleFactor;

			if (_stickerType == FLOATING_STICKER)
			{
				_spriteAnimator.Sprite.scale = new Vector3( fullScale, fullScale, 1 );
				return;
			}
			Vector3 pos = transform.position;
			Vector3 scale = _spriteAnimator.Sprite.scale;
			// Mouse height normalised to 0 at the bottom and 1 at the top of the screen.
			float screenPos = 1f / Screen.height * Input.mousePosition.y;
			float screenPosScaled	= ( ( screenPos - _lowerBoundary ) * _stickerScalingRatio );
			float backwardsScale	= _stickerScaleFactor - ( ( screenPos - _lowerBoundary ) * _stickerScalingRatio );
			float forwardsScale		= _minimumStickerScale + backwardsScale;

			if (screenPos <= _lowerBoundary)
			{
				// scale.z only holds the chosen value, which is then applied to x and y below.
				scale.z = fullScale;
			}
			else if( screenPos >= _upperBoundary )
			{
				scale.z = _minimumStickerScale;
			}
			else
			{
				scale.z = forwardsScale;
			}
			
			_spriteAnimator.Sprite.scale = new Vector3( scale.z, scale.z, 1 );
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Clears subscribers so the destroyed sticker keeps no references to listeners.
			OnStickerPlaced = null;
			OnStickerRemoved = null;
			OnStickerMoved = null;
			OnStickerSelected = null;
		}
	}
}
