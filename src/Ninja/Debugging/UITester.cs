/*
 * Debug driver for the UI: inspector booleans act as one-shot buttons, checked each frame and
 * cleared once handled. init hides the start menu, on shows high scores and makes the first entry
 * green and pulsing at double speed, and off hides the high-score group.
 */
using UnityEngine;
namespace Ninja.Debugging
{
	public class UITester : MonoBehaviour {
		public bool init;
		public float value;
		public bool on;
		public bool off;

		UIManager ui;

		// Use this for initialization
		void Start () {
			ui = Game.Instance.uiManager;
		}

		// Update is called once per frame
		void Update () {
			if (init) {
				init = false;
				ui.startMenu.gameObject.SetActive(false);
			}
			if (on) {
				on = false;
				ui.ShowHighScores();
				int index = 0;
				ui.highScoreTexts[index].color = new Color(0, 1, 0, 0.75f);
				ui.highScoreAnimators[index].enabled = true;
				ui.highScoreAnimators[index].speed = 2;
				ui.Pulse(ui.highScoreAnimators[index]);
			}
			if (off) {
				off = false;
				ui.highScoreGroup.gameObject.SetActive(false);
			}
		}
	}
}
