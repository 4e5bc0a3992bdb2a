/*
 * Extends the trial event with an event kind, response accuracy and target flag, and places these
 * three as leading columns ahead of the inherited ones in both headings and values.
 */
using System.Collections.Generic;


public class NBackDataEvent : TrialDataEvent
{
	public enum EventType { Null, Fixate, Stimulus, Response }

	public EventType eventType;
	public NBackProtocol.ResponseAccuracy responseAccuracy;
	public bool isTarget;


	public NBackDataEvent(EventType eventType = EventType.Null, int trialInBlock = -1, int block = -1, int trialCumulative = -1, NBackProtocol.ResponseAccuracy responseAccuracy = NBackProtocol.ResponseAccuracy.Null, bool isTarget = false, int stimulus = -1, int response = -1, float beginTime = -1, float beginTimeClose = -1, float endTime = -1, float endTimeClose = -1) : base(trialInBlock, block, trialCumulative, stimulus, response, beginTime, beginTimeClose, endTime, endTimeClose)
	{
		this.eventType = eventType;
		this.responseAccuracy = responseAccuracy;
		this.isTarget = isTarget;
	}


	public override List<object> GetHeadingsList()
	{
		List<object> list = new List<object>();
		list.Add("Event");
		list.Add("Accuracy");
		list.Add("Is Target");

		list.AddRange(base.GetHeadingsList());

		return list;
	}


	/// <summary>
	/// Values must be added in the same order as the headings; a non-target is written as an empty
	/// cell rather than false.
	/// </summary>
	public override List<object> GetValuesList()
	{
		List<object> list = new List<object>();

		list.Add(eventType);
		list.Add(responseAccuracy);
		list.Add(isTarget ? "Target" : string.Empty);

		list.AddRange(base.GetValuesList());

		return list;
	}
}
