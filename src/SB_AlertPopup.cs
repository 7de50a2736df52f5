/*
 * Shows an alert with an OK button and an optional cancel button, as chosen by the SB_AlertPopupVO
 * held in vo. Start caches both buttons' prefab positions, restores them, and centres OK when
 * cancel is hidden. A MouseUp on either button reports an option and plays the outro.
 */
using UnityEngine;
using ValnoNor.User;
using ValnoNor.Controls;
using ValnoNor.Base;
using ValnoNor.Popups;

public class SB_AlertPopup : SB_BasePopup
{
	public const string OPTION_OK = "optionOK";
	
	private SB_Button _okBtn;
	private SB_Button _cancelBtn;
	
	private Vector3 _okPos;
	private Vector3 _cancelPos;
	
	public SB_AlertPopup():base()
	{
		
	}
	
	protected override void Start()
	{
		_okBtn = transform.Find("panel/ok_btn").gameObject.GetComponent<SB_Button>();
		_cancelBtn = transform.Find("panel/cancel_btn").gameObject.GetComponent<SB_Button>();
		
		// Saved so that OK can be centred in x only, keeping its prefab y and z.
		_okPos = _okBtn.transform.localPosition;
		_cancelPos = _cancelBtn.transform.localPosition;
		
		base.Start();
		
		SB_AlertPopupVO alertVO = (SB_AlertPopupVO)vo;
		
		_okBtn.gameObject.SetActive(true);
		_cancelBtn.gameObject.SetActive(alertVO.ShowCancelBtn);
		
		_okBtn.transform.localPosition = _okPos;
		_cancelBtn.transform.localPosition = _cancelPos;
		
		if(!alertVO.ShowCancelBtn)
		{
			_okBtn.transform.localPosition = new Vector3(0, _okPos.y, _okPos.z);
		}
	}
	
	protected override void OnBtnHandler(SB_Button btn, string eventType)
	{
		base.OnBtnHandler(btn, eventType);
		
		if(eventType == "MouseUp")
		{
			switch(btn.name)
			{	
				case "ok_btn":
					OptionChosen(OPTION_OK);
					PlayOutro("Outro");
					break;
				case "cancel_btn":
					// Cancel reports OPTION_CLOSE from the base class rather than an option of its
					// own.
					OptionChosen(OPTION_CLOSE);
					PlayOutro("Outro");
					break;
			}
		}
	}
	
	protected override void OnDestroy()
	{
		_okBtn = null;
		_cancelBtn = null;
		
		
		base.OnDestroy();
	}
}
