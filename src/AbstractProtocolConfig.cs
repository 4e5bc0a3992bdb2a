/*
 * Holds the block, trial, stimulus and timing settings of a protocol and derives totals from them.
 */
using UnityEngine;

using Stopwatch = System.Diagnostics.Stopwatch;

public class AbstractProtocolConfig
{
	public int trialsPerBlock;
	public int targetsPerBlock;
	public int blocksPerAssessment;
	public int stimulusSetSize;

	public float trialDuration;  // time between stimulus

	public float fixateDuration;
	public float stimulusDuration;

	public float intermissionDuration;



	public int totalTrials { get { return (trialsPerBlock * blocksPerAssessment); } }

	/// <summary>
	/// Float division, so 4 targets in 20 trials give 0.2.
	/// </summary>
	public float targetPercentage { get { return ((float)targetsPerBlock / (float)trialsPerBlock); } }
}
