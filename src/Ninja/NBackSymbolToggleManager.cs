/*
 * Each handler serves one symbol-type toggle. When its toggle turns on, it writes the matching
 * SymbolTypes value into the current n-back config. Calls with isOn false do nothing, so when one
 * toggle turns off and another turns on, only the newly chosen type is stored. Each handler casts
 * the config with as, so it needs an NBackProtocolConfig to be in place.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ninja
{
    public class NBackSymbolToggleManager : MonoBehaviour
    {
        public void ClickedColouredIcons(bool isOn)
        {
            // Off events are ignored so the value set by the toggle that turned on stands.
            if (isOn)
            {
                (Game.Instance.NBack.config as NBackProtocolConfig).symbolType = NBackProtocolConfig.SymbolTypes.ColouredIcons;
            }
        }

        public void ClickedColours(bool isOn)
        {
            if (isOn)
            {
                (Game.Instance.NBack.config as NBackProtocolConfig).symbolType = NBackProtocolConfig.SymbolTypes.Colours;
            }
        }

        public void ClickedIcons(bool isOn)
        {
            if (isOn)
            {
                (Game.Instance.NBack.config as NBackProtocolConfig).symbolType = NBackProtocolConfig.SymbolTypes.Icons;
            }
        }

        public void ClickedNumbers(bool isOn)
        {
            if (isOn)
            {
                (Game.Instance.NBack.config as NBackProtocolConfig).symbolType = NBackProtocolConfig.SymbolTypes.Numbers;
            }
        }

        public void ClickedRandom(bool isOn)
        {
            if (isOn)
            {
                (Game.Instance.NBack.config as NBackProtocolConfig).symbolType = NBackProtocolConfig.SymbolTypes.Random;
            }
        }

        public void ClickedSpacial(bool isOn)
        {
            if (isOn)
            {
                (Game.Instance.NBack.config as NBackProtocolConfig).symbolType = NBackProtocolConfig.SymbolTypes.Spacial;
            }
        }
    }
}
