/*
 * A view whose animation states are Intro and Outro, set before the base start runs. When the
 * intro completes, it plays Outro.
 */
using System.Collections.Generic;
using UnityEngine;
using ValnoNor.Utils;
using ValnoNor.Sound;
using ValnoNor.Base;

namespace ValnoNor.Games.Common
{
	public class Intro : SB_BaseView
	{
		public Intro()
		{
		}

		protected override void Start ()
		{
			_animationStates = new List<string> (new string[]{"Intro", "Outro"});
			base.Start ();
		}

		protected override void UpdateIntroComplete ()
		{
			PlayOutro("Outro");
		}
	}
}
