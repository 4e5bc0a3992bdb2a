/*
 * Runs the stop-task and N-back protocols inside Unity by building one of them, hooking its events
 * to console loggers, and ticking it from this component. Start runs TestNBack, which clears the
 * other protocol field, stores the new protocol in aProtocol and starts it. Update then turns
 * arrow-key presses into responses and calls aProtocol.Update every frame. The two response
 * handlers and OnHideStimulus share userResponded, so a stimulus that is hidden with no answer
 * gets reported, and count numbers the fixations across the whole run.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ProtocolTest : MonoBehaviour
{
	/// <summary>
	/// Inspector switch: when ticked, the next Update stops aProtocol once and clears the flag, so
	/// it acts like a button.
	/// </summary>
	public bool stop;

	/// <summary>
	/// The protocol that Update drives and feeds input to; each test method points it at the
	/// protocol it just built.
	/// </summary>
	public AbstractProtocol aProtocol;
	public StopTaskProtocol stopTask = new StopTaskProtocol();
	public NBackProtocol nBack = new NBackProtocol();

	/// <summary>
	/// Set by either response handler and cleared by OnHideStimulus, so it only ever covers the
	/// current stimulus.
	/// </summary>
	bool userResponded;
	int count;

	private void Start()
	{
		Debug.Log("ProtocolTest Started");
		TestNBack();
	}

	private void TestShuffle()
	{
		// Calls Shuffle on a null list and then on a one-element list with second arguments 0, 1
		// and 2, covering its smallest inputs.
		List<bool> list = null;

		Utils.Shuffle(list, 0);

		list = new List<bool>();
		list.Add(true);

		Utils.Shuffle(list, 0);		
		Utils.Shuffle(list, 1);		
		Utils.Shuffle(list, 2);		
	}

	private void TestStopTask()
	{
		nBack = null;

		// Small run: 3 trials in each of 2 blocks with 1 target per block, which is 6 trials in
		// all, and an intermission of 1.0 between blocks.
		StopTaskProtocolConfig config = new StopTaskProtocolConfig();
		config.trialsPerBlock = 3;
		config.targetsPerBlock = 1;
		config.blocksPerAssessment = 2;
		config.intermissionDuration = 1.0f;

		stopTask = new StopTaskProtocol(config);
		aProtocol = stopTask;

		Debug.LogFormat("Creating StopTask :::\n" +
						"{0} trials x {1} blocks, {2} targets per block",
						stopTask.config.trialsPerBlock,
						stopTask.config.blocksPerAssessment,
						stopTask.config.targetsPerBlock
						);

		//
		// wire up callbacks
		//

		stopTask.onDebugMsg += DebugUtils.LogWarning;
		stopTask.onShowFixate += OnShowFixate;
		// Only the stop-task protocol raises a stop signal; the N-back wiring has no matching
		// subscription.
		stopTask.onShowStop += OnShowStop;
		stopTask.onShowStimulus += OnShowStimulus;
		stopTask.onHideStimulus += OnHideStimulus;
		stopTask.onUserResponded += OnUserRespondedStopTask;

		stopTask.onBeginBlockIntermission += OnBeginIntermission;
		stopTask.onEndBlockIntermission += OnEndIntermission;
		stopTask.onAssessmentEnded += OnAssessmentEnded;

		// Debug messages also go to DebugUtils.LogWarning, so each one is logged twice, once as a
		// warning and once as a plain log.
		stopTask.onDebugMsg += OnDebugMsg;

		// The handlers are attached before StartAssessment, so any event it raises reaches them.
		stopTask.StartAssessment();
	}

	private void TestNBack()
	{
		stopTask = null;
		
		NBackProtocolConfig config = new NBackProtocolConfig();
		// Only n and the block count are set here; trialsPerBlock and targetsPerBlock keep
		// NBackProtocolConfig's defaults, which the log below prints.
		config.n = 2;
		config.blocksPerAssessment = 2;

		nBack = new NBackProtocol(config);
		aProtocol = nBack;

		// n is argument {3}: it is listed last but printed first, giving a header such as
		// "Creating 2-Back".
		Debug.LogFormat("Creating {3}-Back :::\n" +
						"{0} trials x {1} blocks, {2} targets per block",
						nBack.config.trialsPerBlock,
						nBack.config.blocksPerAssessment,
						nBack.config.targetsPerBlock,

						(nBack.config as NBackProtocolConfig).n
						);

		//
		// wire up callbacks
		//

		nBack.onDebugMsg += DebugUtils.LogWarning;
		nBack.onShowFixate += OnShowFixate;
		nBack.onShowStimulus += OnShowStimulus;
		nBack.onHideStimulus += OnHideStimulus;
		// N-back needs its own response handler because its callback has no inhibition argument.
		nBack.onUserResponded += OnUserRespondedNBack;

		nBack.onBeginBlockIntermission += OnBeginIntermission;
		nBack.onEndBlockIntermission += OnEndIntermission;
		nBack.onAssessmentEnded += OnAssessmentEnded;

		nBack.onDebugMsg += OnDebugMsg;

		nBack.StartAssessment();
	}

	private void TestNBackDataEvents()
	{
		// Builds an event with Null enums and -1 numbers, then logs its heading row and its value
		// row one after the other so the columns can be compared.
		NBackDataEvent e = new NBackDataEvent(
			NBackDataEvent.EventType.Null,
			-1, -1, -1, NBackProtocol.ResponseAccuracy.Null,
			false, -1, -1,
			-1f, -1f, -1f, -1f);

		Debug.Log(e.GetHeadingsString(string.Empty));
		Debug.Log(e.GetValuesString(string.Empty));
	}

	private void TestInheritedEvents()
	{
		// Holds a base TrialDataEvent and both subclasses under the base type. The first loop logs
		// each heading row through the base reference. The second loop logs GetType, which reports
		// the class that was constructed rather than TrialDataEvent.
		List<TrialDataEvent> list = new List<TrialDataEvent>();
		list.Add(new TrialDataEvent(
			-1, -1, -1, -1, -1, 
			-1f, -1f, -1f, -1f));
		
		list.Add(new NBackDataEvent(
			NBackDataEvent.EventType.Null,
			-1, -1, -1, NBackProtocol.ResponseAccuracy.Null,
			false, -1, -1,
			-1f, -1f, -1f, -1f));
		
		list.Add(new StopTaskDataEvent(
			StopTaskDataEvent.EventType.Null,
			-1, -1, -1, StopTaskProtocol.ResponseAccuracy.Null, StopTaskProtocol.ResponseInhibition.Null,
			-1, -1,
			-1f, -1f, -1f, -1f));

		foreach (TrialDataEvent e in list)
		{
			Debug.Log(e.GetHeadingsString(string.Empty) + "\n");
		}

		foreach (TrialDataEvent e in list)
		{
			Debug.LogFormat("considered this one as {0} type\n", e.GetType());
		}
	}

	private void OnDebugMsg(string msg)
	{
		Debug.Log(msg);
	}

	private void OnStopTaskEventHappened(string msg)
	{
		Debug.Log("OnStopTaskEventHappened running in client subscriber!\nmsg: " + msg);
	}

	private void OnShowFixate()
	{
		// Only ever incremented, so the logged number keeps climbing across blocks.
		count++;

		Debug.Log("<color=yellow>" + count + " Fixate\n</color>");
	}

	private void OnShowStimulus(int stimulus)
	{
		// Stimuli 0 to 5 get an opening color tag; any other value gets none, although the closing
		// tag is still appended.
		string s = string.Empty;

		switch (stimulus)
		{
			case 0:
				s += "<color=purple>";
				break;
				
			case 1:
				s += "<color=aqua>";
				break;
				
			case 2:
				s += "<color=green>";
				break;
				
			case 3:
				s += "<color=orange>";
				break;

			case 4:
				s += "<color=magenta>";
				break;
			
			case 5:
				s += "<color=teal>";
				break;
			
			default:
				break;
		}

		Debug.Log(s + "Stimulus package *" + stimulus + "*\n</color>");
	}

	private void OnUserRespondedStopTask(int response, bool isTarget, StopTaskProtocol.ResponseAccuracy accuracy, StopTaskProtocol.ResponseInhibition inhibition)
	{
		userResponded = true;

		// Any response other than the left button is printed as RIGHT.
		Debug.LogFormat("User responded {0}. {1}{2}</color> {3}",
						response == StopTaskProtocol.RESPONSE_BUTTON_LEFT ? "LEFT" : "RIGHT",
						accuracy == StopTaskProtocol.ResponseAccuracy.Correct ? "<color=lime>" : "<color=red>",
						accuracy.ToString(),
						inhibition == StopTaskProtocol.ResponseInhibition.FailedToInhibit ? "<color=red>-FAILED TO STOP-</color>" : string.Empty);
	}

	private void OnUserRespondedNBack(int response, bool isTarget, NBackProtocol.ResponseAccuracy accuracy)
	{
		userResponded = true;

		// A response of 1 prints as TARGET and anything else as NOT TARGET; accuracy is colored
		// lime when Correct and red otherwise.
		Debug.LogFormat("User responded {0}. {1}{2}</color>",
						response == 1 ? "TARGET" : "NOT TARGET",
						accuracy == NBackProtocol.ResponseAccuracy.Correct ? "<color=lime>" : "<color=red>",
						accuracy.ToString());
	}

	private void OnShowStop()
	{
		Debug.Log("<color=red>Stop\n</color>");
	}

	private void OnHideStimulus()
	{
		// Reports a miss only when neither response handler fired since the previous hide, then
		// resets the flag for the next stimulus.
		if (!userResponded)
		{
			Debug.Log("Hide Stimulus() - NO RESPONSE\n");
		}

		userResponded = false;
	}

	private void OnBeginIntermission()
	{
		Debug.Log("OnBeginIntermission()");
	}

	private void OnEndIntermission()
	{
		Debug.Log("OnEndIntermission()");
	}

	private void OnAssessmentEnded()
	{
		Debug.Log("ASSESSMENT ENDED\n");
	}

	private void Update()
	{
		// There is nothing to tick until a test method has assigned a protocol.
		if (aProtocol == null)
		{
			return;
		}

		if (stop)
		{
			stop = false;
			aProtocol.Stop();
		}

		//
		// Send fake user input for testing purpose...
		//

		if (Input.anyKeyDown)
		{
			// Checked only when some key went down this frame. Left wins if both arrows are
			// pressed together, because of the else-if. Both protocols receive the stop-task
			// button constants.
			if (Input.GetKeyDown(KeyCode.LeftArrow))
			{
				aProtocol.UserResponded(StopTaskProtocol.RESPONSE_BUTTON_LEFT);
			}
			else if (Input.GetKeyDown(KeyCode.RightArrow))
			{
				aProtocol.UserResponded(StopTaskProtocol.RESPONSE_BUTTON_RIGHT);
			}
		}

		// Runs after any response has been delivered, so a key press reaches the protocol before
		// its update in the same frame.
		aProtocol.Update();
	}

	void LateUpdate()
	{
	}
}
