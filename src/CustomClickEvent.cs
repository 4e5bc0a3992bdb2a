/*
 * Forwards a pointer click on this object to a serializable UnityEvent, passing the configured
 * Animator and delay; the two-argument ReceivingMethod logs what it receives, and the other
 * receivers do nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class CustomClickEvent: MonoBehaviour, IPointerClickHandler {
	public Animator anim;
	public float delay;
	public MyButtonClickedEvent myEvent;

	public void OnPointerClick(PointerEventData data) {
		myEvent.Invoke(anim, delay);
	}

	public void ReceivingMethod() {
	}

	public void ReceivingMethod(Animator a, float f) {
		Debug.Log("ReceivingMethod " + a + " " + f);
	}

	public void TestTwoArgs(Animator a, float f){
	}
   

    [System.Serializable]
	public class MyButtonClickedEvent : UnityEvent <Animator, float> {
	}
}
