/*
 * Holds one stop task event, adding its event kind, accuracy and inhibition to the shared trial
 * fields and exporting them as a row. GetHeadingsList and GetValuesList must put columns in the
 * same order: event, accuracy, inhibition, then the base columns.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Event that stores all Stop Task-specific data.
/// </summary>
public class StopTaskDataEvent : TrialDataEvent
{
    // Stop Task-specific members.
    public EventType eventType;
    public StopTaskProtocol.ResponseAccuracy responseAccuracy;
    public StopTaskProtocol.ResponseInhibition responseInhibition;

    /// <summary>
    /// Every argument is optional; unset numbers default to -1 and enums to Null, which the value
    /// export treats as empty.
    /// </summary>
    public StopTaskDataEvent(EventType eventType = EventType.Null, int trialInBlock = -1, int block = -1, int trialCumulative = -1,
        StopTaskProtocol.ResponseAccuracy responseAccuracy = StopTaskProtocol.ResponseAccuracy.Null,
        StopTaskProtocol.ResponseInhibition responseInhibition = StopTaskProtocol.ResponseInhibition.Null, 
        int stimulus = -1, int response = -1, float beginTime = -1, float beginTimeClose = -1,
        float endTime = -1, float endTimeClose = -1)
        : base(trialInBlock, block, trialCumulative, stimulus, response, beginTime, beginTimeClose, endTime, endTimeClose)
    {
        this.eventType = eventType;
        this.responseAccuracy = responseAccuracy;
        this.responseInhibition = responseInhibition;
    }

    // export to CSV
    public override List<object> GetHeadingsList()
    {
        var list = new List<object> { };

        list.Add("Event");

        list.Add("Accuracy");
        list.Add("Inhibition");

        list.AddRange(base.GetHeadingsList());
        return list;
    }

    public override List<object> GetValuesList()
    {
        var list = new List<object> { };

        list.Add(this.eventType);

        // A Null accuracy is written as null rather than the enum name, so unset fields stay empty
        // in the row.
        if (responseAccuracy == StopTaskProtocol.ResponseAccuracy.Null)
        {
            list.Add(null);
        }
        else
        {
            list.Add(this.responseAccuracy);
        }

        if (responseInhibition == StopTaskProtocol.ResponseInhibition.Null)
        {
            list.Add(null);
        }
        else
        {
            list.Add(this.responseInhibition);
        }


        // Base values come last to match the heading order.
        list.AddRange(base.GetValuesList());
        return list;
    }

    public enum EventType
    {
        /// <summary>
        /// Null is zero, so it is also the enum's default value.
        /// </summary>
        Null = 0,
        Fixate = 1,
        Stimulus = 2,
        Stop = 3,
        Response = 4,
    }
}
