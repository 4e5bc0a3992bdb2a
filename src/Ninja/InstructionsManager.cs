/*
 * Fills the instruction images with the sprites for the chosen n-back symbol type.
 * ContextualizeInstructions gets that type's sprite list from UIManager. The zero-back target
 * image gets the sprite at the configured target index, and every image in the four lists gets the
 * sprite at index 0, 1, 2 or 3 in order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Ninja
{
    public class InstructionsManager : MonoBehaviour {
        public Image zeroBackTarget;
        public List<Image> symbolATarget;
        public List<Image> symbolB;
        public List<Image> symbolC;
        public List<Image> symbolD;

        public void ContextualizeInstructions(NBackProtocolConfig.SymbolTypes symbolType) {
            // The current config must be an NBackProtocolConfig; otherwise the as cast gives null.
            NBackProtocolConfig config = Game.Instance.NBack.config as NBackProtocolConfig;
            // Needs at least four sprites, and more than zeroBackTarget, for the indexing below.
            List<Sprite> nBackSprites = Game.Instance.uiManager.GetNBackIcons(symbolType);

            zeroBackTarget.sprite = nBackSprites[config.zeroBackTarget];

            foreach (var item in symbolATarget) {
                item.sprite = nBackSprites[0];
            }

            foreach (var item in symbolB) {
                item.sprite = nBackSprites[1];
            }

            foreach (var item in symbolC) {
                item.sprite = nBackSprites[2];
            }

            foreach (var item in symbolD) {
                item.sprite = nBackSprites[3];
            }
        }
    }
}
