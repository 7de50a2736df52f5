/*
 * Sets up a colouring scene from a shared config object, and passes the current page and pack
 * asset back out when the player leaves. Start moves any pending user config into
 * SB_BaseScene.SCENE_CONFIG_OBJECT. It then reads the pack asset and page from that config, tints
 * the background by asset subtype, and calls base.Start. Leaving through TickPress and a
 * successful gate both build the same key-value pair with GetKeyValueObject, so a later Start can
 * reopen the same page of the same asset. Popup start and close events pause and unpause the game.
 */
using System.Collections.Generic;
using ValnoNor.Utils;

using ValnoNor.Base;
using UnityEngine;

using ValnoNor.Cam;

using ValnoNor;

using ValnoNor.Popups;
using ValnoNor.MelmeVio.Games.StoryCreator;

namespace ValnoNor.Games.Colouring
{
    using ValnoNor.Data;

    public class ColouringGameScene : DrawingScene
    {
        /// <summary>
        /// Stays null unless the scene config supplies colourID, and GetKeyValueObject passes it on
        /// as it is.
        /// </summary>
        private MelmeVioPackAsset packAsset = null;

        private float _maxIdleReset = 15f;
        private float _minIdleReset = 10f;

		/**
		 * Main constructor for scene is called then scene is added to stage 
		 * each time it is loaded from the title screen menu 
		 */ 
        void Start()
        {
			GameConfig.NUMBER_OF_PLAYS++;
			// A pending user config replaces the scene config and is then cleared, so it applies
			// to one scene load only.
			if (GameConfig.USER_SCENE_CONFIG_OBJECT != null) {
					Base.SB_BaseScene.SCENE_CONFIG_OBJECT = GameConfig.USER_SCENE_CONFIG_OBJECT;
					GameConfig.USER_SCENE_CONFIG_OBJECT = null;
			}
			
			if (Base.SB_BaseScene.SCENE_CONFIG_OBJECT != null) {
				if (Base.SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("colourID") != null) {
					// The config holds the pack asset itself under colourID, and its id becomes
					// the drawing's filename.
					packAsset = (MelmeVioPackAsset)Base.SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("colourID");
					_filename = packAsset.id;
				}
				if (Base.SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("colourPage") != null) {
					_lastPage = (int)Base.SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("colourPage");
				}
			}


			//Instantiate game data VO
			//Read in configuration XML node for scene information
			_gameXML				= SB_Globals.CONFIG_XML.GetNode("config/games/game", "id", GameConfig.GAME_ID.ToString());
			_gameHelpPopupVO        = new SB_PopupVO(SB_PopupVO.TYPE_GAME_HELP, "Games/Colouring/Colouring_GameHelp_Prefab");

			// A non-empty filename means an existing asset is being coloured; subtypes other than
			// the four listed keep the background's current colour.
			if (_filename != string.Empty) {
				//Set different background color to signify we are colouring an existing asset
				SpriteRenderer bgSprite = transform.Find("Game/background").gameObject.GetComponent<SpriteRenderer>();
				if (packAsset.subtype == MelmeVioAssetType.Doctor) {
					bgSprite.color = SB_Globals.COLOUR_BACK_DOCTOR;
				} else if (packAsset.subtype == MelmeVioAssetType.Companion) {
					bgSprite.color = SB_Globals.COLOUR_BACK_COMPANION;
				} else if (packAsset.subtype == MelmeVioAssetType.Monster) {
					bgSprite.color = SB_Globals.COLOUR_BACK_MONSTER;
				} else if (packAsset.subtype == MelmeVioAssetType.Prop) {
					bgSprite.color = SB_Globals.COLOUR_BACK_PROPS;
				}
			}

			// Called only after _filename, _lastPage, _gameXML and the help popup VO are assigned,
			// so base setup runs with them already set.
			base.Start();

            _uiControls.ShowButtons( new List<string>{ "ui_back_btn", "ui_pause_btn" } );
        }

		private GameObject GetDrawing()
		{
			return transform.Find("Game/Drawing").gameObject;
		}

		/// <summary>
		/// Uses the same two keys that Start reads, colourPage and colourID, so this object can be
		/// fed straight back into a later Start.
		/// </summary>
		private KeyValueObject GetKeyValueObject()
		{
			KeyValueObject kvo = new KeyValueObject();
			kvo.SetKeyValue("colourPage", _lastPage);
			kvo.SetKeyValue("colourID", packAsset);
			return kvo;
		}

		protected override void TickPress ()
		{
			base.TickPress();

			// After base handling, returns to ColouringMenu and carries the current page and asset
			// in the config object.
			PlayOutroAndLoad("ColouringMenu", "Outro", GetKeyValueObject());
		}

		/**
		 * Listens for events from popups
		 */
		protected override void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
			switch (eventType)
			{
			// The drawing is saved, and page and asset are stored as the pending user config that
			// the next Start of this scene consumes.
			case "gatingSuccess":
				SaveDrawing();
				GameConfig.USER_SCENE_CONFIG_OBJECT  = GetKeyValueObject();
				break;
			
			case "popupClosed":
				// Stays paused while any other popup is still showing, so stacked popups don't
				// resume the game early.
				if (!_popupManager.PopupIsShowing) Unpause();
				break;

			case "popupStarted":
				Pause();
				Debug.LogError("POPUP STARTED");
				break;
			}

			// Base handling runs after the cases above for every event type, including ones not
			// matched here.
			base.HandleOnPopupEvent(popup, eventType);
		}

	}
}
