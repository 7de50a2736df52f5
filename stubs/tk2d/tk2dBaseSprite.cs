// Stand-in for 2D Toolkit's tk2dBaseSprite (a sprite renderer): it holds the name of the sprite it shows, its colour,
// scale and sorting order. No sprite collection exists here, so every sprite has a nominal size of 100 x 100 units at scale 1.
using System;
using UnityEngine;

/// <summary>
/// Base of the tk2d sprite components.
/// </summary>
public abstract class tk2dBaseSprite : MonoBehaviour
{
	/// <summary>
	/// Width and height of every sprite at scale 1, in units.
	/// </summary>
	private const float NOMINAL_SIZE = 100f;

	private tk2dSpriteDefinition _currentSprite = new tk2dSpriteDefinition();
	private Color _color = Color.white;
	private Vector3 _scale = Vector3.one;
	private int _sortingOrder;

	/// <summary>
	/// The sprite shown; its name is null until SetSprite is called.
	/// </summary>
	public tk2dSpriteDefinition CurrentSprite
	{
		get { return _currentSprite; }
	}

	public Color color
	{
		get { return _color; }
		set { _color = value; }
	}

	/// <summary>
	/// The sprite's own scale, applied on top of the transform's.
	/// </summary>
	public Vector3 scale
	{
		get { return _scale; }
		set { _scale = value; }
	}

	public int SortingOrder
	{
		get { return _sortingOrder; }
		set { _sortingOrder = value; }
	}

	public void SetSprite(string spriteName)
	{
		_currentSprite = new tk2dSpriteDefinition();
		_currentSprite.name = spriteName;
	}

	/// <summary>
	/// Local bounds: the nominal size times the sprite's scale, centred on the object.
	/// </summary>
	public Bounds GetBounds()
	{
		return new Bounds(Vector3.zero, new Vector3(NOMINAL_SIZE * Math.Abs(_scale.x), NOMINAL_SIZE * Math.Abs(_scale.y), 0f));
	}

	/// <summary>
	/// Sprites are not trimmed here, so these are the same as GetBounds.
	/// </summary>
	public Bounds GetUntrimmedBounds()
	{
		return GetBounds();
	}
}
