/*
 * Parental gate built around a missing-number sum. It shows num1, a "?" for num2 and the result,
 * and the player picks the missing single digit. Start finds the three text fields, and Init wires
 * the ten digit buttons, labels them from config and creates the first sum. A pick is shown at
 * once and checked 0.8 seconds later. A right answer raises OnGatingSuccess; a wrong one raises
 * OnGatingFailed with a new sum, and the third wrong answer closes the popup instead. Subclasses
 * can redirect the lookups by setting the two holder transforms before Start.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using ValnoNor.Base;

using ValnoNor.Controls;
using ValnoNor.Sound;
using ValnoNor.Utils;

namespace ValnoNor.Popups
{
	public class SB_GatingPopup : SB_BasePopup
	{
		//////////////// CONSTS ////////////////
		public const string GATING_SUCCESS = "gatingSuccess";
		public const string GATING_FAILED = "gatingFailed";

		//////////////// EVENTS AS DELEGATES ////////////////
		public delegate void GatingSuccessDelegate(SB_BasePopup popup, string eventType);
		public event GatingSuccessDelegate OnGatingSuccess;

		public delegate void GatingFailedDelegate(SB_BasePopup popup, string eventType);
		public event GatingFailedDelegate OnGatingFailed;

		//////////////// CONSTS ////////////////
		protected const int MIN_NUMBER = 5;
		protected const int MAX_NUMBER = 20;
		/// <summary>
		/// _numTries is never reset, so wrong answers add up across sums for the life of the popup.
		/// </summary>
		protected const int MAX_NUM_TRIES = 3;

		//////////////// VARIABLES ////////////////
		protected int _num1;
		protected int _num2;
		protected int _sum;
		protected int _numTries = 0;
		protected int _operation;

		protected Text _num1Text;
		protected Text _num2Text;
		protected Text _inputSumText;
		
		// NUMBERS
		private SB_Button _input1;
		private SB_Button _input2;
		private SB_Button _input3;
		private SB_Button _input4;
		private SB_Button _input5;
		private SB_Button _input6;
		private SB_Button _input7;
		private SB_Button _input8;
		private SB_Button _input9;
		private SB_Button _input0;

		protected Transform _sumTransformHolder;
		protected Transform _numbersTransformHolder;

		//////////////// CONSTRUCTOR ////////////////
		public SB_GatingPopup() : base()
		{

		}

		//////////////// INIT METHODS ////////////////
		protected override void Start()
		{
			FindTextFields();

			base.Start();
		}

		/// <summary>
		/// This is virtual so a subclass can add its own lookups. Holders that a subclass left null
		/// default to the panel child.
		/// </summary>
		protected virtual void FindTextFields()
		{
			if( _sumTransformHolder == null ) _sumTransformHolder = transform.Find("panel");
			if( _numbersTransformHolder == null ) _numbersTransformHolder = transform.Find("panel");

			_num1Text = _sumTransformHolder.Find("question/num1").GetComponent<Text>();
			_num2Text = _sumTransformHolder.Find("question/num2").GetComponent<Text>();
			_inputSumText = _sumTransformHolder.Find("input_sum").GetComponent<Text>();
		}

		protected override void Init()
		{
			base.Init();
			
            _input1 = _numbersTransformHolder.Find("input_buttons/input_1").GetComponent<SB_Button>();
			_input2 = _numbersTransformHolder.Find("input_buttons/input_2").GetComponent<SB_Button>();
			_input3 = _numbersTransformHolder.Find("input_buttons/input_3").GetComponent<SB_Button>();
			_input4 = _numbersTransformHolder.Find("input_buttons/input_4").GetComponent<SB_Button>();
			_input5 = _numbersTransformHolder.Find("input_buttons/input_5").GetComponent<SB_Button>();
			_input6 = _numbersTransformHolder.Find("input_buttons/input_6").GetComponent<SB_Button>();
			_input7 = _numbersTransformHolder.Find("input_buttons/input_7").GetComponent<SB_Button>();
			_input8 = _numbersTransformHolder.Find("input_buttons/input_8").GetComponent<SB_Button>();
			_input9 = _numbersTransformHolder.Find("input_buttons/input_9").GetComponent<SB_Button>();
			_input0 = _numbersTransformHolder.Find("input_buttons/input_0").GetComponent<SB_Button>();
			
			_input1.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/numbers/text", "1", "id" );
			_input2.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/numbers/text", "2", "id" );
			_input3.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/numbers/text", "3", "id" );
			_input4.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/numbers/text", "4", "id" );
			_input5.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/numbers/text", "5", "id" );
			_input6.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/numbers/text", "6", "id" );
			_input7.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/numbers/text", "7", "id" );
			_input8.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/numbers/text", "8", "id" );
			_input9.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/numbers/text", "9", "id" );
			_input0.label = SB_Utils.GetNodeValueFromConfigXML("config/copy/gating_popup/numbers/text", "0", "id" );

			// Labels sit at local (0, 0, 1) here; a subclass may call PositionLabels again after
			// base.Init with its own offset.
			PositionLabels( new Vector3(0, 0, 1) );

			// create the initial sum
			CreateSum();
		}

		protected void PositionLabels(Vector3 labelPosition)
		{
			// update the labels (if necessary)
			_input1.LabelGameObject.transform.localPosition = labelPosition;
			_input2.LabelGameObject.transform.localPosition = labelPosition;
			_input3.LabelGameObject.transform.localPosition = labelPosition;
			_input4.LabelGameObject.transform.localPosition = labelPosition;
			_input5.LabelGameObject.transform.localPosition = labelPosition;
			_input6.LabelGameObject.transform.localPosition = labelPosition;
			_input7.LabelGameObject.transform.localPosition = labelPosition;
			_input8.LabelGameObject.transform.localPosition = labelPosition;
			_input9.LabelGameObject.transform.localPosition = labelPosition;
			_input0.LabelGameObject.transform.localPosition = labelPosition;
		}

		#region CALLBACK METHODS
		override protected void OnBtnHandler(SB_Button btn, string eventType)
		{
			base.OnBtnHandler(btn, eventType);

			if( eventType == SB_Button.BUTTON_UP )
			{
				switch( btn.name )
				{
					case "input_1": numberChosen("1"); break;
					case "input_2": numberChosen("2"); break;
					case "input_3": numberChosen("3"); break;
					case "input_4": numberChosen("4"); break;
					case "input_5": numberChosen("5"); break;
					case "input_6": numberChosen("6"); break;
					case "input_7": numberChosen("7"); break;
					case "input_8": numberChosen("8"); break;
					case "input_9": numberChosen("9"); break;
					case "input_0": numberChosen("0"); break;
				}
			}
		}
		#endregion

		virtual protected void numberChosen(string num)
		{
			// Only one digit is taken per sum. Once num2Text holds a digit, further presses are
			// ignored until CreateSum resets it to "?". This also stops a second press during the
			// 0.8 s wait from starting another check.
			if( _num2Text.text != "?" ) return;

			_num2Text.text = num;

			StartCoroutine( WaitThenValidateSum() );
		}

		protected IEnumerator WaitThenValidateSum()
		{
			// The chosen digit stays on screen for 0.8 s before ValidateSum runs.
			yield return new WaitForSeconds( 0.8f );
			ValidateSum();
		}

		virtual protected void CreateSum()
		{
			// 0 picks addition and 1 picks subtraction, with even odds.
			_operation = UnityEngine.Random.Range(0, 2);
			if( _operation == 0 )
			{
	
				_num1 = UnityEngine.Random.Range(MIN_NUMBER, MAX_NUMBER);
				// num2 is 1 to 8, so e.g. 12 + 5 gives 17, and the result is at most 19 + 8 = 27.
				_num2 = UnityEngine.Random.Range(1, 9);
				_sum = _num1 + _num2;

				MonoBehaviour.print(_num1 +" + "+ _num2 +" = "+ _sum);
			}
			else
			{
				// we don't need any negative answers

				_num1 = UnityEngine.Random.Range(MIN_NUMBER, MAX_NUMBER);
				// The bound num1-1 is exclusive, so num2 is at most num1-2 and the answer is at
				// least 2; num1 = 5 gives num2 of 1 to 3. Larger picks are clamped to 9 so the
				// missing number stays one digit, e.g. 19 - 9 = 10.
				_num2 = UnityEngine.Random.Range(1, (_num1-1));
				
				if( _num2 > 9 ) _num2 = 9;
				
				_sum = _num1 - _num2;

				MonoBehaviour.print(_num1 +" - "+ _num2 +" = "+ _sum);
			}

			// reset the display text
			_num1Text.text = _num1.ToString();
			_num2Text.text = "?";
			// The result is shown in input_sum, and num2 is what the player fills in.
			_inputSumText.text = _sum.ToString();

		}

		#region CALLBACK METHODS
		protected void Success(bool val)
		{
			if (val)
			{
				// Handlers are optional; with none attached the result is dropped.
				if (OnGatingSuccess != null) OnGatingSuccess(this, GATING_SUCCESS);
			}
			else
			{
				if (OnGatingFailed != null) OnGatingFailed(this, GATING_FAILED);
			}
		}
		#endregion
		
		virtual protected void ValidateSum()
		{
			// The check compares text: the picked digit string against _num2, e.g. "5" against 5.
			if( _num2Text.text == _num2.ToString() )
			{
				Success(true);
			}
			else
			{
				
				_numTries++;
				// On the third wrong answer the popup closes and OnGatingFailed is not raised.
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

		#region DESTROY
		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Base teardown runs first; then event handlers and references are cleared so this
			// popup holds no references to its listeners.
			OnGatingSuccess = null;
			OnGatingFailed = null;

			_num1Text = null;
			_num2Text = null;
			_inputSumText = null;

			// delete the input text renders

			_input1 = null;
			_input2 = null;
			_input3 = null;
			_input4 = null;
			_input5 = null;
			_input6 = null;
			_input7 = null;
			_input8 = null;
			_input9 = null;
			_input0 = null;
		}
		#endregion
	}
}
