/*
 * Locks an assessments section behind a password and stores the unlocked flag in Save.
 * ToggleClicked is reached through the ClickPasser event. While the typed text is wrong and
 * nothing is saved, it hides the selection layout, shows the password layout and focuses the
 * input. When editing ends, OnEndEdit restores the selection layout and then either unlocks or
 * shows a pulsing error. At Start, InitUnlockAssessments copies the saved flag to the toggle and
 * to the assessments layout.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Ninja
{
    public class AssessmentUnlockManager : MonoBehaviour
    {

        /// <summary>
        /// Compared against the input text as an exact, case-sensitive string match.
        /// </summary>
        private readonly string PASSWORD = "unlockAssessments";

        public Toggle unlockToggle;

        public ClickPasser unlockClick;
        public GameObject selectionLayout;

        public GameObject passwordLayout;
        public TMP_InputField passwordInput;

        public TextMeshProUGUI errorMessage;
        public Animator errorAnimator;

        /// <summary>
        /// Reads passwordInput.text on every access, so it reflects whatever is typed at that
        /// moment.
        /// </summary>
        public bool isPasswordCorrect
        {
            get { return PASSWORD == passwordInput.text; }
        }
        void Start()
        {
            // If unlockClick is unassigned, ToggleClicked is never subscribed and the password
            // prompt never appears.
            if (unlockClick != null)
            {
                unlockClick.onClick += ToggleClicked;
            }
            InitUnlockAssessments();
        }

        public void InitUnlockAssessments()
        {
            bool unlock = Save.unlockAssessments;
            unlockToggle.isOn = unlock;
            // The toggle is usable only once unlocked, whether from the saved flag here or from a
            // correct password in OnEndEdit.
            unlockToggle.interactable = unlock;
            Game.Instance.uiManager.assessmentsLayout.SetActive(unlock);
        }


        public void ToggleClicked()
        {
            // The prompt is shown only when both checks fail; a saved unlock or correct text
            // already in the input skips it.
            if (!isPasswordCorrect && !Save.unlockAssessments)
            {
                selectionLayout.SetActive(false);
                passwordLayout.SetActive(true);
                passwordInput.Select();
            }
        }

        public void UnlockAssessments(bool unlock)
        {
            Game.Instance.uiManager.assessmentsLayout.SetActive(unlock);
            Save.unlockAssessments = unlock;
        }

        /// <summary>
        /// The text argument is not used. Both layouts are swapped back before the password is
        /// checked, whatever the outcome.
        /// </summary>
        public void OnEndEdit(string text)
        {
            selectionLayout.SetActive(true);
            passwordLayout.SetActive(false);
            if (isPasswordCorrect)
            {
                unlockToggle.interactable = true;
                unlockToggle.isOn = true;
                UnlockAssessments(true);
                errorMessage.text = string.Empty;
            }
            else
            {
                errorMessage.text = "Incorrect Password";
                errorAnimator.SetTrigger("pulse1");
            }
        }
    }
}
