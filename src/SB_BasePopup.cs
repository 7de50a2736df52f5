using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Popups;

/// <summary>
/// Base of every pop-up. The popup manager sets vo before Start, and Start runs Init straight away;
/// Init shows the vo's title and message. The choice is reported through OptionChosen, which the
/// popup manager passes on to the scene, and PlayOutro closes the popup: once its outro is complete
/// the manager destroys it. A close_btn reports OPTION_CLOSE and closes.
/// </summary>
public class SB_BasePopup : SB_BaseView
{
	//////////////// CONSTS ////////////////
	// options
	public const string OPTION_CLOSE = "optionClose";

	//////////////// EVENTS AS DELEGATES ////////////////
	public delegate void OptionChosenDelegate(SB_BasePopup popup, string option);
	public event OptionChosenDelegate OnOptionChosen;

	//////////////// VARIABLES ////////////////
	/// <summary>
	/// The data the popup was opened with. Null when the popup was placed without the popup
	/// manager.
	/// </summary>
	public SB_PopupVO vo { get; set; }

	//////////////// CONSTRUCTOR ////////////////
	public SB_BasePopup() : base()
	{
	}

	//////////////// INIT METHODS ////////////////
	/// <summary>
	/// Init runs inside Start, so a subclass that needs fields in its Init finds them before calling
	/// base.Start().
	/// </summary>
	protected override void Start()
	{
		base.Start();

		Init();
	}

	protected override void Init()
	{
		base.Init();

		if (vo != null) SetText(vo.title, vo.message);
	}

	/// <summary>
	/// Writes the panel's title and body texts (panel/text/title, panel/text/body). A popup without
	/// them keeps its own texts.
	/// </summary>
	protected void SetText(string title, string body)
	{
		Transform titleText = transform.Find("panel/text/title");
		if (titleText != null) titleText.GetComponent<Text>().text = title;

		Transform bodyText = transform.Find("panel/text/body");
		if (bodyText != null) bodyText.GetComponent<Text>().text = body;
	}

	//////////////// OPTIONS ////////////////
	/// <summary>
	/// Reports the option to the listener (the popup manager, which hands it to the scene). The
	/// popup stays open; the caller plays the outro when the option closes it.
	/// </summary>
	protected void OptionChosen(string option)
	{
		if (OnOptionChosen != null) OnOptionChosen(this, option);
	}

	#region CALLBACK METHODS
	protected override void OnBtnHandler(SB_Button btn, string eventType)
	{
		base.OnBtnHandler(btn, eventType);

		if (eventType == SB_Button.BUTTON_UP && btn.name == "close_btn")
		{
			OptionChosen(OPTION_CLOSE);
			PlayOutro("Outro");
		}
	}
	#endregion

	//////////////// DESTROY ////////////////
	protected override void OnDestroy()
	{
		OnOptionChosen = null;

		base.OnDestroy();
	}
}
