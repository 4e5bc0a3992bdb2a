/*
 * Stop-task settings, defaulting to 4 blocks of 24 trials with 6 stop cues each, and a 0.25-second
 * starting stop delay moved in steps of 0.05 seconds.
 */
using System;
using UnityEngine;

[Serializable]
public class StopTaskProtocolConfig : AbstractProtocolConfig
{
    public float initialStopDelay;
    public float stopDelayDelta;
    public float targetInhibitionProbability;

    public StopTaskProtocolConfig()
    {
        trialsPerBlock = 24;
        targetsPerBlock = 6;
        blocksPerAssessment = 4;
        stimulusSetSize = 2;
        trialDuration = 3.5f;
        fixateDuration = 0.5f;
        stimulusDuration = 2f;
        intermissionDuration = 10f;
        initialStopDelay = 0.25f;
        stopDelayDelta = 0.05f;
        targetInhibitionProbability = 0.5f;
    }
}
