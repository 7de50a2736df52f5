/*
 * Serializable left/right and top/bottom values, each pair with its own on flag.
 */
using UnityEngine;


[System.Serializable]
public class CarouselOffsets
{
	public bool  useOffsetX = true;
	public float left;
	public float right;
	public bool useOffsetY;
	public float top;
	public float bottom;
}
