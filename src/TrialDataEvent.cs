/*
 * Trial event that adds block, trial, stimulus and response numbers to the base timing event, with
 * every field defaulting to -1 for unset. Headings and values are built in matching order, trial
 * fields first and then the base class's entries, so the two lists line up as columns.
 */
using System.Collections.Generic;

public class TrialDataEvent : DataEvent {

    public int trialInBlock;
    public int block;
    public int trialCumulative;
    public int stimulus;
    public int response;

    public TrialDataEvent (int trialInBlock = -1, int block = -1, int trialCumulative= -1, int stimulus = -1, int response = -1, 
        float beginTime = -1, float beginTimeClose = -1, float endTime = -1, float endTimeClose = -1) 
        : base(beginTime, beginTimeClose, endTime, endTimeClose) {

        this.trialInBlock = trialInBlock;
        this.block = block;
        this.trialCumulative = trialCumulative;
        this.stimulus = stimulus;
        this.response = response;
    }

    public override List<object> GetHeadingsList() {
        List<object> datalist = new List<object>();

        datalist.Add("Cumulative Trial");
        datalist.Add("Trial In Block");
        datalist.Add("Block");
        datalist.Add("Stimulus");
        datalist.Add("Response");

        datalist.AddRange(base.GetHeadingsList());

        return datalist;
    }

    public override List<object> GetValuesList() {
        List<object> datalist = new List<object>();

        // The cumulative trial comes first here, as it does in the headings list rather than in
        // field order; both lists must change together to stay aligned.
        datalist.Add(trialCumulative);
        datalist.Add(trialInBlock);
        datalist.Add(block);
        datalist.Add(stimulus);
        datalist.Add(response);

        datalist.AddRange(base.GetValuesList());

        return datalist;
    }


}
