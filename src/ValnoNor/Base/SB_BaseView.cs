using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.UI;

namespace ValnoNor.Base
{
	/// <summary>
	/// Base of scenes, popups and other views. Start plays the "Intro" clip; when it ends the view
	/// passes through STATE_INTRO_COMPLETE to STATE_READY, where UpdateReady runs every frame.
	/// PlayOutro plays an outro clip and ends in STATE_OUTRO_COMPLETE. Init runs once, in the first
	/// Update after the subclass's Start, unless Start already ran it (popups do); a view whose Update
	/// holds back from base.Update (the story editor, while it loads) gets it when the frame's
	/// coroutines run. Presses of the
	/// view's own SB_Buttons go to OnBtnHandler; they are made inactive from the outro on and while
	/// the view is paused.
	/// </summary>
	public class SB_BaseView : SB_Base
	{
		//////////////// CONSTS ////////////////
		// states
		public const string STATE_IDLE				= "stateIdle";
		public const string STATE_INTRO				= "stateIntro";
		public const string STATE_INTRO_COMPLETE	= "stateIntroComplete";
		public const string STATE_READY				= "stateReady";
		public const string STATE_OUTRO				= "stateOutro";
		public const string STATE_OUTRO_COMPLETE	= "stateOutroComplete";
		public const string STATE_PAUSED			= "statePaused";

		//////////////// EVENTS AS DELEGATES ////////////////
		public delegate void ButtonDelegate(SB_BaseView view, SB_Button btn, string eventType);
		public event ButtonDelegate OnButton;

		public delegate void StateChangedDelegate(SB_BaseView view, string state);
		public event StateChangedDelegate OnStateChanged;

		//////////////// VARIABLES ////////////////
		/// <summary>
		/// The Animator states the view has; set before base.Start. "Intro" and "Outro" when unset.
		/// </summary>
		protected List<string> _animationStates;
		protected SB_AnimationController _animationController;

		protected string _state = string.Empty;

		/// <summary>
		/// The view's own buttons: those under it, less those of the views and UI controls inside it,
		/// and any a subclass adds.
		/// </summary>
		protected List<SB_Button> _controls = new List<SB_Button>();

		private bool _initialised;
		private List<SB_Button> _listenedTo = new List<SB_Button>();
		private string _outroStateName = "Outro";
		private string _stateBeforePause;

		//////////////// INIT METHODS ////////////////
		protected override void Start()
		{
			base.Start();

			if (_animationStates == null) _animationStates = new List<string>(new string[] { "Intro", "Outro" });
			_animationController = new SB_AnimationController(GetComponent<Animator>(), _animationStates);

			StartCoroutine(ListenToButtons());
			StartCoroutine(InitAfterStart());

			SetState(STATE_INTRO);
			IntroStarted();
			_animationController.PlayAnimation("Intro");
		}

		/// <summary>
		/// A view made inactive and then active again listens on: making it inactive stops its
		/// coroutines.
		/// </summary>
		private void OnEnable()
		{
			if (_animationController != null) StartCoroutine(ListenToButtons());
		}

		/// <summary>
		/// Runs once: in the first Update, after the subclass's Start, or when Start calls it.
		/// </summary>
		protected virtual void Init()
		{
			_initialised = true;
		}

		private IEnumerator InitAfterStart()
		{
			yield return null;

			if (!_initialised)
			{
				_initialised = true;
				Init();
			}
		}

		//////////////// UPDATE ////////////////
		protected virtual void Update()
		{
			if (!_initialised)
			{
				_initialised = true;
				Init();
			}

			_animationController.Update();

			switch (_state)
			{
				case STATE_INTRO:
					if (!_animationController.IsPlaying("Intro")) IntroComplete();
					break;
				case STATE_INTRO_COMPLETE:
					UpdateIntroComplete();
					break;
				case STATE_READY:
					UpdateReady();
					break;
				case STATE_OUTRO:
					if (!_animationController.IsPlaying(_outroStateName)) OutroComplete();
					break;
			}
		}

		/// <summary>
		/// Runs the frame after the intro is complete; moves on to ready.
		/// </summary>
		protected virtual void UpdateIntroComplete()
		{
			SetState(STATE_READY);
		}

		/// <summary>
		/// Runs every frame while the view is ready.
		/// </summary>
		protected virtual void UpdateReady()
		{
		}

		//////////////// INTRO AND OUTRO ////////////////
		public virtual void IntroStarted()
		{
		}

		/// <summary>
		/// Called when the intro clip ends; may be called earlier to skip the intro.
		/// </summary>
		public virtual void IntroComplete()
		{
			SetState(STATE_INTRO_COMPLETE);
		}

		public virtual void OutroStarted()
		{
		}

		public virtual void PlayOutro(string stateName = "Outro")
		{
			_outroStateName = stateName;
			ButtonsEnabled(false);
			SetState(STATE_OUTRO);
			OutroStarted();
			_animationController.PlayAnimation(stateName);
		}

		/// <summary>
		/// Called when the outro clip ends.
		/// </summary>
		protected virtual void OutroComplete()
		{
			SetState(STATE_OUTRO_COMPLETE);
		}

		//////////////// STATE ////////////////
		protected void SetState(string state)
		{
			_state = state;

			if (OnStateChanged != null) OnStateChanged(this, state);
		}

		protected string State()
		{
			return _state;
		}

		/// <summary>
		/// Pausing holds the view in STATE_PAUSED with its buttons inactive; resuming returns to the
		/// state it was in, unless the state was changed meanwhile.
		/// </summary>
		public virtual void Pause(bool val)
		{
			if (val && _state != STATE_PAUSED)
			{
				_stateBeforePause = _state;
				SetState(STATE_PAUSED);
			}
			else if (!val && _state == STATE_PAUSED)
			{
				SetState(_stateBeforePause);
			}

			ButtonsEnabled(!val);
		}

		//////////////// BUTTONS ////////////////
		public void ButtonsEnabled(bool enabled)
		{
			foreach (SB_Button btn in _controls) btn.isActive = enabled;
		}

		/// <summary>
		/// From the frame after Start on, listens to every SB_Button under the view that belongs to it
		/// and not to a view or the UI controls inside it, and to those added to _controls. Buttons
		/// that appear later are taken up in the frame they appear.
		/// </summary>
		private IEnumerator ListenToButtons()
		{
			while (true)
			{
				yield return null;

				List<SB_Button> buttons = new List<SB_Button>(_controls);
				foreach (SB_Button btn in GetComponentsInChildren<SB_Button>(true))
				{
					if (!_listenedTo.Contains(btn) && IsOwnButton(btn)) buttons.Add(btn);
				}

				foreach (SB_Button btn in buttons)
				{
					if (_listenedTo.Contains(btn)) continue;
					_listenedTo.Add(btn);
					if (!_controls.Contains(btn)) _controls.Add(btn);

					btn.OnButtonDown += OnBtnHandler;
					btn.OnButtonUp += OnBtnHandler;
				}
			}
		}

		private bool IsOwnButton(SB_Button btn)
		{
			for (Transform t = btn.transform; t != transform; t = t.parent)
			{
				if (t.gameObject.GetComponents<SB_BaseView>().Length > 0 || t.gameObject.GetComponents<SB_UIControls>().Length > 0) return false;
			}
			return true;
		}

		/// <summary>
		/// Receives the presses of the view's buttons and passes them on to OnButton's listeners.
		/// </summary>
		protected virtual void OnBtnHandler(SB_Button btn, string eventType)
		{
			if (OnButton != null) OnButton(this, btn, eventType);
		}

		//////////////// TRACKING ////////////////
		/// <summary>
		/// The name analytics events are logged under: the loaded scene's name.
		/// </summary>
		public virtual string GetSceneTrackingName()
		{
			return Application.loadedLevelName;
		}

		protected void LogSceneEvent(string eventName, Dictionary<string, string> parameters = null, bool isTimed = false)
		{
			string trackingName = GetSceneTrackingName() + "_" + eventName;

			if (parameters == null) SB_Flurry.logEvent(trackingName, isTimed);
			else SB_Flurry.logEvent(trackingName, parameters, isTimed);
		}

		protected void LogButtonEvent(string buttonName, Dictionary<string, string> parameters = null, bool isTimed = false)
		{
			LogSceneEvent(buttonName + "_pressed", parameters, isTimed);
		}

		//////////////// DESTROY ////////////////
		protected virtual void OnDestroy()
		{
			foreach (SB_Button btn in _listenedTo)
			{
				if (btn == null) continue;
				btn.OnButtonDown -= OnBtnHandler;
				btn.OnButtonUp -= OnBtnHandler;
			}
			_listenedTo.Clear();
			_controls.Clear();

			OnButton = null;
			OnStateChanged = null;
		}
	}
}
