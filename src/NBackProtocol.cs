/*
 * Runs an N-back task in two modes and records each step as NBackDataEvent objects in the data
 * manager. In assessment mode, Update drives a timed state machine for each trial: fixation, then
 * stimulus, then hide, then the next trial, across blocks separated by intermissions. In freeform
 * mode, the client pulls stimuli from GetNextStimulusFreeform and reports presses through
 * UserRespondedFreeform, and the protocol decides after the fact whether each stimulus was a
 * target. Both modes share the stopwatch, timer, tCurrent and two queues of events that the next
 * Update stamps with close times. Stop computes measures, builds JSON and raises the end events.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using Newtonsoft.Json;

#pragma warning disable 0108


[Serializable]
public class NBackProtocol : AbstractProtocol
{
	/* ───────────────────────────── events ──────────────────────────── */

	public event Action				   onShowFixate;
	/// <summary>
	/// The int is the symbol index just chosen for display.
	/// </summary>
	public event Action<int>				onShowStimulus;
	/// <summary>
	/// Arguments are the raw response (0 means target), the planned target flag for the trial and
	/// the judged accuracy.
	/// </summary>
	public event Action<int, bool, ResponseAccuracy>	onUserResponded;
	public event Action<NBackDataEvent>			onUserRespondedData;
	public event Action				   onHideStimulus;
	public event Action				   onBeginBlockIntermission;
	public event Action				   onEndBlockIntermission;
	public event Action				   onAssessmentEnded;
	public event Action				   onFreeformEnded;
	public event Action<string>			onDebugMsg;
	public event GameSummaryEvent			onCollectGameData;

	/* ─────────────────────────── helper types ──────────────────────── */

	public delegate GameSummaryData GameSummaryEvent();

	/// <summary>
	/// PrePush marks a press made during fixation, before the stimulus appeared. Once set, it
	/// blocks every later press in that trial.
	/// </summary>
	public enum ResponseAccuracy
	{
		Null       = 0,
		Correct    = 1,
		Incorrect  = 2,
		PrePush    = 3
	}

	/// <summary>
	/// Null and Any both fall into the default case of GetNextStimulusFreeform, which picks a
	/// target by chance using targetPercentage.
	/// </summary>
	public enum StimulusIntent
	{
		Null,
		Any,
		NonTarget,
		Target
	}

	public enum UserResponse
	{
		NotTarget,
		Target,
		NoResponse
	}

	/* ────────────────────── assessment state ───────────────────────── */

	ResponseAccuracy responseAccuracy;

	/// <summary>
	/// Holds n+1 entries before each ShowStimulus call, so dropping the head leaves the symbol
	/// shown n trials ago at index 0.
	/// </summary>
	protected List<int> recentSymbols;   // rolling window for N-back look-up

	/* ───────────────────── REMEDIATION / FREEFORM state ─────────────── */


	private List<int> electedSymbols  = new List<int>(); // targets (+distractors when n=0)
	/// <summary>
	/// Holds every stimulus returned by GetNextStimulusFreeform, in order. This covers stimuli the
	/// client has not yet responded to; electedSymbols only grows through UserRespondedFreeform.
	/// </summary>
	private List<int> projectedSymbols = new List<int>(); // stimuli already best-served


	/* ──────────────────────── constructor ──────────────────────────── */

	public NBackProtocol(NBackProtocolConfig configIn = null)
	{
		// A null argument gives the default config (1-back, 40 trials with 10 targets, 3 blocks, 4
		// symbols).
		config = configIn ?? new NBackProtocolConfig();

		var cfg = (NBackProtocolConfig)config;
		dataManager = new NBackProtocolDataManager(cfg);

		// A Random symbol type is replaced here once, so the stored config always holds a concrete
		// type afterwards.
		if (cfg.symbolType == NBackProtocolConfig.SymbolTypes.Random)
			cfg.symbolType = PickRandomSymbolType();

		// A negative zeroBackTarget means "pick one": it becomes a random index in [0,
		// stimulusSetSize).
		if (cfg.zeroBackTarget < 0)
			cfg.zeroBackTarget = random.Next(cfg.stimulusSetSize);

		currentBlock = 0;
		isEnded      = false;
	}

	/* ──────────────────────── init / start API ─────────────────────── */

	public void InitializeAssessment()
	{
		var cfg = (NBackProtocolConfig)config;

		recentSymbols = new List<int>();
		// Seeds the window with -1 placeholders. With n=2 it starts as [-1,-1,-1], so the first
		// two stimuli have no real symbol to match.
		for (int i = 0; i < cfg.n + 1; i++) recentSymbols.Add(-1);

		PopulateTargetTrials();
		currentTrialInBlock  = 0;
		IsInitializedAssessment = true;
	}

	public void InitializeFreeform()
	{
		electedSymbols   = new List<int>();
		projectedSymbols = new List<int>();
		// Starts at -1 because UserRespondedFreeform increments before use, which makes the first
		// reported trial 0.
		currentTrialInBlock = -1;
		IsInitializedFreeform = true;
	}

	/* ───────────────────── play / pause / stop ─────────────────────── */

	private void StartCommon()
	{
		stopwatch = new Stopwatch();
		stopwatch.Start();
	}

	public override void StartAssessment()
	{
		if (!IsInitializedAssessment) InitializeAssessment();

		StartCommon();
		IsStartedAssessment = true;

		var cfg = (NBackProtocolConfig)config;
		var msg = string.Format(
		       "NBackProtocol.StartAssessment()     {3}-Back ::: {5} {4}\n{0} trials x {1} blocks, {2} targets per block",
			  cfg.trialsPerBlock, cfg.blocksPerAssessment, cfg.targetsPerBlock, cfg.n, cfg.symbolType, cfg.stimulusSetSize);

		onDebugMsg?.Invoke(msg);

	}

	public void StartFreeform()
	{
		if (!IsInitializedFreeform) InitializeFreeform();

		StartCommon();
		IsStartedFreeform = true;

		var cfg = (NBackProtocolConfig)config;
		var msg = string.Format(
			  "NBackProtocol.StartFreeform()  {0}-Back ::: {1} {2}\nstimulus duration: {3}  trial duration: {4}\n" +
			  "NOT APPLICABLE:: {5} trials x {6} blocks, {7} targets per block",
			  cfg.n, cfg.symbolType, cfg.stimulusSetSize,
			  cfg.stimulusDuration, cfg.trialDuration,
			  cfg.trialsPerBlock, cfg.blocksPerAssessment, cfg.targetsPerBlock);

		onDebugMsg?.Invoke(msg);
	}

	/// <summary>
	/// UnityEngine.Random.Range with ints excludes the upper bound, so this yields 1 to count-1 and
	/// never returns Random (0).
	/// </summary>
	private NBackProtocolConfig.SymbolTypes PickRandomSymbolType()
	{
		var count   = Enum.GetNames(typeof(NBackProtocolConfig.SymbolTypes)).Length;
		return (NBackProtocolConfig.SymbolTypes)UnityEngine.Random.Range(1, count);
	}

	/* ───────────────────── block‑level helpers ─────────────────────── */

	private void PopulateTargetTrials()
	{
		isATargetTrial.Clear();

		var cfg = (NBackProtocolConfig)config;
		// Rejects negative target counts and layouts where targets plus n exceed the block length.
		// With the defaults, 10 + 1 <= 40 passes.
		if (cfg.targetsPerBlock < 0 || cfg.targetsPerBlock + cfg.n > cfg.trialsPerBlock)
			throw new Exception($"Invalid! {cfg.n}-back, {cfg.targetsPerBlock} targetsPerBlock, {cfg.trialsPerBlock} trialsPerBlock");

		// Builds the block as all non-targets followed by all targets (30 false then 10 true by
		// default) before shuffling.
		for (int i = 0; i < cfg.trialsPerBlock - cfg.targetsPerBlock; i++)
			isATargetTrial.Add(false);

		for (int i = 0; i < cfg.targetsPerBlock; i++)
			isATargetTrial.Add(true);

		Utils.Shuffle(isATargetTrial, cfg.n);

		DebugUtils.Log(
			  "NBack populate new block : " + currentBlock   + "\n" +
			  Utils.GetBools(isATargetTrial) + "\n trialsPerBlock: " +
			  cfg.trialsPerBlock  + "\n targetsPerBlock: " +
			  cfg.targetsPerBlock + "\n isATargetTrial.Count: " +
			  isATargetTrial.Count + "\n n: " + cfg.n);
	}

	#region play/pause/stop

	public override void Pause()
	{
		// The stopwatch exists only after a Start call. Stopping it freezes tCurrent, so Update
		// adds zero to the timer while paused.
		if(stopwatch == null) return;
		stopwatch.Stop();
	}

	public override void Resume()
	{
		if(stopwatch == null) return;
		stopwatch.Start();
	}

	public override void Stop()
	{
		// The isEnded guard makes Stop run once, even though NextTrial and outside callers can
		// both reach it.
		if(stopwatch == null || isEnded) return;
		stopwatch.Stop();

		isEnded = true;
		var data = (NBackProtocolDataManager)dataManager;

		#region collect game data
		if (onCollectGameData != null)
		{
			/* If game returns NULL, we create a new one with default 
			 * values. This will be an error state in of itself, but we 
			 * at least collect this data instead of 0 values */
			var gameSummaryData = onCollectGameData() ?? new GameSummaryData();

			// If the game reports zero play time, the protocol's own elapsed seconds (truncated)
			// are used instead.
			if (gameSummaryData.playSeconds == 0) /* edge case */
				gameSummaryData.playSeconds = (int)stopwatch.ElapsedSeconds();

			data.SetGameSummaryData(gameSummaryData);
		}
		else
			DebugUtils.LogWarning("Event missing, cannot collect any game summary data from game!");
		#endregion

		// Measures must be computed before the JSON is built, so they appear in the text.
		data.CalculateMeasures();

		// A protocol started in freeform is labelled Freeform, even if an assessment was also
		// started.
		var purpose = 
			IsStartedFreeform ? AbstractProtocolDataManager.TaskPurpose.Freeform : AbstractProtocolDataManager.TaskPurpose.Assessment;

		data.jsonDataText = data.CreateJsonDataText(purpose);

		// Results are sent only when signed in. SaveLocallyIfFail is passed along with the
		// payload.
		if (Save.signedIn)
		    WebTools.Instantiate().SendResults(
			  data.jsonDataText, SaveLocallyIfFail, null);

		if (IsStartedAssessment)		onAssessmentEnded?.Invoke();
		if (IsStartedFreeform)		onFreeformEnded?.Invoke();
	}
	#endregion

	/* ───────────────────── assessment internals ───────────────────── */

	private void BeginIntermission()
	{
		inIntermission = true;
		onBeginBlockIntermission?.Invoke();
	}

	private void EndIntermission()
	{
		inIntermission = false;
		// Subtracting keeps any time over the intermission length, so the next trial starts with
		// that leftover already counted.
		timer -= config.intermissionDuration;
		onEndBlockIntermission?.Invoke();
	}

	private void ShowFixate()
	{
		onShowFixate?.Invoke();

		var fixateEvent                 = new NBackDataEvent(NBackDataEvent.EventType.Fixate,
			  currentTrialInBlock, currentBlock, currentTrial,
			  ResponseAccuracy.Null, false, -1, -1,	 // isTarget, stim, response
			  stopwatch.ElapsedSeconds(), -1, -1, -1);
		dataManager.AddData(fixateEvent);

		// Queued so the next Update stamps beginTimeClose with that frame's time.
		waitingForUpdateBeginClose.Add(fixateEvent);
		this.fixateEvent = fixateEvent;
	}
		
	private void ShowStimulus()
	{
		/* housekeeping */
		var cfg = (NBackProtocolConfig)config;
		// Trace for n=2. Trial 1: [-1,-1,-1] becomes [-1,-1], matches -1, then A is appended.
		// Trial 2: [-1,A] matches -1, then B is appended. Trial 3: [A,B] matches A, the symbol two
		// trials back.
		recentSymbols.RemoveAt(0);

		/* if n=0 we always match with a set target */
		int matchingSymbol = cfg.n == 0 ? cfg.zeroBackTarget
					: recentSymbols[0];

		int stimulus = PickNextSymbol(matchingSymbol);
		recentSymbols.Add(stimulus);

		/* fire-and-forget side-effects */
		onShowStimulus?.Invoke(stimulus);

		// The isTarget flag compares the shown symbol with the match. During the first n trials
		// the match is -1, so the event records false even when the trial was planned as a target.
		var stimulusEvent                       = new NBackDataEvent(
			  NBackDataEvent.EventType.Stimulus,
			  currentTrialInBlock, currentBlock, currentTrial,
			  ResponseAccuracy.Null, stimulus == matchingSymbol,
			  stimulus, -1,			  /* response==-1 at show */
			  stopwatch.ElapsedSeconds(), -1, -1, -1);

		dataManager.AddData(stimulusEvent);

		waitingForUpdateBeginClose.Add(stimulusEvent);
		this.stimulusEvent = stimulusEvent;

		// The fixation ends exactly when the stimulus begins, so its end time is copied rather
		// than read again.
		this.fixateEvent.endTime = this.stimulusEvent.beginTime;
		waitingForUpdateEndClose.Add(this.fixateEvent);
	}

	/* ────────── Debug helper to show colors in console ────────── */

	private void OnShowStimulus(int stimulus)
	{
		string colorTag = string.Empty;
		switch (stimulus)
		{
			case 0:
				colorTag += "<color=purple>";
				break;
			case 1:
				colorTag += "<color=aqua>";
				break;
			case 2:
				colorTag += "<color=green>";
				break;
			case 3:
				colorTag += "<color=orange>";
				break;
			case 4:
				colorTag += "<color=magenta>";
				break;
			case 5:
				colorTag += "<color=teal>";
				break;
			default:
				break;
		}

		DebugUtils.Log(colorTag + "Stimulus package *" + stimulus + "*\n</color>");
	}

	/* returns a stimulus different from targetSymbol if this is not a targetTrial,
	 * otherwise returns targetSymbol unmodified */
	private int PickNextSymbol(int targetSymbol)
	{
		// Uses the shuffled plan for the current trial, so the target count per block follows the
		// config.
		return PickNextSymbol(targetSymbol, isATargetTrial[currentTrialInBlock]);
	}

	/* returns a stimulus different from targetSymbol if this is not a targetTrial,
	 * otherwise returns targetSymbol unmodified */
	private int PickNextSymbol(int targetSymbol, bool isTarget)
	{
		// The target symbol is -1 only during the first n trials. Those fall through to a random
		// draw even on target trials.
		if (isTarget && targetSymbol != -1)
		{
			currentStimulus = targetSymbol;
			return currentStimulus;
		}

		// Redraws until the symbol differs from the target. With a set size of 1, it stops after
		// one draw to avoid looping forever.
		do currentStimulus = random.Next(config.stimulusSetSize);
		while (currentStimulus == targetSymbol && config.stimulusSetSize > 1);

		return currentStimulus;
	}

	private void HideStimulus()
	{
		onHideStimulus?.Invoke();
		// Closes the stimulus interval now. endTimeClose is filled by the next Update.
		stimulusEvent.endTime = stopwatch.ElapsedSeconds();
		waitingForUpdateEndClose.Add(stimulusEvent);
	}

	public void UserResponded(UserResponse response)
	{
		switch (response)
		{
			case UserResponse.Target:
				/* UserResponded(int) takes 0 for Target and 1 for NotTarget,
				 * the reverse of the enum values, so must flip */
				UserResponded((int)UserResponse.NotTarget);
			break;

			case UserResponse.NotTarget:
				/* see comment above */
				UserResponded((int)UserResponse.Target);
			break;

			default:
				DebugUtils.LogError(string.Format(
					  "Unknown user response {0}!", response));
			break;
		}
	}

	/* response==0:  user reports this symbol matches the n-back (n=…)
	 * response==1:  user reports this symbol is new              */
	public override void UserResponded(int response)
	{
		// Presses before fixation starts, or after the stimulus is hidden, are ignored.
		if (trialState == TrialState.New ||  trialState == TrialState.Done)
			return;

		// Only the first press in a trial counts. A pre-push latches and blocks any press during
		// the stimulus.
		if (responseAccuracy == ResponseAccuracy.PrePush) return;	/* dup */
		if (userResponded) return;
		userResponded = true;

		if (trialState == TrialState.Fixate)
			responseAccuracy = ResponseAccuracy.PrePush;			/* pre-push */

		if (trialState == TrialState.Stimulus) {
			// On a target trial, 0 (match) is correct. On a non-target trial, any non-zero
			// response is correct.
			if (isATargetTrial[currentTrialInBlock])
				responseAccuracy = (response == 0 ? 
					  ResponseAccuracy.Correct : ResponseAccuracy.Incorrect);
			else
				responseAccuracy = (response != 0 ? 
					  ResponseAccuracy.Correct : ResponseAccuracy.Incorrect);
		}

		var userResponseEvent = new NBackDataEvent(
			  NBackDataEvent.EventType.Response,
			  currentTrialInBlock, currentBlock, currentTrial,
			  responseAccuracy, isATargetTrial[currentTrialInBlock],
			  currentStimulus, response,
			  -1, -1,
			  stopwatch.ElapsedSeconds(), -1);

		dataManager.AddData(userResponseEvent);
		waitingForUpdateEndClose.Add(userResponseEvent);

		// stimulusEvent is null during fixation, so a pre-push keeps the begin times given to the
		// constructor. Otherwise the response inherits the stimulus onset times.
		if (this.stimulusEvent != null)
		{
			userResponseEvent.beginTime =
				  this.stimulusEvent.beginTime;
			userResponseEvent.beginTimeClose =
				  this.stimulusEvent.beginTimeClose;
		}

		onUserResponded?.Invoke(response, isATargetTrial[currentTrialInBlock], responseAccuracy);
		onUserRespondedData?.Invoke(userResponseEvent);
	}

	/* useful when using in freeform modes (e.g. remediation) */
	public void UserRespondedFreeform(
		  UserResponse response,
		  NBackDataEvent stimulusEvent,
		  Action<NBackDataEvent> onRespondedOutcome = null)
	{
		if (!IsStartedFreeform)
		{
			DebugUtils.LogError(string.Format(
				  "Protocol cannot accept UserRespondedFreeform() API call, " +
				  "because StartRemediation() was not called!\n"));
			return;
		}

		/* ---------- house‑keeping & derived data ---------- */

		currentTrialInBlock++;
		// Recorded before the match lookup, so the just-reported stimulus is the last entry.
		electedSymbols.Add(stimulusEvent.stimulus);

		var cfg = (NBackProtocolConfig)config;
		int nBackResult = -1;
		// Points n places before the newest entry. With n=2 and elected [A,B,C], matchIndex is 0,
		// which gives A.
		int matchIndex  = electedSymbols.Count - cfg.n - 1;

		// This guard keeps matchIndex non-negative when calls follow one per stimulus. Before it
		// is met, nBackResult stays -1 and no stimulus counts as a target.
		if (currentTrialInBlock >= cfg.n)
		{
			if (cfg.n == 0)
				nBackResult = cfg.zeroBackTarget;
			else if (electedSymbols.Count > matchIndex)
			    nBackResult = electedSymbols[matchIndex];
			else
			    DebugUtils.LogError(string.Format(
				  "matchIndex {0} exceeds elected ({1}) symbols list!\nGame client is calling UserRespondedFreeform() " +
				  "for stimuli that don't exist!", matchIndex, electedSymbols.Count));

		}

		stimulusEvent.trialInBlock   = currentTrialInBlock;
		stimulusEvent.trialCumulative = currentTrial;
		stimulusEvent.block          = currentBlock;

		bool isTargetLocal = (stimulusEvent.stimulus == nBackResult);
		stimulusEvent.isTarget = isTargetLocal;
		// NoResponse is judged Incorrect on both target and non-target trials, because only the
		// explicit matching press is correct.
		if (isTargetLocal)
			responseAccuracy = response == UserResponse.Target
				  ? ResponseAccuracy.Correct
				  : ResponseAccuracy.Incorrect;
		else
			responseAccuracy =  response == UserResponse.NotTarget
				  ? ResponseAccuracy.Correct
				  : ResponseAccuracy.Incorrect;

		/* same 0 = Target, 1 = NotTarget convention as UserResponded(int) */
		int responseVal = -1;
		switch (response)
		{
			case UserResponse.Target:     responseVal = 0; break;
			case UserResponse.NotTarget:  responseVal = 1; break;
			case UserResponse.NoResponse: /* no 'response' input event fired */		 break;
		}

		dataManager.AddData(stimulusEvent);
		// tCurrent is the time from the last Update, not a fresh stopwatch read.
		stimulusEvent.endTime = tCurrent;
		waitingForUpdateEndClose.Add(stimulusEvent);

		/* emit Response event only if an actual press occurred */
		if (response != UserResponse.NoResponse)
		{
			var respEvent = new NBackDataEvent(
				  NBackDataEvent.EventType.Response,
				  currentTrialInBlock, currentBlock, currentTrial,
				  responseAccuracy, isTargetLocal,
				  stimulusEvent.stimulus, responseVal,
				  stimulusEvent.beginTime,
				  stimulusEvent.beginTimeClose,
				  -1, -1);

			respEvent.endTime = tCurrent;
			waitingForUpdateEndClose.Add(respEvent);
			dataManager.AddData(respEvent);

			// Called only when a press produced a response event. With NoResponse, the callback
			// never fires.
			onRespondedOutcome?.Invoke(respEvent);
		}
	}

	/* ─────────────────────── internal callbacks ───────────────────── */

	private void OnUserRespondedNBack(int response, bool isTarget, ResponseAccuracy accuracy)
	{
		// Marks the trial as answered and logs the accuracy in lime for Correct or red otherwise.
		userResponded = true;
		DebugUtils.Log(string.Format("User responded {0}. {1}{2}</color>", response == 1 ? "TARGET" : "NOT TARGET",
			  accuracy == ResponseAccuracy.Correct ? "<color=lime>" : "<color=red>", accuracy.ToString()));
	}

	private void NextTrial()
	{
		currentTrialInBlock++;
		var cfg = (NBackProtocolConfig)config;

		// When a block wraps, the existing plan is reshuffled rather than rebuilt, so each block
		// keeps the same target count.
		if (currentTrialInBlock >= cfg.trialsPerBlock)
		{
			currentTrialInBlock = 0;
			currentBlock++;
			if (currentBlock >= cfg.blocksPerAssessment)
				Stop();
			else
			{
				BeginIntermission();
				Utils.Shuffle(isATargetTrial, cfg.n);
				DebugUtils.Log(
					  "NBack shuffle new block : " + currentBlock   + "\n" +
					  Utils.GetBools(isATargetTrial) + "\n trialsPerBlock: " +
					  cfg.trialsPerBlock  + "\n targetsPerBlock: " +
					  cfg.targetsPerBlock + "\n isATargetTrial.Count: " +
					  isATargetTrial.Count + "\n n: " + cfg.n);
			}
		}

		// Resetting to New makes the next UpdateAssessment show a fixation. Clearing userResponded
		// and responseAccuracy re-enables presses.
		trialState = TrialState.New;
		currentStimulus  = -1;
		userResponded    = false;
		responseAccuracy = ResponseAccuracy.Null;

		/* reset for the next trial ---------------------------------------------- */
		fixateEvent        = null;
		stimulusEvent    = null;            /* clear out the old reference   */
	}

	/*---------------------------------------------------------------------
	* GetNextStimulusFreeform                                                     
	*--------------------------------------------------------------------*/
	public NBackDataEvent GetNextStimulusFreeform(
		  StimulusIntent intent = StimulusIntent.Any)
	{
		var cfg = (NBackProtocolConfig)config;
		int matchingSymbol  = -1;
		// Drawn first so it serves as the non-target candidate. A target or the exclusion loop may
		// replace it.
		int stimulus     = random.Next(cfg.stimulusSetSize);

		/* decide whether to push-serve a target ---------------------- */
		bool serveTarget;
		switch (intent)
		{
			case StimulusIntent.Target:    serveTarget = true;  break;
			case StimulusIntent.NonTarget: serveTarget = false; break;
			default:              serveTarget =
					    random.NextDouble() < cfg.targetPercentage;
			break;
		}

		//use projectedSymbols so we know what we have already showed.
		if (projectedSymbols.Count < cfg.n) serveTarget = false;
		else
		{
			// Reached only once at least n stimuli have been served; before that, targets are
			// suppressed. The index is the n-back slot for the stimulus about to be added. With
			// n=2 and projected [A,B], it is 0, which gives A.
			int matchIndex = projectedSymbols.Count - cfg.n;

			if (cfg.n == 0) matchingSymbol = cfg.zeroBackTarget;

			/* use elected (previously selected) target if in range … */
			else if (matchIndex < electedSymbols.Count)
				matchingSymbol = electedSymbols[matchIndex];

			/* no elected target for this slot yet – look at projected queue */
			else            matchingSymbol = projectedSymbols[matchIndex];

			// Serving a target copies the match. Otherwise the draw repeats until it differs,
			// unless only one symbol exists.
			if (serveTarget)
				stimulus = matchingSymbol;	/* push‑serve this step  */
			else
				while (stimulus == matchingSymbol && cfg.stimulusSetSize > 1)
					stimulus = random.Next(cfg.stimulusSetSize);
		}

		/* record for future offsets */
		projectedSymbols.Add(stimulus);

		/* create the Stimulus event ------------------------- */
		var evt = new NBackDataEvent(
			  NBackDataEvent.EventType.Stimulus,
			  -1, -1, -1,                       /* trialInBlock / block unknown */
			  ResponseAccuracy.Null,
			  false,                            /* isTarget filled at response   */
			  stimulus, -1,
			  tCurrent, -1, -1, -1);

		// Trial fields and the target flag stay at placeholder values until UserRespondedFreeform
		// fills them from this same object.
		waitingForUpdateBeginClose.Add(evt);
		return evt;
	}

	/* ─────────────────────────────── per‑frame update ─────────────────────────── */

	public override void Update()
	{
		if (!IsStartedAssessment && !IsStartedFreeform) return;

		tPrevious = tCurrent;
		// Elapsed time is read once per frame. Everything stamped during this Update uses this
		// value.
		tCurrent  = (float)stopwatch.Elapsed.TotalSeconds;
		timer    += tCurrent - tPrevious;
		
		/* closing‑times pass */
		foreach (var e in waitingForUpdateBeginClose) e.beginTimeClose = tCurrent;
		// Events queued since the last Update are stamped with this frame's time. Clearing ensures
		// each is stamped only once.
		waitingForUpdateBeginClose.Clear();
		foreach (var e in waitingForUpdateEndClose) e.endTimeClose = tCurrent;
		waitingForUpdateEndClose.Clear();
		
		// The close stamps run before this check, so events queued in the frame that called Stop
		// still receive their close times.
		if (isEnded) return;
		
		UpdateAssessment();
		UpdateFreeform();
	}

	public void EndOfFrameUpdate()
	{
	}

	/* ─────────────────────────── Assessment state machine ─────────────── */

	private void UpdateAssessment()
	{
		if (!IsStartedAssessment) return;

		if (inIntermission)
		{
			// The timer runs from the start of the intermission, since NextTrial already
			// subtracted the trial duration.
			if (timer < config.intermissionDuration) return;
			EndIntermission();
		}

		// Each branch returns, so at most one transition happens per frame, and a trial always
		// passes through fixation first.
		if (trialState == TrialState.New)
		{
			trialState = TrialState.Fixate;
			ShowFixate();
			return;
		}

		if (trialState == TrialState.Fixate && timer > config.fixateDuration)
		{
			trialState = TrialState.Stimulus;
			ShowStimulus();
			return;
		}

		// With the defaults, the stimulus shows at 0.5s, hides at 2.5s, and the trial advances
		// after 3.5s of the timer.
		if (trialState == TrialState.Stimulus &&
			timer > config.stimulusDuration + config.fixateDuration)
		{
			trialState = TrialState.Done;
			HideStimulus();
			return;
		}

		// The leftover after subtracting carries into the next trial, so frame jitter does not
		// build up over trials.
		if (timer > config.trialDuration)
		{
			NextTrial();
			timer -= config.trialDuration;
		}
	}

	/* ─────────────────────────── Freeform state machine ───────────────── */

	private void UpdateFreeform()
	{
		// Freeform only uses the timer for intermissions. Stimulus pacing is left to the calling
		// client.
		if (!IsStartedFreeform) return;

		if (inIntermission)
		{
			if (timer < config.intermissionDuration) return;
			EndIntermission();
		}
	}
}
