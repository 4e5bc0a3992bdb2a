/*
 * Adds stop-task settings to the base config as plain integer auto-properties, with no defaults or
 * validation, so each reads as zero until it is set.
 */
using UnityEngine;

public class StopTaskProtocolConfigWelvavel : ProtocolConfigWelvavel
{
	public StopTaskProtocolConfigWelvavel()
	{
	}

	/* Variables */
	// these may be publicly set and retrieved
	
	public int targetInhibitionProbability { get; set; }
	
	public int stimulusTypes { get; set; }
	
	public int initialStopDelay { get; set; }
	
	public int stopDelayDelta { get; set; }
	
	public int blockCount { get; set; }

	public int trialCount { get; set; }

	public int stopsPerBlock { get; set; }
	
	public int trialInterval { get; set; }

	public int fixateInterval { get; set; }     //Unused

	public int stimulusShowTime { get; set; }   //Unused

}
