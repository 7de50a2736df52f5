/*
 * Draws a rectangular frame around one selected object and lets the user drag it with one pointer,
 * or scale and rotate it with two touches through the attached SB_PinchZoom component. SetTarget
 * places the frame on a rect, lays out four corner handles and four side lines from half its size,
 * and stores the frame size per unit of target scale. Update then reads input each frame. With two
 * touches it rebuilds the frame from the target's current scale; otherwise it tracks taps, starts
 * and moves drags, and deselects on a release off the sprite. The frame follows the target,
 * clamped to optional movement bounds.
 */
using UnityEngine;
using ValnoNor.CALVOZO;
using ValnoNor.Sound;
using ValnoNor.Utils;

public partial class TransformTool : MonoBehaviour {

	/// <summary>
	/// A press released within this many seconds counts as a tap; SetTarget also sets the last-tap
	/// time this far back from the current time.
	/// </summary>
	private const float TAP_SPEED 			= 0.1f;
	private const float TAP_GAP 			= 0.4f;
	
	private TransformToolHandle _handleTL 	= null;	//Top left
	private TransformToolHandle _handleTR 	= null; //Top right
	private TransformToolHandle _handleBL 	= null; //Bottom left	
	private TransformToolHandle _handleBR 	= null; //Bottom right
	private Transform _lineL;
	private Transform _lineR;
	private Transform _lineT;
	private Transform _lineB;
	
	private SB_PinchZoom _pinchZoomer 		= null;
	private bool _mouseDown					= false;
	private bool _pinchZooming				= false;
	private bool _draggingHandle 			= false;
	private bool _draggingTool				= false;
	private float _width;
	private float _height;
	/// <summary>
	/// Frame width and height in local units. UpdateDimensions measures it from the handles, and
	/// during two-touch input it is overwritten from the target's scale.
	/// </summary>
	private Vector3 _size;
	private MonoBehaviour _target 			= null;
	private Vector2 _targetInitialScale;
	/// <summary>
	/// Frame size per unit of target scale, captured in SetTarget. For example, a 200x100 frame on
	/// a target of scale (2, 1) stores (100, 100), so a later target scale of (3, 1) gives a
	/// 300x100 frame.
	/// </summary>
	private Vector2 _transformToolInitialScale;
	public bool MaintainAspectRatio			= false;
	public System.Action<bool> OnTargetSelected;
	public System.Action<bool> OnTargetDoubleTap;
	public System.Action<bool> OnTargetSingleTap;
	/// <summary>
	/// When set, the next DeselectTarget call only clears this flag and returns, so the selection
	/// survives one deselect.
	/// </summary>
	public bool KeepItemSelected = false;
	/// <summary>
	/// Pointer position relative to the frame centre at the start of a drag. It is subtracted while
	/// moving so the frame keeps its grip point instead of snapping its centre under the pointer.
	/// </summary>
	private Vector2 _draggingOffset 		= Vector2.zero;

	public Vector2 MinimumSize 				= new Vector2( 10f, 10f );
	public bool CanScaleX                   = true;
	public bool CanScaleY                   = true;
	public bool CanRotate                   = true;
	public bool CanDrag = true;
	
	/// <summary>
	/// Awake replaces this with half the top-left handle's x scale.
	/// </summary>
	private float _halfHandleSize 			= 10f;
	private float _tapStart					= 0f;
	private float _lastTap					= 0f;
	private bool _singleTap					= false;
	/// <summary>
	/// Only SetMovementBounds turns this on, and nothing here turns it off again.
	/// </summary>
	private bool _useMovementBounds			= false;
	private Bounds _movementBounds;

	public bool IsMouseDown 				{get{return _mouseDown;}}
	public bool IsDraggingHandle 			{get{return _draggingHandle;}}
	public bool IsPinchZooming 				{get{return _pinchZooming;}}



	/// <summary>
	/// The handle lookups and the pinch-zoom component are used immediately, so a missing handle
	/// child or a missing SB_PinchZoom throws here. The multi-touch callbacks are wired once for
	/// the object's lifetime.
	/// </summary>
	private void Awake () {
		_handleTL 		= transform.Find("HandleTL").GetComponent<TransformToolHandle>();
		_handleTR 		= transform.Find("HandleTR").GetComponent<TransformToolHandle>();
		_handleBL 		= transform.Find("HandleBL").GetComponent<TransformToolHandle>();
		_handleBR 		= transform.Find("HandleBR").GetComponent<TransformToolHandle>();
		_halfHandleSize = _handleTL.transform.localScale.x * 0.5f;
		_lineL			= transform.Find("LineL");
		_lineR			= transform.Find("LineR");
		_lineT			= transform.Find("LineT");
		_lineB			= transform.Find("LineB");
		_pinchZoomer	= GetComponent<SB_PinchZoom>();
		_pinchZoomer.OnMultiTouchStarted 	= HandleOnPinchZoomerMultiTouchStarted;
		_pinchZoomer.OnMultiTouchEnded		= HandleOnPinchZoomerMultiTouchEnded;
	}
	
	/// <summary>
	/// Measures the frame from where the handles already sit, then hides it so the tool starts with
	/// no target.
	/// </summary>
	private void Start () {
		UpdateDimensions();		
		DeselectTarget();
	}
	
	private void AddListeners () {
		_handleTL.OnHandleDrag 				= OnHandleDrag;
		_handleTR.OnHandleDrag 				= OnHandleDrag;
		_handleBL.OnHandleDrag 				= OnHandleDrag;
		_handleBR.OnHandleDrag 				= OnHandleDrag;
		
		_handleTL.OnHandleDragFinished 		= OnHandleDragFinished;
		_handleTR.OnHandleDragFinished 		= OnHandleDragFinished;
		_handleBL.OnHandleDragFinished 		= OnHandleDragFinished;
		_handleBR.OnHandleDragFinished 		= OnHandleDragFinished;
	}
	
	private void RemoveListeners () {
		_handleTL.OnHandleDrag 				= null;
		_handleTR.OnHandleDrag 				= null;
		_handleBL.OnHandleDrag 				= null;
		_handleBR.OnHandleDrag 				= null;
		
		_handleTL.OnHandleDragFinished 		= null;
		_handleTR.OnHandleDragFinished 		= null;
		_handleBL.OnHandleDragFinished 		= null;
		_handleBR.OnHandleDragFinished 		= null;		
	}


	#region Target Selection
	public MonoBehaviour CurrentTarget {
		get {return _target;}
	}

	/// <summary>
	/// Selecting the object that is already selected does nothing. Otherwise the pinch-zoom options
	/// are copied from this tool's flags, and the frame is activated and centred on the rect. Its
	/// handles and lines are laid out from half the rect size, and UpdateDimensions must run before
	/// the size ratio is taken from _size.
	/// </summary>
	public void SetTarget (MonoBehaviour target, Rect rect) {
		if (CurrentTarget == target) {
			return;
		}
		
		_singleTap					= false;
		_lastTap					= Time.time - TAP_SPEED;
		_pinchZoomer.CanScaleX 		= CanScaleX;
		_pinchZoomer.CanScaleY 		= CanScaleY;
		_pinchZoomer.CanRotate 		= CanRotate;
		_pinchZoomer.MaintainAspectRatio = MaintainAspectRatio;

		//Set the target for pinch zoom
		_pinchZoomer.Target 		= target.transform;
		
		gameObject.SetActive(true);
		_target 					= target;
		_targetInitialScale			= _target.transform.localScale;
		transform.localPosition		= rect.center;		
		Vector2 dimensions 			= new Vector2(rect.width * 0.5f, rect.height * 0.5f);
		
		UpdateHandles(dimensions);
		UpdateSides(dimensions);
		UpdateDimensions();
		
		Vector2 transformToolSize 	= new Vector2(_size.x / _targetInitialScale.x, _size.y / _targetInitialScale.y);
		_transformToolInitialScale	= transformToolSize;
		
		if (OnTargetSelected != null) {
			OnTargetSelected(true);
		}

		//Play SFX
		SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndPickup", 0.3f);
	}
	
	/// <summary>
	/// The tap flag is cleared even when KeepItemSelected makes this return early. Otherwise the
	/// target and all drag and pinch state are dropped, the frame is hidden, the pinch-zoom
	/// component is reset and detached, and OnTargetSelected reports false.
	/// </summary>
	public void DeselectTarget () {
		_singleTap	= false;

		if (KeepItemSelected) {
			KeepItemSelected = false;
			return;
		}

		_target 	= null;
		_mouseDown		= false;
		_draggingTool	= false;
		_draggingHandle = false;
		_pinchZooming   = false;
		// Deactivating the object stops Update and OnGUI from running until SetTarget activates it
		// again.
		gameObject.SetActive(false);
		//Reset pinch zoom
		_pinchZoomer.Reset();
		_pinchZoomer.Target 				= null;
		
		if (OnTargetSelected != null) {
			OnTargetSelected(false);
		}
	}
	
	public bool HasTarget {
		get {
			if (_target == null) {
				return false;
			}
			
			return true;
		}
	}
	#endregion Target selection

	private void OnHandleDragFinished (TransformToolHandle handle) {
		_draggingHandle = false;
	}

	/// <summary>
	/// vec is the half-size, and each corner gets one sign combination of it around the frame
	/// centre. For example, (50, 25) puts the TL handle at (-50, -25), the BR handle at (50, 25),
	/// the BL handle at (-50, 25) and the TR handle at (50, -25).
	/// </summary>
	private void UpdateHandles (Vector2 vec) {
		Vector2 pos 					= vec;
		_handleBR.transform.localPosition	= pos;
		_handleBL.transform.localPosition	= new Vector2(-pos.x, pos.y);
		_handleTL.transform.localPosition	= -pos;
		_handleTR.transform.localPosition	= new Vector2(pos.x, -pos.y);
	}
	
	/// <summary>
	/// Each line is scaled to the full edge length (twice the half-size) with unit thickness and
	/// placed at an edge midpoint.
	/// </summary>
	private void UpdateSides (Vector2 vec) {		
		_lineL.localScale 			= new Vector2(1f, vec.y * 2f);
		_lineR.localScale 			= new Vector2(1f, vec.y * 2f);
		_lineT.localScale 			= new Vector2(vec.x * 2f, 1f);
		_lineB.localScale 			= new Vector2(vec.x * 2f, 1f);
        
        _lineL.localPosition        = new Vector2(-vec.x, 0);
        _lineR.localPosition        = new Vector2(vec.x, 0);
        _lineT.localPosition        = new Vector2(0, vec.y);
        _lineB.localPosition        = new Vector2(0, -vec.y);
    }
    
	/// <summary>
	/// Width and height come from distances between handle positions, so UpdateHandles must run
	/// first. The frame also copies the target's rotation here.
	/// </summary>
	private void UpdateDimensions () {
		_width  	= SB_Utils.GetDistance(_handleTL.transform.localPosition, _handleTR.transform.localPosition);
		_height 	= SB_Utils.GetDistance(_handleTL.transform.localPosition, _handleBL.transform.localPosition);
		_size   	= new Vector3(_width, _height, 0f);

		if (_target != null) {
			transform.rotation = _target.transform.rotation;
		}
	}
	
	private void Update () {		
		//If we are using two touches...
		if (Input.touchCount == 2) {

			if (_pinchZoomer.Target == null) {
				Debug.LogError("_pinchZoomer.Target is null!!!!!!!!!");
			}

			//Enable pinch zoom
			_pinchZooming = true;
			_draggingTool = false;
			_draggingHandle = false;
			
			Vector2 dim 					= _target.transform.localScale;
			_size.x 						= dim.x * _transformToolInitialScale.x;
			_size.y 						= dim.y * _transformToolInitialScale.y;
			Vector2 dimensions 				= new Vector2(_size.x * 0.5f, _size.y * 0.5f);
			UpdateHandles(dimensions);
			UpdateSides(dimensions);
			UpdateDimensions();

		} else {
			//Single touch events
			if (Input.GetMouseButtonDown(0)) {
				_mouseDown 		= true;
				_tapStart		= Time.time;
			}
			
			if (Input.GetMouseButtonUp(0)) {
				_mouseDown		= false;
				float tapDuration = Time.time - _tapStart;

				// A press shorter than TAP_SPEED fires OnTargetSingleTap only when the release
				// point hits the sprite's pixels. A longer press clears the single-tap flag.
				if (tapDuration < TAP_SPEED) {
					if (OnTargetSingleTap != null && HasPressedInsideBounds()) {
						OnTargetSingleTap(true);
					}
				} else {
					_singleTap = false;
				}
			}
			
			//Start drag on tool
			if (!_draggingHandle) {
				if (Input.GetMouseButtonDown(0)) {
					Vector2 mp					= Camera.main.ScreenToWorldPoint(Input.mousePosition);

					if (!_draggingTool && HasPressedInsideBounds() && !_pinchZoomer.IsRotating) {
						// The offset from frame centre to pointer is rebuilt from an angle and a
						// distance, and MoveTransformTool keeps that offset while following the
						// pointer.
						float mouseAngle		= SB_Utils.GetAngle(transform.localPosition, mp);
						float mouseDistance 	= SB_Utils.GetDistance(transform.localPosition, mp);		
						_draggingOffset 		= SB_Utils.GetXY(mouseDistance, mouseAngle);
						_draggingTool 			= true;
                        Debug.LogError("START DRAGGING!!");
						_pinchZooming			= false;
					}
				}
			}
			
			
			// The release frame ends the drag and plays the place sound; every other frame of the
			// drag moves the frame and the target to the pointer.
			if (_draggingTool ) {
				if (Input.GetMouseButtonUp(0)) {
					Debug.LogError("STOP DRAG");						

					_draggingTool 		= false;

					Debug.LogWarning("_size: " + _size);
					Debug.LogWarning("_size (2): " + Camera.main.ScreenToWorldPoint(_size));
					Debug.LogWarning("_size (3): " + Camera.main.WorldToScreenPoint(_size));

					SB_SoundManager.instance.PlaySound("Audio/SFX/UI/SndPlace", 0.5f);
				
				} else {
					MoveTransformTool();
				}
			}

			//Check if the mouse is up
			if (Input.GetMouseButtonUp(0) && !HasPressedInsideBounds()) {
				Debug.LogWarning("MOUSE UP OUTSIDE BOUNDS");
				DeselectTarget();
			}
		}

		// Clamping runs every frame after any movement, in both the one-touch and the two-touch
		// branch.
		ApplyBounds();
	}

	/// <summary>
	/// The test reads the pointer position at the time of the call, so on a release frame it checks
	/// where the pointer was let go.
	/// </summary>
	private bool HasPressedInsideBounds () {
		if (_target == null) {
			return false;
		}

		// Hit testing uses the sprite's pixels, not the rectangular frame; a target without
		// CALVOZOCanvasSprite can never be pressed.
		Vector2 mp 				= Camera.main.ScreenToWorldPoint(Input.mousePosition);
		CALVOZOCanvasSprite calvozoCSprite	= _target.transform.gameObject.GetComponent<CALVOZOCanvasSprite>();
		if ( calvozoCSprite != null ) {
			return calvozoCSprite.PixelHitTestPoint(mp);
		}
		return false;
	}

	/// <summary>
	/// The frame goes to the pointer minus the drag offset, and the target takes the frame's world
	/// position so both move together. With CanDrag off, both stay put.
	/// </summary>
	private void MoveTransformTool () {
	    if ( !CanDrag ) {
	        return;
	    }
		Vector2 mp 						= Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Vector3 toolPosition			= transform.localPosition;
		Bounds toolBnds 				= new Bounds (toolPosition, _size);

		transform.localPosition			= mp - _draggingOffset;

		if (_target != null) {
			_target.transform.position	= transform.position;
		}
	}
	
	/// <summary>
	/// Each axis is clamped on its own, then the frame is moved onto the target. Assigning a
	/// Vector2 sets the target's z to 0. For example, a target at (120, -5) with bounds from (0, 0)
	/// to (100, 100) ends at (100, 0).
	/// </summary>
	private void ApplyBounds () {
		if (_useMovementBounds && _target != null) {
			if (_target.transform.position.x > _movementBounds.max.x) {
				_target.transform.position 	= new Vector2(_movementBounds.max.x, _target.transform.position.y);
			}
			
			if (_target.transform.position.x < _movementBounds.min.x) {
				_target.transform.position 	= new Vector2(_movementBounds.min.x, _target.transform.position.y);
			}
			
			if (_target.transform.position.y > _movementBounds.max.y) {
				_target.transform.position 	= new Vector2(_target.transform.position.x, _movementBounds.max.y);
			}
			
			if (_target.transform.position.y < _movementBounds.min.y) {
				_target.transform.position 	= new Vector2(_target.transform.position.x, _movementBounds.min.y);
			}
			
			transform.position				= _target.transform.position;
		}
	}
	
	/// <summary>
	/// The bounds are compared with world positions in ApplyBounds, so they are given in world
	/// space.
	/// </summary>
	public void SetMovementBounds (Bounds bnds) {
		_movementBounds 		= bnds;
		_useMovementBounds 		= true;
	}
	
	/// <summary>
	/// Snaps the frame back onto the target's world position whenever the two differ; OnGUI can run
	/// more than once per frame.
	/// </summary>
	private void OnGUI () {
		if (_target != null && transform.position != _target.transform.position) {
			transform.position 				= _target.transform.position;
		}
	}
	
	/// <summary>
	/// Both the start and the end of a multi-touch cancel frame and handle drags, so one-pointer
	/// input resumes from a clean state.
	/// </summary>
	private void HandleOnPinchZoomerMultiTouchStarted (SB_PinchZoom obj) {
		_draggingTool		= false;
		_draggingHandle 	= false;
		Debug.LogError("TOUCH STARTED");
	}
	
	private void HandleOnPinchZoomerMultiTouchEnded (SB_PinchZoom obj) {
		_draggingTool		= false;
		_draggingHandle 	= false;
		Debug.LogError("TOUCH ENDED");
	}
	
	/// <summary>
	/// RemoveListeners must run before the handle fields are cleared, because it reaches the
	/// handles through them.
	/// </summary>
	private void OnDestroy () {
		RemoveListeners();
		
		_handleTL				= null;
		_handleTR 				= null;
		_handleBL 				= null;
		_handleBR 				= null;
		_lineL					= null;
		_lineR					= null;
		_lineT					= null;
		_lineB					= null;
		
		_pinchZoomer.OnMultiTouchStarted 	= null;
		_pinchZoomer.OnMultiTouchEnded		= null;
		_pinchZoomer						= null;
		
		_target 				= null;
		
		OnTargetSelected 		= null;
		OnTargetDoubleTap		= null;
		OnTargetSingleTap		= null;		
	}
}
