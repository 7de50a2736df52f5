/*
 * Serializable integer X and Y limits behind a single enabled flag.
 */
using UnityEngine;

[System.Serializable]
public class ScrollLimits 
{
	public bool enabled;
	public int limitX;
	public int limitY;
}
