/*
 * Starts scene loads and reports additive-load progress through two events. A full load records
 * the target scene and its config in shared statics, then loads the scene named EmptyLoader. An
 * additive load starts an async operation that CheckProgress inspects. _isLoadingLevel blocks new
 * loads until CheckProgress sees the additive operation finish.
 */
using UnityEngine;
using ValnoNor.Base;
using ValnoNor.Data;

namespace ValnoNor.Loaders
{
	public class SB_SceneLoader : ScriptableObject
	{
		public delegate void LoadingCompleteDelegate(SB_SceneLoader loader, string eventType);
		public event LoadingCompleteDelegate OnLoadingComplete;

		public delegate void LoadingProgressDelegate(SB_SceneLoader loader, string eventType);
		public event LoadingProgressDelegate OnLoadingProgress;

		public const string LOADER_PROGRESS = "loaderProgress";
		public const string LOADER_COMPLETE = "loaderComplete";

		private AsyncOperation _asyncOperation;
		private bool _isLoadingLevel;

		public void loadLevel(string levelId, KeyValueObject sceneConfig = null)
		{
            // Calls are ignored while an additive load runs. A full load is handed to the engine
            // at once, so it clears the flag again.
            if(_isLoadingLevel){
                return;
            }

			_isLoadingLevel = true;

            // These are stored before the load, and a null config overwrites any previous one.
            SB_BaseScene.SCENE_CONFIG_OBJECT = sceneConfig;
            SB_Globals.nextSceneName = levelId;
            Debug.Log("[SB_SceneLoader] Application.LoadLevelAsync: " + levelId);
            Application.LoadLevel("EmptyLoader");
            _isLoadingLevel = false;
		}

		public void loadLevelAdditive(string levelId)
		{
		    if (_isLoadingLevel)
		    {
		        return;
		    }

			_isLoadingLevel = true;

			Debug.Log("[SB_SceneLoader] Application.LoadLevelAdditiveAsync: " + levelId);
			_asyncOperation = Application.LoadLevelAdditiveAsync(levelId);
			// Progress is checked only once here. The caller has to keep calling CheckProgress,
			// because only it clears _isLoadingLevel and raises OnLoadingComplete.
			CheckProgress();
		}

		public float getProgress(){
			if(_asyncOperation == null) return 0f;
			return _asyncOperation.progress;
		}

		public float getProgressPercentage(){
			if(_asyncOperation == null) return 0f;
			// The result is rounded to a whole percent: progress 0.456 gives 46.
			return Mathf.Round(_asyncOperation.progress*100);
		}

		public void CheckProgress(){
			// Each call raises at most one event: complete if the operation is done, progress
			// otherwise. With no operation, it only logs.
			Debug.Log("[SB_SceneLoader] CheckProgress " + getProgressPercentage() + "%");
			if(_asyncOperation != null){
				if(_asyncOperation.isDone)
                {
					_isLoadingLevel = false;

					if(OnLoadingComplete != null){
						OnLoadingComplete(this, LOADER_COMPLETE);
					}
				}
                else
                {
					if(OnLoadingProgress != null){
						OnLoadingProgress(this, LOADER_PROGRESS);
					}
				}
			}
		}

		public void OnDestroy(){
			_asyncOperation = null;
			OnLoadingComplete = null;
			OnLoadingProgress = null;
		}
	}
}
