/*
 * Marks a handle as dragged between a mouse press and a release on its collider, raising
 * OnHandleDrag every frame in between and OnHandleDragFinished once on release.
 */
using UnityEngine;

public class TransformToolHandle : MonoBehaviour {

	public System.Action<TransformToolHandle> 	OnHandleDrag;
	public System.Action<TransformToolHandle> 	OnHandleDragFinished;
	private bool _dragging						= false;
	
	private void Awake () {
		_dragging			= false;
	}
	
	private void OnMouseDown () {
		Debug.LogWarning("OnMouseDown");
		_dragging 		= true;
	}
	
	private void OnMouseUp () {
		Debug.LogWarning("OnMouseUp");
		if (_dragging && OnHandleDragFinished != null) {
			OnHandleDragFinished(this);
		}
		
		_dragging 	= false;
	}
	
	private void Update () {
		if (_dragging && OnHandleDrag != null) {
			OnHandleDrag(this);
		}
	}
	
	private void OnDestroy () {
		OnHandleDrag 			= null;
		OnHandleDragFinished 	= null;
	}
}
