/*
 * Raises OnChanged with OPEN whenever this object is enabled; a mouse release on it deactivates
 * the object and raises CLOSED. Subscribers are cleared on destroy.
 */
using UnityEngine;
using ValnoNor.Utils;

public class PhotoHolder : MonoBehaviour
{
	public const string OPEN = "Open";
	public const string CLOSED = "Closed";

	public delegate void ChangeDelegate(PhotoHolder obj, string eventType);
	public event ChangeDelegate OnChanged;

	public PhotoHolder()
	{
	}
	
	private void OnEnable()
	{
		if (OnChanged != null) {
			OnChanged(this, OPEN);
		}
	}

	private void OnMouseUp (){
		gameObject.SetActive(false);

		if (OnChanged != null) {
			OnChanged(this, CLOSED);
		}
	}
	
	private void OnDestroy()
	{
		this.OnChanged = null;
	}
	
}
