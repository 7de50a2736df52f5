/*
 * Parental gate that asks for the answer to a random multiplication or division, replacing the
 * base class's missing-digit addition or subtraction. Start reads the popup data first.
 * "ParentsArea" skips the warning step and uses the parents wording. Otherwise a stored preference
 * decides whether step 1, a warning, comes before step 2, the sum. Digits build a typed answer,
 * and the tick button checks it using the base class's try limit and its success and failure
 * events.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Controls;
using ValnoNor.Base;
using ValnoNor.Popups;
using ValnoNor.Utils;

public class MelmeVioGatingPopup : SB_GatingPopup
{
	public static string KEY_SHOW_WARNING = "Gating_ShowWarning";

	private const int OP_DIVIDE = 0;
	private const int OP_MULTIPLY = 1;

	private bool _showShopGate = true;

	private Text _step1Text;
	private Text _step2Text;

	public MelmeVioGatingPopup() : base()
	{

	}

	protected override void Start()
	{
		// This must run before base.Start, because that Start calls the overridden FindTextFields,
		// which reads _showShopGate to choose the step 2 wording.
		if( vo.data != null )
		{
			string val = vo.data as string;
			if( val == "ParentsArea" )
			{
				_showShopGate = false;	
			}
		}

		// Both holders point at step2, so the base lookups of question, input_sum and
		// input_buttons find the copies inside it instead of defaulting to panel.
		_sumTransformHolder = transform.Find("panel/step2");
		_numbersTransformHolder = transform.Find("panel/step2");

		base.Start();

		if( !_showShopGate )
		{
			ShowStep(2);
		}
		else
		{
			if( ShowWarning() )
			{
				ShowStep(1);
			}
			else
			{
				ShowStep(2);
			}
		}
	}

	protected override void FindTextFields()
	{
		base.FindTextFields();

		_step1Text = transform.Find("panel/step1/text/body").GetComponent<Text>();
		_step1Text.text = SB_Utils.SanitizeString( SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/step1/text", "body", "id") );

		_step2Text = transform.Find("panel/step2/text/body").GetComponent<Text>();

		if( _showShopGate )
		{
			_step2Text.text = SB_Utils.SanitizeString( SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/step2/text", "body", "id") );
		}
		else
		{
			_step2Text.text = SB_Utils.SanitizeString( SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/step2/text", "body_parents", "id") );
		}
		
	}

	protected override void Init()
	{
		base.Init();

		PositionLabels( new Vector3(0, -2, 1) );
	}

	/////////////////////////////////////////
	/// STEPS
	/////////////////////////////////////////
	private void ShowStep(int i)
	{
		transform.Find("panel/step1").gameObject.SetActive(false);
		transform.Find("panel/step2").gameObject.SetActive(false);
		transform.Find("panel/step" + i).gameObject.SetActive(true);
	}

	/////////////////////////////////////////
	/// SUM LOGIC
	/////////////////////////////////////////
	private void ShowOperator(int i)
	{
		transform.Find("panel/step2/question/operator/divide").gameObject.SetActive(false);
		transform.Find("panel/step2/question/operator/multiply").gameObject.SetActive(false);

		string id = "divide";
		if( i == OP_MULTIPLY ) id = "multiply";

		transform.Find("panel/step2/question/operator/"+id).gameObject.SetActive(true);
	}
	
	protected override void CreateSum()
	{
		_operation = UnityEngine.Random.Range(0, 2);
		
		if( _operation == OP_DIVIDE )
		{
			ShowOperator(OP_DIVIDE);

			// do division ... eg: 12/4 = 3
			// we only want to return answers from 3-6, so work out the divisors first.

			ArrayList divisors = new ArrayList();
			divisors.Add(3);
			divisors.Add(4);
			divisors.Add(6);

			// The int max is exclusive, so Count gives any of the three divisors.
			int randomDivisorIndex = UnityEngine.Random.Range( 0, divisors.Count );

			_sum = (int)divisors[randomDivisorIndex]; // eg: 3

			// The divisor is 3 or 4, so dividends run from 9 (3x3) to 24 (4x6), e.g. 24 / 4 = 6,
			// and the answer is always 3, 4 or 6.
			_num2 = UnityEngine.Random.Range(3, 5); // eg: 4

			_num1 = _num2 * _sum; // eg: 12

			MonoBehaviour.print(_num1 +" / "+ _num2 +" = "+ _sum);

			_num1Text.text = _num1.ToString();
			_num2Text.text = _num2.ToString();
		}
		else
		{
			ShowOperator(OP_MULTIPLY);
			// do multiplication ... eg: 3x4 = 12

			_num1 = UnityEngine.Random.Range(3, 6);

			_num2 = UnityEngine.Random.Range(3, 6);

			_sum = _num1 * _num2;

			_num1Text.text = _num1.ToString();
			_num2Text.text = _num2.ToString();
		}

		_inputSumText.text = "?";

	}

	override protected void numberChosen(string num)
	{
		warn(num);
		// This replaces the base behaviour. The first digit clears the "?" placeholder, later
		// digits append up to two characters, and nothing is checked until tick_btn is pressed.
		if( _inputSumText.text.IndexOf("?") > -1 )
		{
			_inputSumText.text = string.Empty;
		}
		
		if( _inputSumText.text.Length < 2 ) _inputSumText.text += num;
	}
	
	override protected void ValidateSum()
	{
		if( _inputSumText.text.Length < 1 || _inputSumText.text == "?" )
		{
			return;
		}
		
		if( int.Parse(_inputSumText.text) == _sum )
		{
			warn("CORRECT!");
			Success(true);
		}
		else
		{
			
			// A wrong answer counts a try. On the third the popup closes without raising the
			// failed event; before that, a new sum replaces the old one and then the failure is
			// reported.
			_numTries++;
			if (_numTries >= MAX_NUM_TRIES)
			{
				OptionChosen(OPTION_CLOSE);
				PlayOutro ("Outro");
				return;
			}
			
			CreateSum();

			Success(false);
		}
	}
	
	private void DoDelete()
	{
		// Deleting the only digit of "7" leaves an empty string, so the placeholder returns.
		// Pressing delete on "?" removes it and restores it at once.
		if( _inputSumText.text.Length > 0 )
		{
			_inputSumText.text = _inputSumText.text.Substring(0, _inputSumText.text.Length - 1);
		}

		if( _inputSumText.text.Length == 0 )
		{
			_inputSumText.text = "?";
		}
	}

	#region CALLBACK METHODS
	override protected void OnBtnHandler(SB_Button btn, string eventType)
	{
		// The base handler turns input_0 to input_9 presses into numberChosen calls, which reach
		// the override above.
		base.OnBtnHandler(btn, eventType);

		if( eventType == SB_Button.BUTTON_UP )
		{
			switch( btn.name )
			{
				case "step1_tick_btn":
				// Storing 0 makes ShowWarning return false on later openings, so step 1 is skipped
				// from then on.
				PlayerPrefs.SetInt(KEY_SHOW_WARNING, 0);
					ShowStep(2);
					break;
				
				case "tick_btn":
					ValidateSum();
					break;
				
				case "delete_btn":
					DoDelete();
					break;
			}
		}
	}

	#endregion

	private bool ShowWarning()
	{
		int showWarning = PlayerPrefs.GetInt(KEY_SHOW_WARNING, 1);
		
		if( showWarning == 1 )
		{
			return true;
		}
		
		return false;
	}

	protected override void OnDestroy()
	{
		// delete the text renders
		_step1Text = null;
		_step2Text = null;

		base.OnDestroy();
	}
}
