/*
 * Covers the splash slides, scene loading through EmptyLoader with a config object, reuse of one
 * SB_SceneLoader, unknown scene names and the back-button trail in SB_SceneHistory. Results are
 * read from the splash Animator state, SB_Globals.nextSceneName, the static scene config and the
 * harness log.
 */
using Host;
using UnityEngine;
using ValnoNor;
using ValnoNor.Base;
using ValnoNor.Data;
using ValnoNor.History;
using ValnoNor.Loaders;
using ValnoNor.Scenes;
using Xunit;

namespace Tests
{
	public class ShellTests : HostTest
	{
		[Fact]
		public void SplashTapsAdvanceTheSlidesThenAskForTheTitleMenuWithFirstSet()
		{
			Load("Splash");
			Animator animator = Scene<Animator>();
			Assert.Equal("Slide1", animator.currentState);

			Run("tap .", "wait 0.2");
			Assert.Equal("Slide2", animator.currentState);
			Run("tap .", "wait 0.2");
			Assert.Equal("Slide3", animator.currentState);
			Assert.Equal("Splash", Engine.LoadedScene);

			Run("tap .", "wait 0.5");
			Assert.Equal("TitleMenu", SB_Globals.nextSceneName);
			// The splash hands first=true to the title menu through the shared scene config.
			Assert.Equal(true, SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("first"));
			Assert.Equal("TitleMenu", Engine.LoadedScene);
		}

		[Fact]
		public void LoadSceneGoesThroughTheEmptyLoaderWithItsConfig()
		{
			Load("Splash");
			KeyValueObject config = new KeyValueObject();
			config.SetKeyValue("name", "from splash");
			Scene<SB_SplashScene>().LoadScene("Help", config);
			Engine.Run(0.5f);
			Assert.Equal("Help", Engine.LoadedScene);
			string log = Output.ToString();
			// A lower bound of 0 demands that the EmptyLoader line exist and come no later than
			// the Help line.
			Assert.InRange(log.IndexOf("Loaded scene EmptyLoader"), 0, log.IndexOf("Loaded scene Help"));
			Assert.Equal("from splash", SB_BaseScene.SCENE_CONFIG_OBJECT.GetValue("name"));
		}

		[Fact]
		public void ALoaderThatHasLoadedALevelLoadsTheNextOneItIsAsked()
		{
			Load("Splash");
			SB_SceneLoader loader = ScriptableObject.CreateInstance<SB_SceneLoader>();
			loader.loadLevel("Help");
			Engine.Run(0.5f);
			// The same loader is asked again after its first load has finished, and it must still
			// load the new level.
			loader.loadLevel("Splash");
			Engine.Run(0.5f);
			Assert.Equal("Splash", Engine.LoadedScene);
		}

		[Fact]
		public void AnUnknownSceneIsLoggedAndNothingLoads()
		{
			Load("Splash");
			Scene<SB_SplashScene>().LoadScene("Nowhere");
			Engine.Run(0.5f);
			// The loader scene stays loaded, and the log names the missing level.
			Assert.Equal("EmptyLoader", Engine.LoadedScene);
			Assert.Contains("Level 'Nowhere' (-1) couldn't be loaded", Output.ToString());
		}

		[Fact]
		public void TheBackButtonReturnsAlongTheTrailAndARevisitTrimsIt()
		{
			Load("Splash");
			Scene<SB_SplashScene>().LoadScene("Help");
			Engine.Run(1f);
			Assert.Equal(" > Splash > Help", SB_SceneHistory.instance.ToString());

			Run("tap UIControls/ui_back_btn", "wait 1");
			Assert.Equal("Splash", Engine.LoadedScene);
			Assert.Equal(" > Splash", SB_SceneHistory.instance.ToString());

			// Adding a scene already on the trail cuts the trail back to it: Help, MoreInfo, Help
			// leave " > Splash > Help" rather than five entries.
			SB_SceneHistory.instance.AddScene("Help");
			SB_SceneHistory.instance.AddScene("MoreInfo");
			SB_SceneHistory.instance.AddScene("Help");
			Assert.Equal(" > Splash > Help", SB_SceneHistory.instance.ToString());
		}
	}
}
