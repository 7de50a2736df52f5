/*
 * Shows a stored message in the child Text named "text" at a given local y, and re-applies the
 * last message at y 12 whenever the object starts or is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShopInfoMessage : MonoBehaviour
{
	private string _msg = string.Empty;
	private void Start()
	{
		SetText(_msg, 12);
	}

	private void OnEnable()
	{
		SetText(_msg, 12);
	}

	public void SetText(string msg = "", int posY = 12)
	{
		_msg = msg;
		Transform textObject = transform.Find("text");
		if (textObject != null && textObject.GetComponent<Text>() != null)
		{
			Text label = textObject.GetComponent<Text>();
			label.text = _msg;
			Vector3 localPosition = textObject.localPosition;
			localPosition.y = posY;
			textObject.localPosition = localPosition;
		}
	}
}
