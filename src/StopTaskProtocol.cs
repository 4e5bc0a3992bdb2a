/*
 * Runs a stop-signal task in two modes. In assessment mode, Update advances a per-trial timer from
 * a shared stopwatch through fixate, stimulus, hide and next-trial steps, shows a stop cue on
 * shuffled target trials, and moves the stop delay up or down by a fixed step after target trials.
 * In freeform mode the caller creates stimulus and stop events and reports responses, and Update
 * only checks intermissions. Recorded events get their begin and end times when created and their
 * close times at the next Update. Stop scores the data, builds JSON and raises the end event.
 */
using System;
using System.Diagnostics;
using Newtonsoft.Json;
using UnityEngine;
using Debug = UnityEngine.Debug;

[Serializable]
public class StopTaskProtocol : AbstractProtocol
{
    /// <summary>
    /// Stop calls this once to fetch the game's summary, and replaces a null result with an empty
    /// summary.
    /// </summary>
    public delegate AbstractProtocol.GameSummaryData GameSummaryEvent();

    /// <summary>
    /// Responses are scored by equality with the stimulus index, so with the default set size of 2
    /// these are the two keys that can be correct.
    /// </summary>
    public const int RESPONSE_BUTTON_LEFT = 0;
    public const int RESPONSE_BUTTON_RIGHT = 1;

    /// <summary>
    /// Null means no stimulus response was scored in this trial, for example after a press during
    /// fixation.
    /// </summary>
    public enum ResponseAccuracy {
        Null,
        Correct,
        Incorrect
    };

    /// <summary>
    /// PrePush marks a press during fixation. Null also covers responses on trials without a stop
    /// cue.
    /// </summary>
    public enum ResponseInhibition
    {
        Null,
        Inhibited,
        FailedToInhibit,
        PrePush
    };

    public event Action onShowFixate;
    public event Action<int> onShowStimulus;
    public event Action<int, bool, ResponseAccuracy, ResponseInhibition> onUserResponded;
    public event Action<StopTaskDataEvent> onUserRespondedData;
    public event Action onShowStop;
    public event Action onHideStimulus;
    public event Action onBeginBlockIntermission;
    public event Action onEndBlockIntermission;
    public event Action onAssessmentEnded;
    public event Action<string> onDebugMsg;
    public event GameSummaryEvent onCollectGameData;

    private float _currentStopDelay = 0.0f;
    /// <summary>
    /// Stop-signal delay in seconds, the value the staircase moves. The setter clamps negatives, so
    /// with a delta of 0.05 a value of 0.03 lowered once is stored as 0.
    /// </summary>
    public float currentStopDelay {
        get { return _currentStopDelay; }
        set {
            float min = 0.0f;
            if (value < min) {
                _currentStopDelay = min;
            } else {
                _currentStopDelay = value;
            }
        }
    }
    private ResponseAccuracy responseAccuracy = ResponseAccuracy.Null;
    private ResponseInhibition responseInhibition = ResponseInhibition.Null;
    /// <summary>
    /// Set when the stop cue appears in the current trial and cleared in NextTrial. It decides
    /// whether a press on a stop trial counts as FailedToInhibit or moves the stop to a later
    /// trial.
    /// </summary>
    private bool stopShown = false;

    /// <summary>
    /// A null config falls back to the defaults, and the starting delay goes through the clamping
    /// setter.
    /// </summary>
    public StopTaskProtocol(StopTaskProtocolConfig config = null)
    {
        var c = (config != null) ? config : new StopTaskProtocolConfig();
        this.config = c;
        this.currentStopDelay = c.initialStopDelay;

        this.dataManager = new StopTaskProtocolDataManager(this.config as StopTaskProtocolConfig);
    }

    /// <summary>
    /// Resets to the first trial of the first block and builds the block's stop-trial pattern.
    /// Later blocks reuse and reshuffle the same list in NextTrial.
    /// </summary>
    private void InitializeAssessment()
    {
        currentTrialInBlock = 0;
        currentBlock = 0;
        PopulateTargetTrials();
        isEnded = false;
    }

    /// <summary>
    /// Starts at -1 because UserRespondedFreeform increments the counter before tagging each trial,
    /// so the first recorded freeform trial is 0. No stop-trial pattern is built here.
    /// </summary>
    private void InitializeFreeform()
    {
        currentTrialInBlock = -1;
        currentBlock = 0;
        isEnded = false;
    }

    /// <summary>
    /// Pause, Resume, Stop and the assessment timestamps all read this stopwatch.
    /// </summary>
    private void StartCommon()
    {
        stopwatch = new Stopwatch();
        stopwatch.Start();
    }

    public override void StartAssessment()
    {
        var c = config as StopTaskProtocolConfig;
        var msg = string.Format("StopTaskProtocol.StartAssessment() :::\n{0} trials x {1} blocks, {2} stops per block",
            c.trialsPerBlock, c.blocksPerAssessment, c.targetsPerBlock);
        if (onDebugMsg != null) {
            onDebugMsg(msg);
        }

        InitializeAssessment();
        StartCommon();

        // Set last, so Update starts driving trials only after the pattern and stopwatch are
        // ready.
        IsStartedAssessment = true;
    }

    public void StartFreeform()
    {
        var c = config as StopTaskProtocolConfig;
        var msg = string.Format("StopTaskProtocol.StartFreeform() :::\nNOT APPLICABLE:: {0} trials x {1} blocks, {2} stops per block",
            c.trialsPerBlock, c.blocksPerAssessment, c.targetsPerBlock);
        if (onDebugMsg != null) {
            onDebugMsg(msg);
        }

        InitializeFreeform();
        StartCommon();

        IsStartedFreeform = true;
    }

    /// <summary>
    /// Fills one entry per trial, with the first targetsPerBlock entries true, then shuffles. With
    /// the defaults that places 6 stop trials randomly among 24.
    /// </summary>
    private void PopulateTargetTrials()
    {
        isATargetTrial.Clear();
        var c = config as StopTaskProtocolConfig;
        for (var i = 0; i < c.trialsPerBlock; ++i) {
            isATargetTrial.Add(i < c.targetsPerBlock);
        }
        Utils.Shuffle(isATargetTrial);
        DebugUtils.Log("StopTask populate new block : " + currentBlock + "\n" + Utils.GetBools(isATargetTrial) + "\n trialsPerBlock: " + c.trialsPerBlock + "\n targetsPerBlock: " + c.targetsPerBlock + "\n isATargetTrial.Count: " + isATargetTrial.Count);
    }

    /// <summary>
    /// Moves a target from trial to the first later non-target trial and returns true. It returns
    /// false when the index is past the list, the trial is not a target, or every later trial is
    /// already a target. For example, T,F,T at trial 0 becomes F,T,T, and the block's target count
    /// is unchanged.
    /// </summary>
    private bool RescheduleStopTrial(int trial)
    {
        if (trial >= isATargetTrial.Count) {
            return false;
        }
        // cannot reschedule a "false" trial
        if (!isATargetTrial[trial]) {
            return false;
        }
        for (int i = trial + 1; i < isATargetTrial.Count; ++i) {
            if (!isATargetTrial[i]) {
                // swap them .. this == true, that == false
                isATargetTrial[trial] = false;
                isATargetTrial[i] = true;
                return true;
            }
        }
        return false;
    }

    public string GetStopTrials()
    {
        return Utils.GetContents(isATargetTrial);
    }

    /// <summary>
    /// Picks a random stimulus and a stop flag with even odds before delegating.
    /// </summary>
    public StopTaskDataEvent GetNextStimulusFreeform()
    {
        var stimulus = random.Next(config.stimulusSetSize);
        var isStop = random.Next(2) != 0;
        return GetNextStimulusFreeform(stimulus, isStop, currentStopDelay);
    }

    /// <summary>
    /// An out-of-range stimulus, including the default -1, is replaced by a random one. The event
    /// has no trial indexes and is not stored yet; UserRespondedFreeform fills these in and adds
    /// it. Its begin time is tCurrent, the time of the last Update, and its close time is filled at
    /// the next Update.
    /// </summary>
    public StopTaskDataEvent GetNextStimulusFreeform(int stimulus = -1, bool isStop = false, float stopSignalDelay = 0f)
    {
        if ((stimulus < 0) || (stimulus >= config.stimulusSetSize)) {
            stimulus = random.Next(config.stimulusSetSize);
        }

        var stimulusEvent = new StopTaskDataEvent(StopTaskDataEvent.EventType.Stimulus, -1, -1, -1, ResponseAccuracy.Null, ResponseInhibition.Null, stimulus, -1, this.tCurrent, -1f, -1f, -1f);
        waitingForUpdateBeginClose.Add(stimulusEvent);

        // notify external that stimulus is on
        if (onShowStimulus != null) {
            onShowStimulus(stimulus);
        }

        return stimulusEvent;
    }

    /// <summary>
    /// Copies the stimulus's begin times and ends at tCurrent. If no Update has run since the
    /// stimulus was made, the copied beginTimeClose is still -1, which UserRespondedFreeform later
    /// patches.
    /// </summary>
    public StopTaskDataEvent GetStopEventFreeform(StopTaskDataEvent stimulusEvent, float stopSignalDelay = 0f)
    {
        if (stimulusEvent == null) {
            throw new NotImplementedException("GetStopEventFreeform() could not populate Stop event's BeginTime because passed in stimulusEvent is null!");
        }
        var stopEvent = new StopTaskDataEvent(StopTaskDataEvent.EventType.Stop, -1, -1, -1, ResponseAccuracy.Null, ResponseInhibition.Null, -1, -1, stimulusEvent.beginTime, stimulusEvent.beginTimeClose, this.tCurrent, -1);
        waitingForUpdateEndClose.Add(stopEvent);

        return stopEvent;
    }

    /// <summary>
    /// Freezing the stopwatch also freezes the trial timer, since Update derives elapsed time from
    /// it. Does nothing before a start.
    /// </summary>
    public override void Pause()
    {
        if (stopwatch == null) {
            return;
        }
        stopwatch.Stop();
    }

    public override void Resume()
    {
        if (stopwatch == null) {
            return;
        }
        stopwatch.Start();
    }

    /// <summary>
    /// Ends the session once: scores the data, builds the JSON, uploads it for signed-in users,
    /// then raises onAssessmentEnded. It does nothing if no session was ever started or it has
    /// already ended.
    /// </summary>
    public override void Stop()
    {
        if (stopwatch == null || isEnded) {
            return;
        }
        stopwatch.Stop();

        // -----------------
        // stop protocol
        this.isEnded = true;
        var stopDataManager = this.dataManager as StopTaskProtocolDataManager;

        if (onCollectGameData != null) {
            var gameData = onCollectGameData();
            if (gameData == null) {
                gameData = new GameSummaryData();
            }
            // Keeps a play time the game reported and falls back to the stopwatch only when the
            // game reported 0.
            if (gameData.playSeconds == 0) {
                gameData.playSeconds = (int)stopwatch.ElapsedSeconds();
            }
            stopDataManager.SetGameSummaryData(gameData);
        } else {
            DebugUtils.LogWarning("Event missing, cannot collect any game summary data from game!");
        }

        stopDataManager.CalculateMeasures();

        // A freeform session is tagged as remediation, and any other session as NIH.
        var purpose = this.IsStartedFreeform ? AbstractProtocolDataManager.TaskPurpose.Remediation : AbstractProtocolDataManager.TaskPurpose.NIH;
        stopDataManager.jsonDataText = stopDataManager.CreateJsonDataText(purpose);

        if (Save.signedIn) {
            WebTools.Instantiate().SendResults(stopDataManager.jsonDataText, this.SaveLocallyIfFail, null);
        }

        // -----------------
        // notify
        if (onAssessmentEnded != null) {
            onAssessmentEnded();
        }
    }

    private void BeginIntermission()
    {
        // While this is set, UpdateAssessment and UpdateFreeform return early until timer reaches
        // intermissionDuration.
        inIntermission = true;
        if (onBeginBlockIntermission != null) {
            onBeginBlockIntermission();
        }
    }

    private void EndIntermission()
    {
        inIntermission = false;
        // Subtracts rather than zeroes, so time past the intermission carries into the next trial.
        // For example, timer 10.02 with a 10-second intermission leaves 0.02.
        timer -= config.intermissionDuration;
        if (onEndBlockIntermission != null) {
            onEndBlockIntermission();
        }
    }

    /// <summary>
    /// At a block's end this either ends the session or starts an intermission and reshuffles the
    /// same target list. The list is not rebuilt, so a target that UserResponded turned into a
    /// non-target stays missing in later blocks. Every call then resets the per-trial state, so the
    /// next step shows a fixation.
    /// </summary>
    private void NextTrial()
    {
        currentTrialInBlock++;

        if (currentTrialInBlock >= config.trialsPerBlock) {
            currentTrialInBlock = 0;
            currentBlock++;

            if (currentBlock >= config.blocksPerAssessment) {
                // stop, stop! Don't shuffle
                Stop();
            } else {
                BeginIntermission();
                Utils.Shuffle(isATargetTrial);
                DebugUtils.Log("StopTask shuffle new block : " + currentBlock + "\n" + Utils.GetBools(isATargetTrial) + "\n trialsPerBlock: " + config.trialsPerBlock + "\n targetsPerBlock: " + config.targetsPerBlock + "\n isATargetTrial.Count: " + isATargetTrial.Count);
            }
        }

        trialState = TrialState.New;
        currentStimulus = -1;
        stopShown = false;
        userResponded = false;
        responseAccuracy = ResponseAccuracy.Null;
        responseInhibition = ResponseInhibition.Null;
        fixateEvent = null;
        stimulusEvent = null;
    }

    /// <summary>
    /// Raises onShowStop and records a Stop event whose end time is the cue time. UpdateAssessment
    /// calls this only after ShowStimulus has set stimulusEvent.
    /// </summary>
    private void ShowStop()
    {
        if (onShowStop != null) {
            onShowStop();
        }

        // Created before its begin times exist, then filled from stimulusEvent, which the
        // assessment shows first.
        var stopEvent = new StopTaskDataEvent(StopTaskDataEvent.EventType.Stop, this.currentTrialInBlock, this.currentBlock, this.currentTrial, ResponseAccuracy.Null, ResponseInhibition.Null, -1, -1, -1, -1, this.stopwatch.ElapsedSeconds(), -1);
        dataManager.AddData(stopEvent);
        waitingForUpdateEndClose.Add(stopEvent);
        if (stimulusEvent != null) {
            stopEvent.beginTime = stimulusEvent.beginTime;
            stopEvent.beginTimeClose = stimulusEvent.beginTimeClose;
        } else {
            throw new NotImplementedException("Could not populate Stop event's BeginTime because cached event is null!\nIs the stop delay negative?");
        }
    }

    /// <summary>
    /// Records the Fixate event and keeps it so ShowStimulus can end it at stimulus onset.
    /// </summary>
    private void ShowFixate()
    {
        if (onShowFixate != null) {
            onShowFixate();
        }

        var fixEvent = new StopTaskDataEvent(StopTaskDataEvent.EventType.Fixate, this.currentTrialInBlock, this.currentBlock, this.currentTrial, ResponseAccuracy.Null, ResponseInhibition.Null, -1, -1, stopwatch.ElapsedSeconds(), -1, -1, -1);
        dataManager.AddData(fixEvent);
        waitingForUpdateBeginClose.Add(fixEvent);
        fixateEvent = fixEvent;
    }

    /// <summary>
    /// Picks a random stimulus in [0, stimulusSetSize) and records it. The fixation ends at the
    /// same instant the stimulus begins, and both get close times at the next Update. ShowFixate
    /// must have run earlier in the trial, since fixateEvent is dereferenced.
    /// </summary>
    private void ShowStimulus()
    {
        currentStimulus = random.Next(config.stimulusSetSize);
        if (onShowStimulus != null) {
            onShowStimulus(currentStimulus);
        }

        var stimEvent = new StopTaskDataEvent(StopTaskDataEvent.EventType.Stimulus, this.currentTrialInBlock, this.currentBlock, this.currentTrial, ResponseAccuracy.Null, ResponseInhibition.Null, this.currentStimulus, -1, this.stopwatch.ElapsedSeconds(), -1, -1, -1);
        this.dataManager.AddData(stimEvent);
        waitingForUpdateBeginClose.Add(stimEvent);
        stimulusEvent = stimEvent;

        this.fixateEvent.endTime = this.stimulusEvent.beginTime;
        waitingForUpdateEndClose.Add(fixateEvent);
    }

    /// <summary>
    /// Raises the delay when a stop trial ends with no press at all; with the defaults, 0.25
    /// becomes 0.30. A press during fixation also sets userResponded, so it blocks the increase.
    /// </summary>
    private void HideStimulus()
    {
        var c = config as StopTaskProtocolConfig;
        if (onHideStimulus != null) {
            onHideStimulus();
        }
        if (isATargetTrial[currentTrialInBlock] && !userResponded) {
            currentStopDelay += c.stopDelayDelta;
        }

        // after a "while", the stimulus is no longer visible
        this.stimulusEvent.endTime = stopwatch.ElapsedSeconds();
        waitingForUpdateEndClose.Add(stimulusEvent);
    }

    /// <summary>
    /// Records one freeform trial from a caller-supplied stimulus event and optional stop event. A
    /// null stimulus records nothing and does not advance the trial count. A stop event marks the
    /// trial FailedToInhibit unless noResponse is set.
    /// </summary>
    public void UserRespondedFreeform(int response, StopTaskDataEventPair eventPair, bool noResponse = false)
    {
        if (!IsStartedFreeform) {
            DebugUtils.LogError(string.Format("Protocol cannot accept UserRespondedFreeform() API call, because StartRemediation() was not called!\n"));
            return;
        }

        var c = config as StopTaskProtocolConfig;
        var stimulusEvent = eventPair.stimulusEvent;
        var stopEvent = eventPair.stopEvent;

        // sanitize incomplete trials
        if (stimulusEvent == null) {
            return;
        }

        // Incremented before tagging, so the first trial after StartFreeform is 0.
        this.currentTrialInBlock++;
        stimulusEvent.trialInBlock = currentTrialInBlock;
        stimulusEvent.trialCumulative = currentTrial;
        stimulusEvent.block = currentBlock;
        stimulusEvent.endTime = this.tCurrent;
        waitingForUpdateEndClose.Add(stimulusEvent);        
        this.dataManager.AddData(stimulusEvent);

        this.responseAccuracy = ResponseAccuracy.Null;
        this.responseInhibition = ResponseInhibition.Null;

        // if user hit correct button: true
        // if user hit incorrect button: false
        // same as in regular StopTask
        this.responseAccuracy = (response == stimulusEvent.stimulus) ? ResponseAccuracy.Correct : ResponseAccuracy.Incorrect;
        if (stopEvent != null) {
            if (noResponse) {
                // '-1' responseKey shows as "inhibited"
            } else {
                this.responseInhibition = ResponseInhibition.FailedToInhibit;
            }

            stopEvent.trialInBlock = currentTrialInBlock;
            stopEvent.trialCumulative = currentTrial;
            stopEvent.block = currentBlock;
            // HACK - STUPID Stop event where it uses erroneous data from this.stimulusEvent
            // Here's where we inject the proper beginTimeClose using the stimulusEvent
            if (stopEvent.beginTimeClose == -1) {
                // Covers the case where GetStopEventFreeform copied the stimulus's close time
                // before any Update had stamped it.
                stopEvent.beginTimeClose = stimulusEvent.beginTimeClose;
            }
            this.dataManager.AddData(stopEvent);
        }

        // A response event is stored only for a real press with a key inside the stimulus range.
        // For example, key 2 with a set size of 2 is dropped, though its accuracy was still
        // computed.
        if (!noResponse && (response >= 0) && (response < c.stimulusSetSize)) {
            var responseEvent = new StopTaskDataEvent(StopTaskDataEvent.EventType.Response, currentTrialInBlock, this.currentBlock, this.currentTrial, this.responseAccuracy, this.responseInhibition, stimulusEvent.stimulus, response, stimulusEvent.beginTime, stimulusEvent.beginTimeClose, -1, -1);
            responseEvent.endTime = this.tCurrent;
            waitingForUpdateEndClose.Add(responseEvent);
            this.dataManager.AddData(responseEvent);
        }
    }

    /// <summary>
    /// Scores only the first press of an assessment trial and ignores presses before fixation
    /// starts or after the stimulus is hidden. A press during fixation is recorded as PrePush with
    /// no accuracy. On a stop trial a press lowers the delay, and if the cue has not appeared yet,
    /// the stop moves to a later non-target trial or is dropped from this block.
    /// </summary>
    public override void UserResponded(int response)
    {
        if ((trialState == TrialState.New) || (trialState == TrialState.Done)) {
            return;
        }
        if (responseInhibition == ResponseInhibition.PrePush) {
            return;
        }
        if (userResponded) {
            return;
        }

        userResponded = true;

        if (trialState == TrialState.Fixate) {
            responseInhibition = ResponseInhibition.PrePush;
        }

        if (trialState == TrialState.Stimulus) {
            // if user hit correct button: true
            // if user hit incorrect button: false
            responseAccuracy = (response == currentStimulus) ? ResponseAccuracy.Correct : ResponseAccuracy.Incorrect;

            var c = config as StopTaskProtocolConfig;
            if (isATargetTrial[currentTrialInBlock]) {
                // if we didn't show the stop signal yet, then this is a no problem situation
                if (stopShown) {
                    responseInhibition = ResponseInhibition.FailedToInhibit;
                    // With the defaults, 0.25 becomes 0.20.
                    currentStopDelay -= c.stopDelayDelta;
                } else {
                    if (RescheduleStopTrial(currentTrialInBlock)) {
                        // all good
                    } else {
                        // user cannot inhibit anymore, so treat this trial as a non-inhibition
                        isATargetTrial[currentTrialInBlock] = false;
                    }
                    // Lowered whether or not the stop could be moved.
                    currentStopDelay -= c.stopDelayDelta;
                }
            }
        }

        // The end time is the press time. Begin times come from the stimulus below, so a PrePush
        // response keeps -1 begin times because stimulusEvent is still null.
        var responseEvent = new StopTaskDataEvent(StopTaskDataEvent.EventType.Response, this.currentTrialInBlock, this.currentBlock, this.currentTrial, responseAccuracy, this.responseInhibition, this.currentStimulus, response, -1, -1, stopwatch.ElapsedSeconds(), -1);
        this.dataManager.AddData(responseEvent);
        waitingForUpdateEndClose.Add(responseEvent);
        // Here's where we inject the proper beginTime and beginTimeClose using the stimulusEvent
        if (this.stimulusEvent != null) {
            responseEvent.beginTime = this.stimulusEvent.beginTime;
            responseEvent.beginTimeClose = this.stimulusEvent.beginTimeClose;
        }

        if (onUserResponded != null) {
            // Reports the trial's target flag after any rescheduling above, so a moved stop reads
            // false here.
            onUserResponded(response, isATargetTrial[currentTrialInBlock], responseAccuracy, responseInhibition);
        }
        if (onUserRespondedData != null) {
            onUserRespondedData(responseEvent);
        }
    }

    /// <summary>
    /// Close times are stamped with this frame's time before the trial logic runs, so events
    /// created during one frame are closed on the next frame. Stamping continues after the session
    /// ends, so events from the final step still get closed.
    /// </summary>
    public override void Update()
    {
        if (!this.IsStartedAssessment && !this.IsStartedFreeform) {
            return;
        }

        this.tPrevious = this.tCurrent;
        this.tCurrent = (float)stopwatch.Elapsed.TotalSeconds;
        // timer counts seconds since the current trial or intermission began and keeps any
        // overshoot carried from earlier steps.
        this.timer += (this.tCurrent - this.tPrevious);

        foreach (var e in waitingForUpdateBeginClose) {
            e.beginTimeClose = this.tCurrent;
        }
        waitingForUpdateBeginClose.Clear();
        foreach (var e in waitingForUpdateEndClose) {
            e.endTimeClose = this.tCurrent;
        }
        waitingForUpdateEndClose.Clear();

        if (this.isEnded) {
            return;
        }

        UpdateAssessment();
        UpdateFreeform();
    }

    public void EndOfFrameUpdate()
    {
    }

    /// <summary>
    /// Each call takes at most one step of the fixate, stimulus, hide and next-trial chain, so a
    /// long frame pushes later steps to following frames. With the defaults, the stimulus shows
    /// after timer 0.5, hides after 2.5, and the next trial starts after 3.5.
    /// </summary>
    private void UpdateAssessment()
    {
        if (!IsStartedAssessment) {
            return;
        }
        if (inIntermission) {
            if (timer < config.intermissionDuration) {
                return;
            }
            EndIntermission();
        }
        // The stop cue waits for the stimulus, even when currentStopDelay is 0 or a long frame
        // passes both times at once. For example, with fixate 0.5 and delay 0.25 it shows at
        // timer 0.75.
        if (isATargetTrial[currentTrialInBlock] && !stopShown && stimulusEvent != null && (timer > (config.fixateDuration + currentStopDelay))) {
            stopShown = true;
            ShowStop();
        }
        if (trialState == TrialState.New) {
            trialState = TrialState.Fixate;
            ShowFixate();
        } else if ((trialState == TrialState.Fixate) && (timer > config.fixateDuration)) {
            trialState = TrialState.Stimulus;
            ShowStimulus();
        } else if ((trialState == TrialState.Stimulus) && (timer > (config.stimulusDuration + config.fixateDuration))) {
            trialState = TrialState.Done;
            HideStimulus();
        } else if (timer > config.trialDuration) {
            NextTrial();
            // Subtracts the duration so overshoot carries over: timer 3.52 leaves 0.02, which also
            // starts any intermission that NextTrial began.
            timer -= config.trialDuration;
        }
    }

    /// <summary>
    /// Freeform trials are driven by the caller, so this only checks the intermission.
    /// </summary>
    private void UpdateFreeform()
    {
        if (!IsStartedFreeform) {
            return;
        }
        if (inIntermission) {
            if (timer < config.intermissionDuration) {
                return;
            }
            EndIntermission();
        }
    }

    /// <summary>
    /// Lets a freeform caller hand UserRespondedFreeform one trial's stimulus event and optional
    /// stop event.
    /// </summary>
    public class StopTaskDataEventPair
    {
        public StopTaskDataEvent stimulusEvent;
        public StopTaskDataEvent stopEvent;

        public StopTaskDataEventPair()
        {

        }
    }
}
