using System.Collections;
using System.IO;
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.Data;
using ValnoNor.History;
using ValnoNor.Loaders;
using ValnoNor.Popups;
using ValnoNor.UI;
using ValnoNor.Utils;

namespace ValnoNor.Base
{
	/// <summary>
	/// Base of every scene's root script. Start sets up the scene's UI controls (its "UIControls"
	/// child), its popup manager and its scene loader, adds the scene to the history and plays the
	/// intro. Scenes load through the "EmptyLoader" scene, which hands on SCENE_CONFIG_OBJECT. The
	/// scene is paused while a popup shows; ui_back_btn goes back through the history.
	/// </summary>
	public class SB_BaseScene : SB_BaseView
	{
		/// <summary>
		/// Popup types named by the scenes.
		/// </summary>
		public static class SB_Popups
		{
			public static class PopupID
			{
				// the parents' gate
				public const int STORY_READER_PARENTS = 0;
			}
		}

		/// <summary>
		/// The config the loading scene was given; read by the scene in its Start.
		/// </summary>
		public static KeyValueObject SCENE_CONFIG_OBJECT;

		//////////////// VARIABLES ////////////////
		protected SB_UIControls _uiControls;
		protected SB_PopupManager _popupManager;

		/// <summary>
		/// Set false before base.Start to keep the scene out of the history.
		/// </summary>
		protected bool _addSceneToHistory = true;
		protected bool _userPausedGame;

		protected string _nextSceneToLoad;
		protected KeyValueObject _nextSceneConfig;

		private SB_SceneLoader _sceneLoader;
		private bool _loadImmediately;

		public SB_BaseScene()
		{
		}

		//////////////// INIT METHODS ////////////////
		protected override void Start()
		{
			_uiControls = transform.Find("UIControls").GetComponent<SB_UIControls>();
			_uiControls.OnButton += OnBtnHandler;

			_popupManager = new SB_PopupManager(transform);
			_popupManager.OnPopupEvent += HandleOnPopupEvent;

			// A fresh loader for every scene.
			_sceneLoader = ScriptableObject.CreateInstance<SB_SceneLoader>();

			if (_addSceneToHistory) SB_SceneHistory.instance.AddScene(Application.loadedLevelName);

			base.Start();
		}

		//////////////// SCENE LOADING ////////////////
		/// <summary>
		/// Plays the outro and loads the scene once it is complete.
		/// </summary>
		protected void PlayOutroAndLoad(string nextSceneToLoad, string outroStateName = "Outro", KeyValueObject nextSceneConfig = null)
		{
			_nextSceneToLoad = nextSceneToLoad;
			_nextSceneConfig = nextSceneConfig;

			PlayOutro(outroStateName);
		}

		protected override void OutroComplete()
		{
			base.OutroComplete();

			if (_nextSceneToLoad != null) LoadScene(_nextSceneToLoad, _nextSceneConfig);
		}

		/// <summary>
		/// Loads the scene, handing it nextSceneConfig as SCENE_CONFIG_OBJECT. The load starts a frame
		/// later, so that a loader shown by StartLoadingNextScene is seen; immediate starts it at once.
		/// </summary>
		public virtual void LoadScene(string nextSceneToLoad, KeyValueObject nextSceneConfig = null, bool immediate = false)
		{
			_nextSceneToLoad = nextSceneToLoad;
			_nextSceneConfig = nextSceneConfig;
			_loadImmediately = immediate;

			StartLoadingNextScene();
		}

		protected virtual void StartLoadingNextScene()
		{
			if (_loadImmediately) _sceneLoader.loadLevel(_nextSceneToLoad, _nextSceneConfig);
			else StartCoroutine(LoadNextSceneAfterFrame());
		}

		private IEnumerator LoadNextSceneAfterFrame()
		{
			yield return null;

			_sceneLoader.loadLevel(_nextSceneToLoad, _nextSceneConfig);
		}

		//////////////// POPUPS ////////////////
		public virtual void ShowPopup(int popupType, SB_PopupVO popupVO = null)
		{
			_popupManager.ShowPopup(popupType, popupVO);
		}

		protected virtual void ShowPausePopup()
		{
			ShowPopup(3);
		}

		/// <summary>
		/// Receives the popup manager's events and the options the popups choose. The scene is
		/// paused from the first popup's start until the last one has closed.
		/// </summary>
		protected virtual void HandleOnPopupEvent(SB_BasePopup popup, string eventType)
		{
			switch (eventType)
			{
				case SB_PopupManager.POPUP_STARTED:
					Pause(true);
					break;
				case SB_PopupManager.POPUP_CLOSED:
					if (!_popupManager.PopupIsShowing) Pause(false);
					PopupClosed();
					break;
			}
		}

		/// <summary>
		/// Called after a popup has closed.
		/// </summary>
		protected virtual void PopupClosed()
		{
		}

		/// <summary>
		/// The UI controls are paused with the scene.
		/// </summary>
		public override void Pause(bool val)
		{
			base.Pause(val);

			_uiControls.ButtonsEnabled(!val);
		}

		//////////////// BUTTONS ////////////////
		/// <summary>
		/// Receives the scene's own buttons and the UI controls. ui_back_btn loads the scene before
		/// this one in the history.
		/// </summary>
		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);

			if (eventType == SB_Button.BUTTON_UP && btn.name == "ui_back_btn")
			{
				LoadScene(SB_SceneHistory.instance.GetPreviousItem(true));
			}
		}

		//////////////// TRACKING AND LINKS ////////////////
		protected void LogPackUnlockedEvent(int packId)
		{
			LogSceneEvent("PackUnlocked_" + packId);
		}

		protected void OpenExternalLink(string url)
		{
			Application.OpenURL(url);
		}

		//////////////// SCREEN ////////////////
		/// <summary>
		/// Saves the screen area, scaled to size, as a JPEG file at fileName, once the frame is drawn.
		/// </summary>
		protected void SaveScreenArea(Rect area, string fileName, Vector2 size)
		{
			StartCoroutine(ScreenGrab.CopyPixelsFromScreen(delegate(Texture2D screenTexture)
			{
				Texture2D texture = new Texture2D((int)size.x, (int)size.y);
				for (int y = 0; y < texture.height; y++)
				{
					for (int x = 0; x < texture.width; x++)
					{
						texture.SetPixel(x, y, screenTexture.GetPixel(x * screenTexture.width / texture.width, y * screenTexture.height / texture.height));
					}
				}
				texture.Apply();

				File.WriteAllBytes(fileName, texture.EncodeToJPG());
			}, area));
		}

		//////////////// DESTROY ////////////////
		protected override void OnDestroy()
		{
			if (_uiControls != null) _uiControls.OnButton -= OnBtnHandler;
			_uiControls = null;

			if (_popupManager != null) _popupManager.OnPopupEvent -= HandleOnPopupEvent;
			_popupManager = null;

			base.OnDestroy();
		}
	}
}
