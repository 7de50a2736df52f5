/*
 * Intro scene that, on start, resets scene history to a single TitleMenu entry. It leaves for
 * TitleMenu when the skip button is released or when OnIntroComplete runs. A gatingSuccess popup
 * event loads ParentsArea through LoadScene instead of the outro path.
 */
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Utils;
using ValnoNor.Sound;
using ValnoNor.History;
using ValnoNor.Scenes;
using UnityEngine;

namespace ValnoNor.Scenes
{
	public class SB_IntroScene : SB_BaseScene
	{
		
		private Animator _animator;
		private bool _skipped = false;
		private SB_Button _skipButton;
		
		public SB_IntroScene():base()
		{
		
		}
		
		protected override  void Start()
		{
			
			resetIdle();
			
			base.Start();
			
			// History is cleared and seeded with "TitleMenu" so back navigation starts from the title
			// screen rather than returning to the intro.
			SB_SceneHistory.instance.Reset();
			SB_SceneHistory.instance.AddScene("TitleMenu");
			
			// Expects a child named skip_button with an SB_Button component; a missing child makes
			// this call throw.
			_skipButton = transform.Find("skip_button").GetComponent<SB_Button>();
			
			_animator = transform.GetComponent<Animator>();
			
			ButtonsEnabled(true);
		}
		
		override protected void OnBtnHandler(SB_Button btn, string eventType)
		{
			
			resetIdle();
			
			if(eventType == "MouseUp")
			{
				switch(btn.name)
				{
				case "skip_button"          : NextScene();                      break;	
				case "ui_parents_area_btn"	: break;
				}
			}
		}
		
		void NextScene()
		{
			// Lets the skip button and OnIntroComplete together start only one outro and load.
			// _skipped is set true here and never reset, so any later call returns at once.
			if(_skipped) return;
			
			_skipped = true;
			
			PlayOutroAndLoad("TitleMenu");
		}
		
		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
			base.HandleOnPopupEvent(popup, eventType);
			switch(eventType)
			{
			// Unlike the skip path, this goes through LoadScene rather than PlayOutroAndLoad.
			case "gatingSuccess"		: LoadScene("ParentsArea");                   break;
			}
		}
		
		void resetIdle()
		{
		}
		
		protected override void UpdateReady ()
		{
			base.UpdateReady ();

		}
		
		
		public void StartAnimations()
		{
		}
		
		public void PlayAnimation(string animationID)
		{
		}         
		
		
		private void OnIntroComplete()
		{
			NextScene();
		}
		
		
		private void AnimationComplete(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
		{
		}
			
		public override void IntroComplete()
		{
			base.IntroComplete();
		}
		
		protected override void OnDestroy()
		{	

			_animator = null;
			_skipButton = null;
			
			base.OnDestroy();
			
		}
	}
}	
