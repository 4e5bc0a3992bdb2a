/*
 * Start sets the toggle from UIManager.showFPS, using a Toggle on the same object if none is
 * assigned, and every frame writes Framerate.Instance.fps to the text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Ninja
{
    public class FramesPerSecondToggleManager : MonoBehaviour
    {
        public Toggle toggle;
        public TextMeshProUGUI textObject;

        public void Start()
        {
            if (toggle == null)
            {
                toggle = GetComponent<Toggle>();
            }
            toggle.isOn = UIManager.showFPS;
        }

        void Update()
        {
            // The "0" format rounds to a whole number, e.g. 59.6 is shown as 60.
            textObject.text = string.Format("{0:0}", Framerate.Instance.fps);
        }
    }
}
