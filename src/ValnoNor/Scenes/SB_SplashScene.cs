/*
 * Drives two menu scenes built on SB_BaseScene. The splash scene steps through three animated
 * slides, one per mouse release, then loads TitleMenu with a "first" flag that the title menu
 * reads as a first load. The help scene shows one help page at a time from a fixed table of title
 * keys and prefab paths. Its prev and next buttons cycle through that table in either direction
 * with wrap-around, and only the current page instance is kept alive under the help_holder node.
 */
using UnityEngine;
using System.Collections.Generic;

using ValnoNor.Base;
using ValnoNor.Controls;
using ValnoNor.Data;
using ValnoNor.Utils;

namespace ValnoNor.Scenes
{
    public class SB_SplashScene : SB_BaseScene
    {
        //---------------------------------//

        private int _currentSlide=1;

        //---------------------------------//

        protected override void Start()
        {
            // Assigned before base.Start() is called, so the list already holds these five state
            // names whenever base start-up reads it.
            _animationStates = new List<string>(new string[] { "Intro", "Outro", "Slide1", "Slide2", "Slide3" });

            base.Start();

            _animationController.PlayAnimation("Slide1", -1);
        }

        protected override void Update()
        {
            base.Update();

            if (Input.GetMouseButtonUp(0))
            {
                ShowNextSlide();
            }
        }

        public void ShowNextSlide()
        {
            _currentSlide++;

            // Releases take the counter to 2, then 3, then 4; at 4 the three slides are done, so
            // the scene changes instead of asking for a "Slide4" animation.
            if (_currentSlide > 3)
            {
                // TitleMenuScene.Start only checks that "first" has a non-null value; when it
                // does, it skips its direct jump to the ready menu and lets the intro sequence
                // run.
                KeyValueObject configObject = new KeyValueObject();
                configObject.SetKeyValue("first", true);
                LoadScene("TitleMenu", configObject);

            }
            else
                _animationController.PlayAnimation("Slide" + _currentSlide, -1);
        }
    }

    //---------------------------------//

    public class SB_HelpScene : SB_BaseScene
    {
        /// <summary>
        /// Each row holds a copy key suffix and a Resources path, and row order is the paging
        /// order. Rows 0 to 4 share the difficulty help prefab, while row 5 uses the controls help
        /// prefab.
        /// </summary>
        public static string[,] HELP_PREFABS = new string[6, 2] {{"tour",        "Prefabs/Help/Prefabs/SB_DifficultyHelp_Prefab"},
                                                                 {"difficulty1", "Prefabs/Help/Prefabs/SB_DifficultyHelp_Prefab"}, 
                                                                 {"difficulty2", "Prefabs/Help/Prefabs/SB_DifficultyHelp_Prefab"}, 
                                                                 {"difficulty3", "Prefabs/Help/Prefabs/SB_DifficultyHelp_Prefab"},
                                                                 {"difficulty4", "Prefabs/Help/Prefabs/SB_DifficultyHelp_Prefab"},
                                                                 {"game_controls",  "Prefabs/Help/Prefabs/SB_ControlsHelp_Prefab"}};

        /// <summary>
        /// Set to -1 so the first ShowNextHelp, called from Init, lands on row 0.
        /// </summary>
        private int _helpIndex=-1;

        private GameObject _currentHelp;

        private SB_TextField _titleText;

        protected override void Start()
        {
            base.Start();

            _uiControls.ShowButtons(new List<string>(new string[] { "ui_back_btn" }));

            _titleText = transform.Find("text/title").GetComponent<SB_TextField>();

            // Random.Range with int arguments excludes the upper bound, so randInt is 1 to 7 and
            // the sprite name runs from bugbies_01 to bugbies_07.
            int randInt = 1 + UnityEngine.Random.Range(0, 7);

            tk2dBaseSprite bsprite = transform.Find("bugbies").GetComponent <tk2dBaseSprite>();
            bsprite.SetSprite("bugbies_0" + randInt);
        }

        protected override void Init()
        {
            ShowNextHelp();
        }

        private void ShowNextHelp()
        {
            _helpIndex++;

            // Wraps past the last row: with the six-row table, index 6 becomes 0.
            if (_helpIndex >= HELP_PREFABS.GetLength(0))
            {
                _helpIndex = 0;
            }

            CreateHelpPrefab();

        }

        private void ShowPreviousHelp()
        {
            _helpIndex --;

            if (_helpIndex < 0)
            {
                // Wraps backward from 0 to the last row, which is 5 for the six-row table.
                _helpIndex = HELP_PREFABS.GetLength(0) - 1;
            }

            CreateHelpPrefab();
        }

        private void CreateHelpPrefab()
        {
            string titleKey = HELP_PREFABS[_helpIndex, 0];
            string prefabPath = HELP_PREFABS[_helpIndex, 1];

            // The copy key is the row's first column with a title_ prefix, so row 0 reads
            // title_tour.
            _titleText.text = SB_Utils.GetNodeValueFromConfigXML("config/copy/help/text", "title_" + titleKey);

            GameObject helpLayer = transform.Find("help_holder").gameObject;

            // Only one help page exists at a time; the previous instance is destroyed before the
            // new one is created.
            if (_currentHelp != null)
            {
                Destroy(_currentHelp);
                _currentHelp = null;
            }

            GameObject prefab = (GameObject)Resources.Load(prefabPath, typeof(GameObject));

            _currentHelp = (GameObject)GameObject.Instantiate(prefab, helpLayer.transform.position, Quaternion.identity);
            // Parented to the holder and given the holder's local scale, so the page is positioned
            // and sized with the holder.
            _currentHelp.transform.parent = helpLayer.transform;
            _currentHelp.transform.localScale = helpLayer.transform.localScale;

            // The prefab's own background and close button are hidden; navigation here goes
            // through the scene's prev, next and back buttons.
            _currentHelp.transform.Find("bg_trans_60pc").gameObject.SetActive(false);
            _currentHelp.transform.Find("panel/close_btn").gameObject.SetActive(false);

            ValnoNor.Games.Common.Help helpScript = _currentHelp.GetComponent<ValnoNor.Games.Common.Help>();
            helpScript.skipIntro = true;
        }

        protected override void OnBtnHandler(SB_Button btn, string eventType)
        {
            base.OnBtnHandler(btn, eventType);

            if (eventType == "MouseUp")
            {
                switch (btn.name)
                {
                    case "prev_btn":
                        ShowPreviousHelp();

                        break;
                    case "next_btn":
                        ShowNextHelp();
                        break;
                }
            }
        }

        protected override void OnDestroy()
        {
            // Drops references before base teardown; the help instance is a descendant of this
            // scene's transform through help_holder.
            _currentHelp = null;
            _titleText = null;

            base.OnDestroy();
        }

    }
}
