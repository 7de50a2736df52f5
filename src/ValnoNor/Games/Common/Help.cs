/*
 * A paged help popup. Start finds the next and previous buttons under "panel", runs the SetupPages
 * hook, then shows page 0. A MouseUp on either button moves one page. SetPage activates only the
 * matching "panel/PageN" child and hides the buttons that would leave the range. The popup also
 * dispatches a tutorial state to UpdateTutorial and clears queued voice lines before its outro.
 */
using UnityEngine;
using ValnoNor.Sound;
using ValnoNor.Utils;
using ValnoNor.Base;
using ValnoNor.Games.Common.UI;
using ValnoNor.Games.Common.VO;
using ValnoNor.Controls;

namespace ValnoNor.Games.Common
{	
	public class Help : SB_BasePopup
	{
		protected const string STATE_TUTORIAL = "state_tutorial";

		public bool skipIntro;
		
		protected SB_Button _nextBtn;
		protected SB_Button _prevBtn;

		/// <summary>
		/// Stays -1 until Start calls SetPage(0).
		/// </summary>
		protected int _currentScreen = -1;
		/// <summary>
		/// Children Page1 to PageN must all exist under "panel", because SetPage looks each one up
		/// on every call.
		/// </summary>
		public int maxScreens = 1;
	
		protected override void Start ()
		{
			base.Start();

			_nextBtn = transform.Find("panel/next_btn").gameObject.GetComponent<SB_Button>();
			_prevBtn = transform.Find("panel/prev_btn").gameObject.GetComponent<SB_Button>();

			SetupPages();

			SetPage(0);
		}

	
		protected override void OnBtnHandler (SB_Button btn, string eventType)
		{
			base.OnBtnHandler (btn, eventType);
			if (eventType == "MouseUp") {
				if(btn == _nextBtn){
					SetPage(_currentScreen + 1);
				}

				if(btn == _prevBtn){
					SetPage(_currentScreen - 1);
				}
			}
		}

		protected virtual void SetupPages(){
			// here you show pages etc
			// and populate an array of pages maybe
		}

		/// <summary>
		/// Page indices start at 0 and map to child names starting at 1. For example, with
		/// maxScreens 3, SetPage(2) shows Page3, shows the previous button and hides the next
		/// button.
		/// </summary>
		protected virtual void SetPage(int pnum){
			_currentScreen = pnum;
			
			for(int i=0; i < maxScreens; i++){
				GameObject page = transform.Find("panel/Page" + (i+1)).gameObject;
				if(i == _currentScreen){
					page.SetActive(true);
				}else{
					page.SetActive(false);
				}
			}

			if(_currentScreen == 0){
				_prevBtn.gameObject.SetActive(false);
			}else{
				_prevBtn.gameObject.SetActive(true);
			}

			if(_currentScreen < maxScreens - 1){
				_nextBtn.gameObject.SetActive(true);
			}else{
				_nextBtn.gameObject.SetActive(false);
			}
		}
		
		protected override void Init ()
		{
			base.Init();

			// With skipIntro set, IntroComplete runs right after Init instead of waiting for the
			// intro.
			if(skipIntro)
			{
				IntroComplete();
			}
		}
	
		protected override void Update ()
		{
			base.Update();

			switch(_state)
			{
				case STATE_TUTORIAL:
				UpdateTutorial();
				break;
			}
		}

		protected override void UpdateReady ()
		{
			base.UpdateReady();
		}

		protected virtual void UpdateTutorial()
		{}

		public virtual void SwitchTutorialSection()
		{
		}

		public override void PlayOutro (string stateName = "Outro")
		{
			// Queued voice lines are cleared first, so none play over or after the outro.
			SB_SoundManager.instance.ClearVOQueue();
			base.PlayOutro(stateName);
		}

		protected override void OnDestroy ()
		{
			this._nextBtn = null;
			this._prevBtn = null;

			base.OnDestroy();
		}
	}
	
}
