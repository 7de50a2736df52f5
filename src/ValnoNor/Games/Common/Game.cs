/*
 * A view that adds nothing to SB_BaseView; Start only runs the base start.
 */
using UnityEngine;
using ValnoNor.Data;
using ValnoNor.Utils;
using ValnoNor.Sound;
using ValnoNor.Base;

using ValnoNor.Games.Common.VO;

namespace ValnoNor.Games.Common
{
	public class Game : SB_BaseView
	{
		public Game(){
		}

		protected override void Start ()
		{
			base.Start ();
		}

	}
}
