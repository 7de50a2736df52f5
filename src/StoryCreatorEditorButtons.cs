/*
 * Shows a floating row of item-editing buttons and reports taps on them as string events. Awake
 * finds the five child buttons, keeps them in _itemBtns and hides them. A caller then passes
 * ShowButtons a list of type strings, which reactivates those buttons and spreads them along x
 * using the position table that matches the list length. A MouseUp on a button is turned back into
 * its type constant and sent to OnEditorButton, and MouseWithinButtons tests whether the pointer
 * is over a visible button.
 */
using System;
using UnityEngine;
using System.Collections;
using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Utils;

public class StoryCreatorEditorButtons : SB_BaseView
{
	/// <summary>
	/// Public event keys: callers pass these to ShowButtons and receive them back through
	/// OnEditorButton.
	/// </summary>
	public const string ITEM_DELETE				= "StoryCreatorEditorButtons_ItemDelete";
	public const string ITEM_FLIP_X				= "StoryCreatorEditorButtons_ItemFlipX";
	public const string ITEM_FLIP_Y				= "StoryCreatorEditorButtons_ItemFlipY";
	public const string ITEM_TEXT				= "StoryCreatorEditorButtons_ItemText";
	public const string ITEM_DUPLICATE			= "StoryCreatorEditorButtons_ItemDuplicate";

	private const int BTN_SIZE					= 20;	
	
	private Transform _itemDeleteBtn;
	private Transform _itemFlipXBtn;
	private Transform _itemFlipYBtn;
	private Transform _itemTextBtn;
	private Transform _itemDuplicateBtn;

	/// <summary>
	/// X positions for each row size, centred on 0; a list of N types uses table N, so its k-th
	/// recognised button gets entry k.
	/// </summary>
	private float[] EDITOR_1_BTNS				= new float[] {0.0f};
	private float[] EDITOR_2_BTNS				= new float[] {-22.0f, 22.0f};
	private float[] EDITOR_3_BTNS				= new float[] {-42.0f, 0.0f, 42.0f};
	private float[] EDITOR_4_BTNS				= new float[] {-64.0f, -22.0f, 22.0f, 64.0f};
	private float[] EDITOR_5_BTNS				= new float[] {-84.0f, -42.0f, 0.0f, 42.0f, 84.0f};

	private ArrayList _itemBtns					= new ArrayList();
	public Action<string> OnEditorButton;

	public StoryCreatorEditorButtons() {}

	private void Awake()
	{
		_itemDeleteBtn				= transform.Find("item_delete_btn");
		_itemFlipXBtn				= transform.Find("item_flipx_btn");
		_itemFlipYBtn				= transform.Find("item_flipy_btn");
		_itemTextBtn				= transform.Find("item_text_btn");
		_itemDuplicateBtn			= transform.Find("item_duplicate_btn");

		_itemBtns.Add(_itemDeleteBtn);
		_itemBtns.Add(_itemFlipXBtn);
		_itemBtns.Add(_itemFlipYBtn);
		_itemBtns.Add(_itemTextBtn);
		_itemBtns.Add(_itemDuplicateBtn);

		HideButtons();
	}

	public void HideButtons()
	{		
		foreach(Transform btn in _itemBtns)
			btn.gameObject.SetActive(false);
	}

	public void ShowButtons(ArrayList btns)
	{		
		HideButtons();

		// A count outside 1 to 5 keeps this three-slot default.
		float[] posXList			= EDITOR_3_BTNS;

		switch(btns.Count)
		{			
			case 1:
				posXList			= EDITOR_1_BTNS;
				break;
			case 2:
				posXList			= EDITOR_2_BTNS;
				break;
			case 3:
				posXList			= EDITOR_3_BTNS;
				break;
			case 4:
				posXList			= EDITOR_4_BTNS;
				break;
			case 5:
				posXList			= EDITOR_5_BTNS;
				break;
		}
		
		int num						= 0;
		
		// Example: [ITEM_DELETE, ITEM_TEXT] picks EDITOR_2_BTNS, so delete goes to x = -22 and
		// text to x = 22; an unrecognised string leaves btn null and uses no slot.
		foreach(string type in btns)
		{
			Transform btn			= null;
			
			switch(type)
			{
				case ITEM_DELETE:
					btn				= _itemDeleteBtn;
					break;
				case ITEM_FLIP_X:
					btn				= _itemFlipXBtn;
					break;
				case ITEM_FLIP_Y:
					btn				= _itemFlipYBtn;
					break;
				case ITEM_TEXT:
					btn				= _itemTextBtn;
					break;
				case ITEM_DUPLICATE:
					btn				= _itemDuplicateBtn;
					break;
			}

			if(btn)
			{
				btn.gameObject.SetActive(true);
				Vector3 pos			= btn.position;
				// Sets world x, not local x; y and z keep their current values.
				pos.x				= posXList[num];
				btn.position		= pos;
				num++;
			}		
		}
	}

	protected override void OnBtnHandler(SB_Button btn, string eventType)
	{
		base.OnBtnHandler(btn, eventType);

		string type				= string.Empty;

		// Only MouseUp produces a type, so other events leave it empty and the callback below is
		// not invoked.
		if(eventType == "MouseUp")
		{
			switch(btn.name)
			{
				case "item_delete_btn":
					type			= ITEM_DELETE;
					break;
				case "item_flipx_btn":
					type			= ITEM_FLIP_X;
					break;
				case "item_flipy_btn":
					type			= ITEM_FLIP_Y;
					break;
				case "item_text_btn":
					type			= ITEM_TEXT;
					break;
				case "item_duplicate_btn":
					type			= ITEM_DUPLICATE;
					break;
			}			
		}

		if(OnEditorButton != null && type.Length > 0)
			OnEditorButton(type);
	}

	public bool MouseWithinButtons()
	{
		Vector2 mousePos		= Camera.main.ScreenToWorldPoint(Input.mousePosition);

		foreach(Transform btn in _itemBtns)
		{
			float dist			= SB_Utils.GetDistance(mousePos, btn.position);

			warn("\t\t\t BTN " + btn.gameObject.name + ", dist: " + dist);

			// Distance is in world units against BTN_SIZE; hidden buttons never count even when
			// the pointer is near them.
			if(dist < BTN_SIZE && btn.gameObject.activeSelf)
				return true;
		}

		return false;
	}

	protected override void OnDestroy()
	{
		if(_itemBtns != null)
		{
			_itemBtns.Clear();
			_itemBtns				= null;
		}

		_itemDeleteBtn				= null;
		_itemFlipXBtn				= null;
		_itemFlipYBtn				= null;
		_itemTextBtn				= null;
		_itemDuplicateBtn			= null;

		OnEditorButton				= null;

		base.OnDestroy();
	}
}
