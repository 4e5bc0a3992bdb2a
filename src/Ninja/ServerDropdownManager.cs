/*
 * Picks a backend server from a password-guarded dropdown and stores it in Save.serverAddress.
 * Start locks the dropdown, selects the option matching the saved address and hooks
 * DropdownClicked to the ClickPasser. A click while the typed password is wrong swaps in the
 * password layout. OnEndEdit swaps back and either unlocks the dropdown on a match or shows a
 * pulsing error. SelectServer maps the chosen label back to an address, and may sign the user out
 * and set openSignInMenu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Ninja
{
    public class ServerDropdownManager : MonoBehaviour {
        public GameObject selectionLayout;
        public TMP_Dropdown serverDropdown;
        /// <summary>
        /// Holds the enum's default value until a saved address matches one of the four servers.
        /// </summary>
        WebTools.ServerNames serverName;

        public ClickPasser serverClick;

        public GameObject passwordLayout;
        public TMP_InputField passwordInput;

        public TextMeshProUGUI errorMessage;
        public Animator errorAnimator;

        /// <summary>
        /// Set only in SelectServer and never cleared in this class.
        /// </summary>
        public bool openSignInMenu;

        private readonly string PASSWORD = "ninjaPower";

        public bool isPasswordCorrect
        {
            get { return PASSWORD == passwordInput.text; }
        }

        void Start()
        {
            if (serverDropdown == null)
            {
                serverDropdown = GetComponent<TMP_Dropdown>();
            }
            // Stays locked until a correct password in OnEndEdit makes it usable.
            serverDropdown.interactable = false;
            SetDropdownToSavedServer();
            if (serverClick != null)
            {
                serverClick.onClick += DropdownClicked;

            }
            else
            {
                Debug.LogError("ServerDRopdownManager started but ClickPasser is null!\n");
            }

            // Falls back to an Animator on the error text's own object.
            if(errorAnimator == null)
            {
                errorAnimator = errorMessage.GetComponent<Animator>();
            }
        }

        void SetDropdownToSavedServer()
        {
            string savedServer = Save.serverAddress;
            if (savedServer == WebTools.prodServer)
            {
                serverName = WebTools.ServerNames.Production;
            }
            else if (savedServer == WebTools.stagingServer)
            {
                serverName = WebTools.ServerNames.Staging;
            }
            else if (savedServer == WebTools.demoServer)
            {
                serverName = WebTools.ServerNames.Demo;
            }
            else if (savedServer == WebTools.devServer)
            {
                serverName = WebTools.ServerNames.Development;
            }
            // Matches option labels to the enum name, so labels must read exactly Production,
            // Staging, Demo or Development. With duplicate labels the last match wins; with none
            // the dropdown's value is left unchanged.
            for (int i = 0; i < serverDropdown.options.Count; i++)
            {
                if (serverDropdown.options[i].text == serverName.ToString())
                {
                    serverDropdown.value = i;
                }
            }
        }

        public void SelectServer(int value)
        {
            // The value argument is only logged; the label of the dropdown's current selection
            // decides. A label outside the four cases leaves the saved address unchanged.
            switch (serverDropdown.options[serverDropdown.value].text)
            {
                case "Production":
                    Save.serverAddress = WebTools.prodServer;
                    break;
                case "Staging":
                    Save.serverAddress = WebTools.stagingServer;
                    break;
                case "Demo":
                    Save.serverAddress = WebTools.demoServer;
                    break;
                case "Development":
                    Save.serverAddress = WebTools.devServer;
                    break;
            }

            // Only a change made while the dropdown is unlocked signs the user out; changes while
            // it is locked only store the address.
            if (serverDropdown.interactable && Save.signedIn)
            {
                Save.signedIn = false;
                openSignInMenu = true;
                errorMessage.text = "Signed Out";
                errorAnimator.SetTrigger("pulse1");
            }

            Debug.LogFormat("Selected value is: {0} set server address to\n{1}", value, Save.serverAddress);
        }

        public void DropdownClicked()
        {
            // There is no saved flag here, so the prompt returns on each click until the correct
            // text sits in the input.
            if(!isPasswordCorrect)
            {
                selectionLayout.SetActive(false);
                passwordLayout.SetActive(true);
                passwordInput.Select();
            }
        }


        /// <summary>
        /// The text argument is not used; the input field's current text is checked.
        /// </summary>
        public void OnEndEdit(string text)
        {
            selectionLayout.SetActive(true);
            passwordLayout.SetActive(false);
            if(isPasswordCorrect)
            {
                serverDropdown.interactable = true;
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
