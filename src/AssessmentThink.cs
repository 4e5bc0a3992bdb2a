/*
 * Each Think call only puts the owning Enemy into the Thinking state.
 */
using UnityEngine;

public class AssessmentThink : ThinkBehaviour {

    public override void Think(){
		self.state = Enemy.States.Thinking;
	}
}
