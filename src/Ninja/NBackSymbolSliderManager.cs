/*
 * Shows a slider value as an int and stores it as the n-back stimulus set size.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Ninja
{
    public class NBackSymbolSliderManager : MonoBehaviour
    {
        public TextMeshProUGUI sliderSizeText;

        public void UpdateSetSize(float setSize)
        {
            // The cast truncates, e.g. 4.9 becomes 4.
            int size = (int)setSize;
            sliderSizeText.text = size.ToString();
            try
            {
                // Any exception while reaching the config is swallowed; the label is already
                // updated.
                Game.Instance.NBack.config.stimulusSetSize = size;
            }
            catch { }
        }
    }
}
