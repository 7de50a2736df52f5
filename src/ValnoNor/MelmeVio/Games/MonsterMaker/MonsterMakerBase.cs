/*
 * Base scene that keeps one timed "Session" event open across the monster maker scenes. The static
 * flag outlives scene loads, so Start opens the session only once, and LoadScene closes it only
 * when leaving for a scene outside the three listed.
 */
using ValnoNor.Utils;
using ValnoNor.Scenes;
using UnityEngine;
using ValnoNor.Controls;
using ValnoNor.CALVOZO;
using ValnoNor.Data;
using ValnoNor.MelmeVio;

namespace ValnoNor.MelmeVio.Games.MonsterMaker
{
		public class MonsterMakerBase : SB_GameScene
		{
		public static bool  MONTSTER_MAKER_TIMED_EVENT_STARTED = false;
		public MonsterMakerBase () : base() {}
			
		protected override void Start(){
			
			
			base.Start();
			
			
			if(!MONTSTER_MAKER_TIMED_EVENT_STARTED)
			{	
				warn("---> STARTING MONTSTER_MAKER_TIMED_EVENT_STARTED");
				TimedSceneEvent(true);
				MONTSTER_MAKER_TIMED_EVENT_STARTED = true;
			}
			

		}	


		protected virtual void TimedSceneEvent(bool hasStarted){
			LogSceneEvent("Session", null, hasStarted);
		}
			
		
		
		// OTHER
		public override void LoadScene(string nextSceneToLoad, KeyValueObject nextSceneConfig=null,bool immediate=false){
					
			// Loading "MonsterMaker_Game" keeps the session open; any other target ends it and
			// clears the flag, so the next Start opens a new one.
			if( nextSceneToLoad != "MonsterMaker_CreationsMenu" && nextSceneToLoad != "MonsterMaker_BodyPartsMenu" && nextSceneToLoad != "MonsterMaker_Game"  )
			{
				warn("---> ENDING MONTSTER_MAKER_TIMED_EVENT_STARTED");
				TimedSceneEvent(false);
				MONTSTER_MAKER_TIMED_EVENT_STARTED = false;
			}
				
		  	base.LoadScene( nextSceneToLoad,  nextSceneConfig, immediate) ;
		}
		}
	}
