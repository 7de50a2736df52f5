/*
 * Base for story creator scenes that opens a "Session" timed event once, using a static flag
 * shared by every scene built on it. The event is closed and the flag reset when LoadScene targets
 * any scene outside the story creator list. Moving between story creator scenes keeps a single
 * session open.
 */
using ValnoNor.Scenes;
using ValnoNor.Data;

namespace ValnoNor.MelmeVio.Games.StoryCreator
{
	public class StoryCreatorTrackingBase : SB_GameScene
	{
        /// <summary>
        /// Static, so it outlives each scene and stops every later story creator scene from
        /// starting the session again.
        /// </summary>
        public static bool STORY_CREATOR_TIMED_EVENT_STARTED = false;

        protected override void Start()
        {
            base.Start();

            if (!STORY_CREATOR_TIMED_EVENT_STARTED)
            {
                warn("---> STARTING STORY_CREATOR_TIMED_EVENT_STARTED");
                TimedSceneEvent(true);
                STORY_CREATOR_TIMED_EVENT_STARTED = true;
            }
        }

        protected virtual void TimedSceneEvent(bool hasStarted)
        {
            LogSceneEvent("Session", null, hasStarted);
        }

        /// <summary>
        /// Closes the session only for destinations outside the eight listed story creator scenes,
        /// then always defers to the base load.
        /// </summary>
        public override void LoadScene(string nextSceneToLoad, KeyValueObject nextSceneConfig = null, bool immediate = false)
        {
            // Stop any attempts from the editor to flush game data
            if (nextSceneToLoad != "StoryCreator_PickStoryMenu" && nextSceneToLoad != "StoryCreator_PickPageMenu"
                && nextSceneToLoad != "StoryCreator_PageLayoutMenu" && nextSceneToLoad != "StoryCreator_Editor"
                && nextSceneToLoad != "StoryCreator_AssetMenu" && nextSceneToLoad != "StoryCreator_AssetMenuCarousel"
                && nextSceneToLoad != "StoryCreator_AssetList" && nextSceneToLoad != "StoryCreator_SoundAssetList")
            {
                warn("---> ENDING STORY_CREATOR_TIMED_EVENT_STARTED");
                TimedSceneEvent(false);
                STORY_CREATOR_TIMED_EVENT_STARTED = false;
            }

            base.LoadScene(nextSceneToLoad, nextSceneConfig, immediate);
        }
	}
}
