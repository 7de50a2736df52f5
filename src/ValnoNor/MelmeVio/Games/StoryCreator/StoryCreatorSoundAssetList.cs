/*
 * Lists sound assets in a swipe menu, with unlocked sounds first, then locked ones, and a shop
 * promo tile at the end. Tapping an unlocked sound highlights it, shows the tick button and
 * previews the sound. Pressing tick sends the chosen asset to the editor scene. `_selectedItem`,
 * `_selectedAsset` and `_audioSource` are shared between the tap handler, the preview coroutine
 * and OnDestroy. A preview plays only if its sound is still the selected one when the download
 * ends.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

using ValnoNor.Scenes;
using ValnoNor.Sound;
using ValnoNor.Data;
using ValnoNor.Controls;
using ValnoNor.Utils;
using ValnoNor.User;
using ValnoNor.UI.SwipeMenu;

namespace ValnoNor.MelmeVio.Games.StoryCreator
{
	/// <summary>
	/// StoryCreator SoundAssetList
	/// </summary>
    public class StoryCreatorSoundAssetList : StoryCreatorAssetList
	{
        #region Variables

        /// <summary>
        /// The selected asset.
        /// </summary>
        private MelmeVioPackAsset _selectedAsset;

        /// <summary>
        /// The audio source.
        /// </summary>
        private AudioSource _audioSource;

        /// <summary>
        /// The highlighted tile, kept so its colour can be restored when another sound is picked.
        /// </summary>
        private MelmeVioSoundSwipeMenuItem _selectedItem;

        #endregion

        #region Constructors

        #endregion

        #region Base Overrides

        protected override void Init()
		{
			// Set the label
			Text titleLabel = this.transform.Find ("title/label").GetComponent<Text>();
			string titleText = SB_Utils.GetNodeValueFromConfigXML (SB_Globals.COPY_XML_ROOT + @"/story_creator/asset_menu/text", "title_sound_assets", "id");
			titleLabel.text = SB_Utils.SanitizeString (titleText);

			AddListeners();
		}


        /// <summary>
        /// Does a stable split into unlocked and locked assets, so order within each group is kept:
        /// A(locked), B, C(locked), D becomes B, D, A, C. A shop promo tile is then added as the
        /// last item.
        /// </summary>
        protected override void OnAssetsLoaded(List<MelmeVioPackAsset> contentList)
        {
            // Split up the lists
            ArrayList available = new ArrayList();
            ArrayList locked = new ArrayList();
            for (int i = 0; i < contentList.Count; i++)
            {
                MelmeVioPackAsset asset = contentList[i];
                Debug.LogError("LOADED " + asset.id);
                if (asset.locked)
                {
                    locked.Add(asset);
                }
                else
                {
                    available.Add(asset);
                }
            }

            // Combine them together in the right order
            ArrayList combinedLists = new ArrayList();
            for (int i = 0; i < available.Count; i++)
            {
                combinedLists.Add(available[i]);
            }

            for (int i = 0; i < locked.Count; i++)
            {
                combinedLists.Add(locked[i]);
            }

            // Now create the menu items
            ArrayList itemArray = new ArrayList();
            for (int i = 0; i < combinedLists.Count; i++)
            {
                MelmeVioPackAsset asset = (MelmeVioPackAsset)combinedLists[i];

                GameObject swipeMenuItemObj = (GameObject)Instantiate(this.transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
                MelmeVioSoundSwipeMenuItem melmevioSwipeItem = swipeMenuItemObj.GetComponent<MelmeVioSoundSwipeMenuItem>();
                melmevioSwipeItem.SetMelmeVioItem(asset);

                itemArray.Add(melmevioSwipeItem);
            }

            // The 5 by 3 grid is set here, just before it is used by AddPageSet.
            _grid = new Vector2(5, 3);
            
            GameObject promoObj = (GameObject)Instantiate(this.transform.Find("SwipeMenu/SwipeMenuItem").gameObject);
            MelmeVioSoundSwipeMenuItem promoItem = promoObj.GetComponent<MelmeVioSoundSwipeMenuItem>();
            promoItem.MakeShopPromo();
            itemArray.Add(promoItem);

            _menu.AddPageSet(itemArray, _grid, _gap, -1);
            // Returns to the first page after the items are added.
            _menu.ResetToPage(0);
            _menu.DoInitialAnim();
        }

        #endregion

        #region MENU ITEM CLICK

        /// <summary>
        /// Shop tiles open the shop gating. Locked sounds fall through and do nothing.
        /// </summary>
        protected override void MenuItemSelected(SwipeMenuItem item)
		{
            MelmeVioSoundSwipeMenuItem soundItem = (MelmeVioSoundSwipeMenuItem)item;

            if (soundItem.shopLink)
            {
                LogButtonEvent("ShopButton");

                ShowShopGating();
            }
            else if(!soundItem.assetData.locked)
			{
                // Restores the previous tile to the unselected colour before the new tile gets the
                // selected colour, so only one tile looks selected.
                if(_selectedItem != null)
                    _selectedItem.SetItemColour(new Color(42.0f / 255.0f, 169.0f / 255.0f, 225.0f / 255.0f, 1.0f));

                _selectedItem = soundItem;
                _selectedItem.SetItemColour(new Color(26.0f / 255.0f, 135.0f / 255.0f, 173.0f / 255.0f, 1.0f));

                _selectedAsset = soundItem.assetData;
                // The tick button is revealed only once a sound is chosen, which makes sure
                // `_selectedAsset` is set when SoundSelected runs.
                GameObject tickObj = this.transform.Find("tick_btn").gameObject;

                tickObj.SetActive(true);

                // Stops the current preview before starting the next download, so two previews
                // never overlap on the channel.
                StopSoundEffect();
                StartCoroutine(LoadAudioClip(_selectedAsset.FileName));

                LogButtonEvent("SoundPreview", new Dictionary<string, string> { { "Sound", soundItem.assetData.id } });
            }
		}

		/// <summary>
		/// Stops the channel and forgets it. When no preview has played, the null check means it
		/// only clears the field.
		/// </summary>
		public void StopSoundEffect()
		{
			if(_audioSource!=null)
				_audioSource.Stop();

			_audioSource = null;
		}

		/// <summary>
		/// Waits for the WWW download, then plays the clip on the shared game B channel. The
		/// channel is fetched again for each clip. A failed download, or one for a sound that is
		/// no longer the chosen one, plays nothing; the download is released either way.
		/// </summary>
		IEnumerator LoadAudioClip(string filePath, bool stream = false, bool loop = false, AudioType audioType = AudioType.MPEG)
		{
            warn("LoadAudioClip "+filePath);
			WWW www = new WWW(filePath);
			yield return www;
            warn("about to play audio clip " + filePath);
            // The filename comparison drops stale downloads: if sound A is tapped and then sound B
            // before A loads, A's path no longer matches and A stays silent.
            if (www.error == null && filePath == _selectedAsset.FileName)
            {
                _audioSource = SB_SoundManager.instance.GetSoundChannel(SB_Globals.CH_GAME_B);
                // Loads a 2D clip, and with the defaults it is neither streamed nor looped and is
                // decoded as MPEG.
                _audioSource.clip = www.GetAudioClip(false,stream,audioType);
                _audioSource.loop = loop;
                _audioSource.Play();

                warn("_audioSource.clip: " + _audioSource.clip.length);
            }

			www.Dispose();

			www = null;
		}

		#endregion

		#region Base Overrides

		protected override void OnBtnHandler(SB_Button btn, string eventType)
		{
			// Let backbutton be handled in the base
			base.OnBtnHandler (btn,eventType);

            string eventName = string.Empty;
			
			
			// Only a mouse-up on the tick button acts here, after the base has had the event.
			if (eventType ==  SB_ButtonEvents.BUTTON_MOUSEUP)
			{
                if (btn.name == "tick_btn")
                {
                    SoundSelected();
                }
			}
		}

        #endregion
        
        #region Handle Asset Selection

        /// <summary>
        /// Disables the menu and removes listeners before the outro, so no new selection can
        /// replace the asset being passed under "AssetData".
        /// </summary>
        private void SoundSelected()
        {
            LogButtonEvent("SoundSelected", new Dictionary<string, string> { { "Sound", _selectedAsset.id } });

            _menu.enabled = false;
            RemoveListeners();

            KeyValueObject config = new KeyValueObject();
            config.SetKeyValue("AssetData", _selectedAsset);
            PlayOutroAndLoad("StoryCreator_Editor", "Outro", config);
        }

        #endregion
        
        #region Destroy

        /// <summary>
        /// Stops any preview so the clip does not keep playing on the shared channel after this
        /// scene is gone.
        /// </summary>
        protected void OnDestroy()
        {
            StopSoundEffect();

            _selectedAsset = null;
            _audioSource = null;
            _selectedItem = null;
            
            base.OnDestroy();
        }
        #endregion
    }
}
