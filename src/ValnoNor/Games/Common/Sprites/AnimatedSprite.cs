/*
 * A base view for objects animated with tk2d. Start fetches the sprite and animator from the same
 * object, routes clip completion back to the idle state and starts idle. The helpers pass calls to
 * the sprite or animator and do nothing, or return 0, when either is absent. Pause stops the
 * animator, and OnDestroy unhooks the completion handler.
 */
using UnityEngine;
using ValnoNor.Base;

namespace ValnoNor.Games.Common.Sprites
{
	public class AnimatedSprite : SB_BaseView
	{
		protected tk2dSprite _tk2dSprite;
		protected tk2dSpriteAnimator _spriteAnimator;

		public AnimatedSprite()
		{
		}


		protected override void Start ()
		{
			base.Start();

			// we only support sprites and spriteanimators
			_tk2dSprite			= GetComponent<tk2dSprite>();
			_spriteAnimator		= GetComponent<tk2dSpriteAnimator>();

			if( _spriteAnimator != null ){
				_spriteAnimator.AnimationCompleted = OnAnimationCompletedDelegate;
			}

			SetState(STATE_IDLE);

		}

		/// <summary>
		/// Any value other than 1 or -1 becomes 1. The axis scale is set outright, so an earlier x
		/// scale of 2 becomes -1 or 1.
		/// </summary>
		public void FlipX(int val=1){
			if(val > 1 || val < -1 || val == 0){
				val = 1;
			}
			Vector3 currentScale = transform.localScale;
			currentScale.x = val;
			transform.localScale = currentScale;
		}

		public void FlipY(int val=1){
			if(val > 1 || val < -1 || val == 0){
				val = 1;
			}
			Vector3 currentScale = transform.localScale;
			currentScale.y = val;
			transform.localScale = currentScale;
		}


		public virtual void ShowSprite(string name){
			if(name == null || _tk2dSprite == null){
				return;
			}

			_tk2dSprite.SetSprite(name);
		}

		/// <summary>
		/// Uses the untrimmed bounds, so transparent margins count, and returns 0 with no sprite.
		/// </summary>
		public float GetWidth(){
			if(_tk2dSprite != null)
			{
				Bounds bounds = _tk2dSprite.GetUntrimmedBounds();
				return bounds.size.x;
			}
			
			return 0;
		}

		public float GetHeight(){
			if(_tk2dSprite != null)
			{
				Bounds bounds = _tk2dSprite.GetUntrimmedBounds();
				return bounds.size.y;
			}
			
			return 0;
		}

		public tk2dSprite GetSprite(){
			return _tk2dSprite;
		}

		public virtual void PlayAnimation(string name){
			if(name == null || _spriteAnimator == null){
				return;
			}

			_spriteAnimator.Play(name);
		}

		/// <summary>
		/// Any finished clip returns the view to idle. Subclasses can override this, or replace the
		/// animator's handler as SB_Sticker does.
		/// </summary>
		protected virtual void OnAnimationCompletedDelegate( tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip ){
			SetState(STATE_IDLE);
		}

		public override void Pause (bool val)
		{
			base.Pause (val);

			// pause the animation as needed
			if(_spriteAnimator != null){
				// A disabled animator stops advancing frames, so the clip resumes where it
				// stopped.
				_spriteAnimator.enabled = !val;
			}
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy();

			this._tk2dSprite = null;
			
			if( _spriteAnimator != null ){
				_spriteAnimator.AnimationCompleted = null;
				_spriteAnimator = null;
			}
		}
	}
}
