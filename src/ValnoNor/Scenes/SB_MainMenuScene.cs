/*
 * Base main menu scene. On start it trims scene history back to this scene and shows the back,
 * sound toggle and parents area buttons. A released back button goes to OnBackButton, which
 * subclasses can override. An idle counter is refilled on every button event and whenever it runs
 * down. Loading the next scene clears the voice-over queue and shows the Loader child, which is
 * destroyed along with the scene.
 */
using System.Collections.Generic;
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Utils;
using ValnoNor.Sound;
using ValnoNor.History;
using ValnoNor.Popups;
using UnityEngine;

namespace ValnoNor.Scenes
{
	public class SB_MainMenuScene : SB_BaseScene
	{
		
		
		private float _idleCounter = 15;
		private float _idleMax = 15;

		public SB_MainMenuScene():base()
		{
		
		}

		protected override void Start()
		{
			
            // Removes later entries when a menu already in history is loaded again. For example,
            // loading Menu with history A, Menu, B, C removes C and then B, so Menu is current
            // again. If Menu is not in history, nothing is removed.
            while(SB_SceneHistory.instance.ContainsScene(Application.loadedLevelName) && 
                 SB_SceneHistory.instance.GetCurrentItem(false) != Application.loadedLevelName)
			{
				SB_SceneHistory.instance.RemoveLastItem();														
			}

			warn("MENU START");
			
			_idleCounter = _idleMax;
			
			base.Start();
			
			
			_uiControls.ShowButtons(new List<string>(){"ui_back_btn", "SB_SoundToggleControls", "ui_parents_area_btn"});
			
		}

		
		public override void IntroComplete()
		{
			base.IntroComplete();
		}

		public void PlayMenuItemSound()
		{
			SB_SoundManager.instance.PlaySound("Audio/SFX/Games/General/SndBoxAppear");	
		}
		
		override protected void OnBtnHandler(SB_Button btn, string eventType)
		{
					
			base.OnBtnHandler(btn, eventType);
					
					resetIdle();
					
					if(eventType == "MouseUp")
					{
						SB_SoundManager.instance.PlaySound("Audio/SFX/Games/General/SndButton");
						switch(btn.name)
						{
						case "ui_back_btn"          				: OnBackButton();                      		break;	
						case "ui_parents_area_btn"	    : 
								break;
						}
					}
			
		}
		
		
		protected virtual void OnBackButton()
		{
			// History is cleared before leaving for ProfileSelection.
			SB_SceneHistory.instance.Reset();
			PlayOutroAndLoad("ProfileSelection");	
		}
		
		protected virtual void OnParentsButton()
		{
		    // Shows the gating popup; its gatingSuccess event is handled below by loading
		    // ParentsArea.
		    ShowPopup((int)PopupTypes.GATING);
		}
		
		void resetIdle()
		{
			_idleCounter = _idleMax;
		}
		
		protected override void UpdateReady ()
		{
			base.UpdateReady ();
			
			// Counts down from _idleMax, which is 15 seconds by default; reaching zero only
			// refills the counter.
			_idleCounter -= Time.deltaTime;
			if (_idleCounter <= 0) 
			{
				resetIdle();
			}
			
		}
		
		
	
		/**
		 * Popup event handler
		 */
		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
			base.HandleOnPopupEvent(popup, eventType);
			switch(eventType)
			{
			case "gatingSuccess"		: LoadScene("ParentsArea");                   break;
			}
		}
		
		/**
		 * Requested to load a new scene
		 */
		protected override void StartLoadingNextScene()
		{
			SB_SoundManager.instance.ClearVOQueue();
			
			// Expects a Loader child of this scene and activates it before base loading begins.
			transform.Find ("Loader").gameObject.SetActive(true);

			base.StartLoadingNextScene();
		}
		
		protected override void OnDestroy()
		{	
			// Expects the Loader child to still be present; if Find returns null, accessing
			// gameObject throws.
			Destroy (transform.Find ("Loader").gameObject);
			
			base.OnDestroy();
			
		}

	}
}
