using System.Collections.Generic;

using Debug = UnityEngine.Debug;
using Stopwatch = System.Diagnostics.Stopwatch;

/// <summary>
/// Handles the details of running a specific protocol implementing a specific task (e.g., Simple Reaction Time, Classification Reaction Time, Search, Shift/Switch, N-Back,...)
/// Specifies all behaviors (through abstract base class implementing the interface) & event logging.
/// </summary>
public abstract class AbstractProtocol : IProtocol
{
	#region data classes
	public class GameSummaryData
	{
		public int score;
		public int playSeconds;
	}

	public enum TrialState { New, Fixate, Stimulus, Done };
	#endregion


	public AbstractProtocolConfig config;

	/// <summary>
	/// Together with currentBlock this gives currentTrial; e.g. trial 3 in block 2 with 10 trials
	/// per block is cumulative trial 23.
	/// </summary>
	public int currentTrialInBlock;  // trial counter for current block
	public int currentBlock;		 // block counter
	/// <summary>
	/// -1 means no stimulus has been chosen yet.
	/// </summary>
	protected int currentStimulus = -1;


#region properties etdc

	#region mostly for inspector readouts currently

	/// <summary>
	/// Current trial number across whole assessment
	/// </summary>
	public int currentTrial { get { return (currentTrialInBlock + (currentBlock * config.trialsPerBlock)); } }


	/// <summary>
	/// The percent complete that the current trial represents as a percent of the entire assessment.
	/// Calculated as (current trial number + 1) / total number of trials.
	/// </summary>
	public float currentProgress { get { return ((currentTrial+1f) / config.totalTrials); } }


	/// <summary>
	/// Fraction of the assessment still to run once the current trial is done; e.g. trial 23 of 40
	/// gives 1 - 24/40 = 0.4.
	/// </summary>
	public float remainingProgress { get { return (1f - currentProgress); } }



	#endregion


	/// <summary>
	/// Read-only view of the protected timer field; subclasses decide how the timer advances.
	/// </summary>
	public float trialTime { get { return timer; } }

	protected Stopwatch stopwatch;
	protected float timer;

	#endregion


	/// <summary>
	/// Entry i belongs to trial i within the block, so it has to be filled again for each block
	/// before its trials run.
	/// </summary>
	protected List<bool> isATargetTrial = new List<bool>();  // ordered list of booleans for each trial indicating whether or not stimulus is a target; indeces correspond to trial numbers (i.e. within block counter)


	/// <summary>
	/// Static, so every protocol instance draws from one shared generator.
	/// </summary>
	protected static System.Random random = new System.Random();  // for randomization of stimulus presentation


	/// <summary>
	/// Events are parked in these lists until the matching frame or update point is reached, and
	/// only then are their times filled in.
	/// </summary>
	protected List<DataEvent> waitingForFrameBegin = new List<DataEvent>();
	protected List<DataEvent> waitingForFrameEnd = new List<DataEvent>();
	/// <summary>
	/// Lists of events to record; indeces correspond to trial number (i.e. within block counter)
	/// </summary>
	protected List<DataEvent> waitingForUpdateBegin = new List<DataEvent>();
	protected List<DataEvent> waitingForUpdateEnd = new List<DataEvent>();
	protected List<DataEvent> waitingForFollowingUpdateBegin = new List<DataEvent>();
	protected List<DataEvent> waitingForFollowingUpdateEnd = new List<DataEvent>();
	protected List<DataEvent> waitingForUpdateBeginClose = new List<DataEvent>();
	protected List<DataEvent> waitingForUpdateEndClose = new List<DataEvent>();

	
	/// <summary>
	/// used to determine elapsed time in a coroutine-- created because * WAIT returns after the next UPDATE, which is unpredictable * not after a millisecond of real time passes, so as it stands, real time is improperly accounted for. It's close to real time in practice, but worth noting.
	/// </summary>
	protected float tPrevious;
	/// <summary>
	/// used to determine elapsed time in a coroutine-- set this at the top of loop, same time DeltaTimeCommon would be calculated; equal to Time.time (time since level load)
	/// </summary>
	protected float tCurrent;


	/// <summary>
	/// The base class never clears this; each task has to reset it between trials.
	/// </summary>
	protected bool userResponded;  // set to true by UserResponded callback when current task's response condition is triggered; apply/override/reset up to each task individually


	#region Interface Members

	public abstract void StartAssessment();

	protected bool isEnded;


	public abstract void Pause();

	public abstract void Resume();

	public abstract void Stop();


	public abstract void UserResponded(int response);

	public abstract void Update();





	public bool IsInitializedAssessment { get; protected set; }

	public bool IsInitializedFreeform { get; protected set; }

	public bool IsStartedAssessment { get; protected set; }

	public bool IsStartedFreeform { get; protected set; }
	#endregion



	/// <summary>
	/// Work such as saving should be kept to intermissions so it does not affect trial timing.
	/// </summary>
	protected bool inIntermission;  // intermission is a safe time to do things like Save
	public TrialState trialState { get; protected set; }


	/// <summary>
	/// Its jsonDataText is what SaveLocallyIfFail stores, so the data manager must have built its
	/// JSON before a failed send is reported.
	/// </summary>
	protected AbstractProtocolDataManager dataManager;


	#region simultaneous non-cyclical events assessed in this AbstractProtocol class
	protected TrialDataEvent fixateEvent;
	protected TrialDataEvent stimulusEvent;
	#endregion






	/// <summary>
	/// If the operation that produced the success flag failed, the JSON data of this protocol is saved locally as unsent by calling Save.SaveUnsent.
	/// </summary>
	/// <param name="success"></param>
	public void SaveLocallyIfFail(bool success)
    {
	    // Passing true does nothing; only a failure leads to a local save.
	    if (!success)
	    {
		    Save.SaveUnsent(dataManager.jsonDataText);
	    }
    }

}
