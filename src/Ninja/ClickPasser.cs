/*
 * Forwards a pointer click on its GameObject to every onClick subscriber; with no subscribers the
 * click is dropped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Ninja
{
    public class ClickPasser : MonoBehaviour, IPointerClickHandler
    {
        public event Action onClick;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (onClick != null)
            {
                onClick();
            }
        }
    }
}
