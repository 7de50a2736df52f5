/*
 * Main menu scene that finds six menu buttons under MenuItems, labels them from the config copy,
 * and maps a released button to the scene it should load. Button events go through the base menu
 * handler first, so its idle reset, button sound and back-button routing still apply, and back
 * reaches this class's override. The button fields are set in Init and cleared in OnDestroy before
 * the base teardown runs.
 */
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Utils;
using ValnoNor.Sound;
using ValnoNor.History;
using ValnoNor.Scenes;
using UnityEngine;

/**
 * Replacement MainMenu for MelmeVio 
 */
public class MelmeVioMainMenuScene : SB_MainMenuScene 
{
	private SB_Button _factFilesBtn;
	private SB_Button _storyCreatorBtn;
	private SB_Button _monsterMakerBtn;
	private SB_Button _colouringBtn;
	private SB_Button _storyReaderBtn;
	private SB_Button _shopBtn;

	public MelmeVioMainMenuScene() : base()
	{
	}
	
	/// <summary>
	/// Back from this menu clears history and returns to "TitleMenu", instead of the base menu's
	/// "ProfileSelection".
	/// </summary>
	protected override void OnBackButton()
	{
		SB_SceneHistory.instance.Reset();
		PlayOutroAndLoad("TitleMenu");
	}
	
	protected override void Init()
	{
			// Each lookup expects the named child to exist under MenuItems with an SB_Button
			// component; if Find returns null, the GetComponent call throws.
			_factFilesBtn = transform.Find ("MenuItems/btn_fact_files").GetComponent<SB_Button>();
			_storyCreatorBtn = transform.Find ("MenuItems/btn_story_creator").GetComponent<SB_Button>();
			_monsterMakerBtn = transform.Find ("MenuItems/btn_monster_maker").GetComponent<SB_Button>();
			_colouringBtn = transform.Find ("MenuItems/btn_colouring").GetComponent<SB_Button>();
			_storyReaderBtn = transform.Find ("MenuItems/btn_story_reader").GetComponent<SB_Button>();
			_shopBtn = transform.Find ("MenuItems/btn_shop").GetComponent<SB_Button>();
			
			// Each label is read from the config copy under config/copy/main_menu/text, using the
			// key in the second argument and the attribute name id.
			_factFilesBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "fact_files", "id" );
			_storyCreatorBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "story_creator", "id" );
			_monsterMakerBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "monster_maker", "id" );
			_colouringBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "colouring", "id" );
			_storyReaderBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "story_reader", "id" );
			_shopBtn.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/main_menu/text", "shop", "id" );
	}
	
	override protected void OnBtnHandler(SB_Button btn, string eventType)
	{
			
			// Runs first so that a release on ui_back_btn reaches OnBackButton, which this class
			// overrides to go to TitleMenu.
			base.OnBtnHandler(btn, eventType);
			
			if(eventType == "MouseUp")
			{
				// An empty name means no scene is loaded. The shop button and any button not
				// listed here leave it empty, so they only log.
				string game = string.Empty;
								
				if (btn == _factFilesBtn) 
				{
					game = "FactFiles_Menu";
				}
				else if (btn == _storyCreatorBtn) 
				{
					game = "StoryCreator_PickStoryMenu";
				}
				else if (btn == _monsterMakerBtn) 
				{
					game = "MonsterMaker_CreationsMenu";	
				}
				else if (btn == _colouringBtn) 
				{
					game = "ColouringMenu";		
				}
				else if (btn == _storyReaderBtn) 
				{
					game = "StoryReader_PickStoryMenu";	
				}
				else if (btn == _shopBtn) 
				{
					game = string.Empty;
				}
				
				if (game.Length > 0) 
				{
					PlayOutroAndLoad (game);
				}
				
				// Logs the button name on every MouseUp, whether or not a scene load was started.
				warn ("btn: " + btn.name);
			}
	}
	
	protected override void OnDestroy()
	{	
			
		// References are dropped before base.OnDestroy, which then destroys the Loader child and
		// finishes the base teardown.
		_factFilesBtn = null;
		_storyCreatorBtn = null;
		_monsterMakerBtn = null;
		_colouringBtn = null;
		_storyReaderBtn = null;
		_shopBtn = null;
		
		base.OnDestroy();
			
	}
}
