/*
 * Starts tweens by adding a new SB_TweenedItem component to a GameObject. Every started item goes
 * into one static list so that all of them can be paused, resumed or stopped together. An item
 * leaves the list when it is destroyed, through the RemoveTween call in its OnDestroy, or when
 * StopAllTweens removes it directly.
 */
using UnityEngine;
using System;
using System.Collections;

using ValnoNor;
using ValnoNor.Utils;

namespace ValnoNor.Tweening
{
	public class SB_Tweener
	{
		/// <summary>
		/// The running tweens; each leaves the list when it is destroyed, finished or killed.
		/// </summary>
		private static ArrayList _tweens = new ArrayList();
		
		public static void TweenPosition(GameObject obj, float duration, Vector3 target, Action<SB_TweenedItem> callback = null)
		{
			Log ("TweenPosition " + obj + ", dur: " + duration);
			// AddComponent by type name adds a fresh component on every call, so several tweens
			// can run on one object at once, each with its own Update. The string must match the
			// class name exactly.
			SB_TweenedItem item = (SB_TweenedItem)(obj.AddComponent("SB_TweenedItem"));
			item.MoveTo(target, duration, callback);
			_tweens.Add(item);
		}
		
		public static void TweenScale(GameObject obj, float duration, Vector3 target, Action<SB_TweenedItem> callback = null)
		{
			Log ("Tween " + obj + ", dur: " + duration);
			SB_TweenedItem item = (SB_TweenedItem)(obj.AddComponent("SB_TweenedItem"));
			item.ScaleTo(target, duration, callback);
			_tweens.Add(item);
		}
		
		public static void TweenAlpha(GameObject obj, float duration, float target, Action<SB_TweenedItem> callback = null)
		{
			Log ("Tween " + obj + ", dur: " + duration);
			SB_TweenedItem item = (SB_TweenedItem)(obj.AddComponent("SB_TweenedItem"));
			item.AlphaTo(target, duration, callback);
			_tweens.Add(item);
		}
		
		/// <summary>
		/// Sets the flag on every listed item; a tween started afterwards is not paused.
		/// </summary>
		public static void PauseAllTweens()
		{
			foreach (SB_TweenedItem item in _tweens)
				item.Paused = true;
		}
		
		public static void ResumeAllTweens()
		{
			foreach (SB_TweenedItem item in _tweens)
				item.Paused = false;
		}
		
		/// <summary>
		/// Entries are removed here directly because the Destroy inside Kill is deferred, and
		/// OnDestroy would remove them only later. The loop ends when the list is empty.
		/// </summary>
		public static void StopAllTweens()
		{
			while(_tweens.Count > 0)
			{
				SB_TweenedItem item = (SB_TweenedItem)_tweens[0];
				item.Kill();
				_tweens.RemoveAt(0);
			}
		}
		
		/// <summary>
		/// GetComponentsInChildren includes obj itself and, by default, skips inactive children.
		/// </summary>
		public static void RemoveAllTweensOf(GameObject obj)
		{
			// Also kills tweens on child objects; each leaves the static list when destroyed.
			SB_TweenedItem[] tweens = obj.transform.GetComponentsInChildren<SB_TweenedItem>();
			foreach(SB_TweenedItem tween in tweens)
			{
				if (tween != null) tween.Kill();
			}
		}
		
		/// <summary>
		/// Removing an item that is not in the list does nothing, so a call after StopAllTweens has
		/// no effect.
		/// </summary>
		public static void RemoveTween(SB_TweenedItem item)
		{
			_tweens.Remove(item);
		}
		
		private static void Log(string msg)
		{
			Debug.Log ("[SB_Tween] " + msg);
		}
	}
}
