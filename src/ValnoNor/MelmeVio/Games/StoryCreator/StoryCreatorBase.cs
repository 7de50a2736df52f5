/*
 * Shared base for story creator scenes. After base.Start it keeps the incoming scene config, shows
 * the back and pause UI buttons, and looks up the frame back button and an optional scene
 * back_btn. Helpers report whether a tutorial is showing and whether a button is its target or a
 * UI button. LoadPackXML requests a pack's XML and OnPackXMLLoaded logs the outcome.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Collections.Generic;

using ValnoNor.Sound;
using ValnoNor.UI.SwipeMenu;
using ValnoNor.Utils;
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Popups;
using ValnoNor.InAppPurchasing.Local;
using ValnoNor.Data;

namespace ValnoNor.MelmeVio.Games.StoryCreator
{
	public class StoryCreatorBase : StoryCreatorTrackingBase
	{
		//---------------------------------------
		// VARIABLES
		//---------------------------------------
		protected SB_Button _uiFrameBackButton;
		/// <summary>
		/// Stays null when the scene has no back_btn child, so ShowUIFrameBackButton needs one to
		/// exist.
		/// </summary>
		protected SB_Button _editorBackButton;
		/// <summary>
		/// The tutorial checks below treat null as no tutorial showing.
		/// </summary>
		protected TutorialScene tut;
		
		protected bool _tutorialEnabled = true;
		/// <summary>
		/// Starts as an empty object and is replaced by the scene config when one exists.
		/// </summary>
		protected KeyValueObject _previousSceneKVObj = new KeyValueObject();
		
		//---------------------------------------
		// PUBLIC FUNCTIONS
		//---------------------------------------
		protected override void Start ()
		{
			_gameXML = SB_Globals.CONFIG_XML.GetNode("config/games/game", "id", GameConfig.GAME_ID.ToString());
			
			base.Start ();

			if(SCENE_CONFIG_OBJECT != null)
			{
				_previousSceneKVObj = SCENE_CONFIG_OBJECT;
			}
			
			// Show UI Buttons
			_uiControls.ShowButtons(new List<string>(new string[] { SB_ButtonConfig.UI_BACK_BTN, SB_ButtonConfig.UI_PAUSE_BTN }));
			
			// Grab UI Buttons
			_uiFrameBackButton = _uiControls.GetButton(SB_ButtonConfig.UI_BACK_BTN).GetComponent<SB_Button>();
			if(transform.Find("back_btn"))
			{
				_editorBackButton = transform.Find("back_btn").GetComponent<SB_Button>();
			}
		}
		
		
		/// <summary>
		/// Shows exactly one of the two back buttons: true shows the frame button, false shows the
		/// scene's own.
		/// </summary>
		protected void ShowUIFrameBackButton(bool val)
		{
			_uiFrameBackButton.gameObject.SetActive(val);
			_editorBackButton.gameObject.SetActive(!val);
		}

		protected virtual void OnEditorBackButton()
		{

		}

		protected override void Update ()
		{
			base.Update();
		}
		
		protected bool TutorialIsShowing()
		{
			if(tut != null && tut.IsShowing())
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// True only while a tutorial is showing and the name matches its button exactly.
		/// </summary>
		protected bool IsTutorialButton(string btnName)
		{
			if(TutorialIsShowing())
			{
				return btnName == tut.GetTutorialButton();
			}
			return false;
		}

		/// <summary>
		/// Substring match, so any name containing "ui_" or "back_btn", such as "editor_back_btn",
		/// counts.
		/// </summary>
		protected bool IsUIButton(string btnName)
		{
			if(btnName.IndexOf("ui_") > -1 || btnName.IndexOf("back_btn") > -1)
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// The load reports back through OnPackXMLLoaded.
		/// </summary>
		protected virtual void LoadPackXML(string packID)
		{
			SB_LocalPackManager.instance.LoadPackXML(packID, OnPackXMLLoaded);
		}
		
		private void OnPackXMLLoaded (SB_LocalPackManagerResponse response)
		{
			warn("OnPackXMLLoaded Status: "+response.Status+", packId: "+response.PackId);
			// On success, the pack XML is parsed into MelmeVioPackContents only for logging, and
			// the result is not kept.
			if(response.Status == SB_LocalPackManagerResponse.packXMLLoadSuccess)
			{
				XmlDocument packsXML = SB_LocalPackManager.instance.GetPackXML(response.PackId);
				MelmeVioPackContents packData = new MelmeVioPackContents(packsXML);
				
				error("_packData "+packData.ToString());
				
				warn("Successfully loaded pack XML "+response.PackId);
			}
			else
			{
				error("---------------------");
				error("FAILED TO LOAD PACK "+response.PackId);
				error("---------------------");
			}
		}
		
		protected override void OnDestroy()
		{
			_uiFrameBackButton = null;
			_editorBackButton = null;
			tut = null;
			_previousSceneKVObj = null;
			
			base.OnDestroy();
		}
	}
}
