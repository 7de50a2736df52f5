// Stand-in for 2D Toolkit's tk2dSpriteAnimator (plays sprite animation clips): no clip frames exist here, so every clip
// runs for a nominal half second and then completes, raising AnimationCompleted.
using System;
using UnityEngine;

/// <summary>
/// Plays clips on the tk2d sprite of its object.
/// </summary>
public class tk2dSpriteAnimator : MonoBehaviour
{
	/// <summary>
	/// Length of every clip, in seconds.
	/// </summary>
	private const float CLIP_DURATION = 0.5f;

	/// <summary>
	/// Called when a clip has played to its end.
	/// </summary>
	public Action<tk2dSpriteAnimator, tk2dSpriteAnimationClip> AnimationCompleted;

	private tk2dSpriteAnimationClip _currentClip;
	private float _clipTime;
	private bool _playing;

	/// <summary>
	/// The sprite on the same object.
	/// </summary>
	public tk2dBaseSprite Sprite
	{
		get { return GetComponent<tk2dSprite>(); }
	}

	/// <summary>
	/// Plays the named clip from its start; a clip that is already playing carries on.
	/// </summary>
	public void Play(string name)
	{
		if (_playing && _currentClip.name == name)
		{
			return;
		}
		_currentClip = new tk2dSpriteAnimationClip();
		_currentClip.name = name;
		PlayFrom(0f);
	}

	/// <summary>
	/// Plays the current clip from the given time; does nothing when no clip was played yet.
	/// </summary>
	public void PlayFrom(float clipStartTime)
	{
		if (_currentClip == null)
		{
			return;
		}
		_clipTime = clipStartTime;
		_playing = true;
	}

	/// <summary>
	/// Runs only while enabled, so a disabled animator holds its clip where it is.
	/// </summary>
	private void Update()
	{
		if (!_playing)
		{
			return;
		}
		_clipTime += Time.deltaTime;
		if (_clipTime < CLIP_DURATION)
		{
			return;
		}
		_playing = false;
		if (AnimationCompleted != null)
		{
			AnimationCompleted(this, _currentClip);
		}
	}
}
