/*
 * Test harness: the teleport flag triggers one SmokeBombApproach. Each frame, Up arrow reports
 * response 1 and Down arrow response 0 to its own StopTaskProtocol, which is then updated.
 */
using UnityEngine;

public class TestAssessmentEnemy : MonoBehaviour {
	public StopTaskAssessmentEnemy assessmentEnemy;
	public bool teleport;

	public StopTaskProtocol stopTask = new StopTaskProtocol();


	// Update is called once per frame
	void Update () {
		if (teleport) {
			teleport = false;
			assessmentEnemy.SmokeBombApproach();
		}

		if (Input.anyKeyDown) {
			if (Input.GetKeyDown(KeyCode.UpArrow)) {
				stopTask.UserResponded(1);
			} else if (Input.GetKeyDown(KeyCode.DownArrow)) {
				stopTask.UserResponded(0);
			} 
		}
		stopTask.Update();
	}
}
