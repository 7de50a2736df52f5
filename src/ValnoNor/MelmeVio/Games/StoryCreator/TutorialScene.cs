using UnityEngine;
using UnityEngine.UI;
using ValnoNor.User;
using ValnoNor.Utils;

namespace ValnoNor.MelmeVio.Games.StoryCreator
{
	/// <summary>
	/// The story creator's guided first comic: an overlay whose "Bubble" tells the child what to do
	/// next and whose "Hand" points at where to tap. The steps are SB_Globals.TUTORIAL_IDS in order;
	/// the current profile's tutorialNum is the step the child is on, saved with the profile. Past
	/// the last step the tutorial is over.
	/// </summary>
	public class TutorialScene : MonoBehaviour
	{
		private const string PREFAB_NAME = "Prefabs/StoryCreator/Tutorial_Prefab";
		private const string COPY_XML_PATH = "config/copy/story_creator/tutorial/text";

		private bool _showing = false;

		/// <summary>
		/// A new overlay, hidden until ShowTutorial.
		/// </summary>
		public static TutorialScene CreateTutorial()
		{
			GameObject tutorialObj = (GameObject)Instantiate(Resources.Load(PREFAB_NAME, typeof(GameObject)));
			TutorialScene tutorial = tutorialObj.GetComponent<TutorialScene>();
			tutorialObj.SetActive(false);

			return tutorial;
		}

		/// <summary>
		/// The step's place in the tutorial, or -1 for a name that is not a step.
		/// </summary>
		public static int GetTutorialNum(string tutorialId)
		{
			for (int i = 0; i < SB_Globals.TUTORIAL_IDS.GetLength(0); i++)
			{
				if (SB_Globals.TUTORIAL_IDS[i, 0] == tutorialId)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Whether the current profile is on this step.
		/// </summary>
		public static bool IsCurrentTutorial(string tutorialId)
		{
			return SB_UserProfileManager.instance.CurrentProfile.tutorialNum == GetTutorialNum(tutorialId);
		}

		/// <summary>
		/// Shows the current step's hint where the overlay has it.
		/// </summary>
		public void ShowTutorial()
		{
			int tutorialNum = SB_UserProfileManager.instance.CurrentProfile.tutorialNum;
			if (tutorialNum >= SB_Globals.TUTORIAL_IDS.GetLength(0))
			{
				return;
			}

			Text label = transform.Find("Bubble/label").GetComponent<Text>();
			label.text = SB_Utils.SanitizeString(SB_Utils.GetNodeValueFromConfigXML(COPY_XML_PATH, SB_Globals.TUTORIAL_IDS[tutorialNum, 0], "id"));

			gameObject.SetActive(true);
			_showing = true;
		}

		/// <summary>
		/// Shows the current step's hint with its bubble at tutorialPos and the hand at tapPos (world
		/// points).
		/// </summary>
		public void ShowTutorial(Vector2 tutorialPos, Vector2 tapPos)
		{
			transform.Find("Bubble").position = tutorialPos;
			transform.Find("Hand").position = tapPos;

			ShowTutorial();
		}

		public bool IsShowing()
		{
			return _showing && gameObject.activeSelf;
		}

		/// <summary>
		/// The name of the button the current step asks for ("" when it asks for none).
		/// </summary>
		public string GetTutorialButton()
		{
			int tutorialNum = SB_UserProfileManager.instance.CurrentProfile.tutorialNum;
			if (tutorialNum < 0 || tutorialNum >= SB_Globals.TUTORIAL_IDS.GetLength(0))
			{
				return string.Empty;
			}
			return SB_Globals.TUTORIAL_IDS[tutorialNum, 1];
		}

		/// <summary>
		/// The child did what the step asked: the profile moves on to the next step and the hint
		/// goes.
		/// </summary>
		public void CompleteTutorialStep()
		{
			IncrementTutorial();

			_showing = false;
			gameObject.SetActive(false);
		}

		/// <summary>
		/// The profile moves on to the next step; the hint stays up for the caller to show again.
		/// </summary>
		public void IncrementTutorial()
		{
			SB_ProfileVO profile = SB_UserProfileManager.instance.CurrentProfile;
			profile.tutorialNum++;
			SB_UserProfileManager.instance.SaveProfileData(profile);
		}
	}
}
