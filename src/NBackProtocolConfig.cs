using System;
using UnityEngine;

[Serializable]
public class NBackProtocolConfig : AbstractProtocolConfig
{
	public int n;
	public int zeroBackTarget;
	public enum SymbolTypes
	{
		Random = 0,
		Colours = 1,
		Icons = 2,
		ColouredIcons = 3,
		Numbers = 4,
		Spacial = 5,
	}

	public SymbolTypes symbolType;

	///<summary>
	/// N: this is the n-back target.  Distracters will never appear within this
	/// time of a target trial: this is set to 0 for control tasks.
	/// TrialsPerBlock: this is how many stimuli to present per block,
	/// including distracters and targets
	/// TargetsPerBlock: this is how many targets to include per block.  Non-targets
	/// are thus automatically set to trialsPerBlock - targetsPerBlock.
	/// BlocksPerAssessment: how many blocks to show.
	/// StimulusSetSize: the total number of unique stimuli to present
	/// </summary>
	public NBackProtocolConfig()
	{
		n                  = 1;
		zeroBackTarget     = 0;
		trialsPerBlock     = 40;
		targetsPerBlock    = 10;
		blocksPerAssessment= 3;
		stimulusSetSize    = 4;
		trialDuration      = 3.5f;
		fixateDuration     = 0.5f;
		stimulusDuration   = 2.0f;
		intermissionDuration = 10;
	}
}
