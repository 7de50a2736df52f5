using UnityEngine;
using ValnoNor.Utils;

/// <summary>
/// The corner handles of the transform tool: a handle dragged takes the target's corner to the
/// pointer, scaling the target about its centre and, where the target may rotate, turning it with
/// the pointer, within what the target allows (CanScaleX, CanScaleY, MaintainAspectRatio,
/// MinimumSize). The frame follows the target.
/// </summary>
public partial class TransformTool {

	private void OnEnable () {
		AddListeners();
	}

	private void OnHandleDrag (TransformToolHandle handle) {
		if (_target == null) {
			return;
		}

		// A handle drag is not a drag of the tool.
		_draggingHandle 				= true;
		_draggingTool 					= false;

		Vector2 mp 						= Camera.main.ScreenToWorldPoint(Input.mousePosition);
		Vector2 centre 					= transform.position;
		// The handle's place in the frame's own, unturned space: a corner of the frame.
		Vector2 corner 					= handle.transform.localPosition;

		if (CanRotate) {
			// The corner's own angle is taken off the pointer's, so the corner turns to the pointer
			// instead of jumping to it.
			float angle 				= SB_Utils.GetAngle(centre, mp) - SB_Utils.GetAngle(Vector2.zero, corner);
			_target.transform.rotation 	= Quaternion.Euler(0f, 0f, angle);
		}

		// The pointer in the target's turned space: its distances from the centre along the sides.
		Vector2 local 					= Quaternion.Inverse(_target.transform.rotation) * (Vector3)(mp - centre);
		Vector2 size 					= new Vector2(System.Math.Abs(local.x) * 2f, System.Math.Abs(local.y) * 2f);

		if (MaintainAspectRatio) {
			// Both sides by one factor: the pointer's distance from the centre against the corner's.
			float factor 				= SB_Utils.GetDistance(Vector2.zero, local) / SB_Utils.GetDistance(Vector2.zero, corner);
			size 						= new Vector2(_size.x * factor, _size.y * factor);
		}

		if (!CanScaleX) {
			size.x 						= _size.x;
		}
		if (!CanScaleY) {
			size.y 						= _size.y;
		}

		// A size under the minimum is dropped; the target keeps its last size.
		if (size.x < MinimumSize.x || size.y < MinimumSize.y) {
			size 						= _size;
		}

		// _transformToolInitialScale is the frame's size per unit of the target's scale; a flipped
		// side stays flipped.
		Vector3 scale 					= _target.transform.localScale;
		scale.x 						= (scale.x < 0 ? -1f : 1f) * size.x / System.Math.Abs(_transformToolInitialScale.x);
		scale.y 						= (scale.y < 0 ? -1f : 1f) * size.y / System.Math.Abs(_transformToolInitialScale.y);
		_target.transform.localScale 	= scale;

		Vector2 dimensions 				= new Vector2(size.x * 0.5f, size.y * 0.5f);
		UpdateHandles(dimensions);
		UpdateSides(dimensions);
		UpdateDimensions();
	}
}
