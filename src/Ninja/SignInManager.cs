/*
 * Drives the sign-in panel from saved credentials. InitSignInPanel shows the sign-in or signed-in
 * layout based on Save.signedIn, fills both fields from Save and updates the button label. Start
 * runs it only if it has not run yet. ClickedSignIn saves the typed alias and password, then sends
 * a login request whose response goes to UIManager.HandleLoginResponse; SignIn resends using the
 * saved values. ClickedSignOut clears the signed-in flag and auth code, redraws the panel and
 * shows a pulsing message.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Ninja
{
    public class SignInManager : MonoBehaviour
    {
        public GameObject signInLayout;
        public TMP_InputField signInName;
        public TMP_InputField signInPass;
        public TextMeshProUGUI signInError;
        public Animator signInErrorAnimator;

        public GameObject signOutLayout;
        public TextMeshProUGUI signOutStatusText;
        public Animator signOutStatusAnimator;

        public TextMeshProUGUI signInButtonText;

        /// <summary>
        /// Set by InitSignInPanel, so if other code calls it before Start, Start skips a second
        /// run.
        /// </summary>
        bool initialized;

        void Start()
        {
            if (initialized)
            {
                return;
            }
            InitSignInPanel();
        }

        public void InitSignInPanel()
        {
            string name = Save.alias;
            string password = Save.password;
            bool signedIn = Save.signedIn;

            signOutLayout.SetActive(signedIn);
            signInLayout.SetActive(signedIn == false);

            signInName.text = name;
            signInPass.text = password;
            // Written even when signed out; the sign-out layout is hidden in that case.
            signOutStatusText.text = "Signed in as " + name;
            initialized = true;
            UpdateSignInButtonText();
        }

        public void UpdateSignInButtonText()
        {
            if (Save.signedIn)
            {
                signInButtonText.text = "Sign Out";
            }
            else
            {
                signInButtonText.text = "Sign In";
            }
        }

        public void ClickedSignOut()
        {
            Save.signedIn = false;
            Save.authCode = -1;
            // Redrawn after the flags change, so the sign-in layout and the "Sign In" label
            // appear.
            InitSignInPanel();
            signInError.text = "Signed Out";
            signInErrorAnimator.SetTrigger("pulse1");
        }

        public void ClickedSignIn()
        {
            string aliasText = signInName.text;
            string passwordText = signInPass.text;
            // Saved before the request regardless of its result, so SignIn and the next panel
            // refresh reuse them.
            Save.alias = aliasText;
            Save.password = passwordText;
            // This method does not change Save.signedIn itself.
            WebTools.Instantiate().LoginServer(aliasText, passwordText, Game.Instance.uiManager.HandleLoginResponse);
        }

        public void SignIn()
        {
            Debug.Log("SignInManager.SignIn()\n");
            string aliasText = Save.alias;
            string passwordText = Save.password;
            WebTools.Instantiate().LoginServer(aliasText, passwordText, Game.Instance.uiManager.HandleLoginResponse);
        }

    }
}
