/*
 * Collects a task's trial events and turns them, with score and play time, into a JSON record or a
 * delimited text table. Callers add events with AddData and set the game summary, then
 * CreateJsonDataText builds a fresh node from the subclass's task name and trial summary plus the
 * shared summaries, and serializes it. GetHumanReadableSummary reuses the node left by the last
 * CreateJsonDataText call. Both trial-by-trial builders read the same events and warnings list.
 */
using System.Collections.Generic;
using MiniJSON;

public abstract class AbstractProtocolDataManager {
	public enum TaskPurpose { Assessment, Remediation, Freeform, NIH }


	/// <summary>
	/// Common to all protocols; if defined in subclass definitions, returned value is overridden and subclass value is used; in that case substitute Base Class reference with subclass value in that subclass
	/// </summary>
	protected virtual string dataVersion { get { return dataVersionCommon; } }
	/// <summary>
	/// Shared by every subclass that does not override dataVersion; since it is static, changing it
	/// affects all of them at once.
	/// </summary>
	protected static string dataVersionCommon = "2.0.1";
	protected abstract string task { get; }

	public abstract Dictionary<string, object> CreateTrialSummaryNode();

	public List<TrialDataEvent> dataEvents = new List<TrialDataEvent>();


	public AbstractProtocolConfig config;


	protected bool completedAllTrials;
	protected int totalTrialsCount;
	protected int targetTrialsCount;
	protected int nonTargetTrialsCount;
	protected float targetPercentage;  // 0.20
	protected float actualTargetPercentage;
	protected float meanCorrectResponseTime;
	protected float stdDevCRT;  // standard deviation of correct response times
	protected float meanIncorrectResponseTime;
	protected float stdDevIRT;
	protected int score;
	protected int playDuration;
	protected Dictionary<string, object> jsonDataNode = new Dictionary<string, object>();
	public string jsonDataText;
	protected List<string> warnings = new List<string>();



	public void AddData(TrialDataEvent data) { dataEvents.Add(data); }


	public void SetGameSummaryData(int score, int playSeconds, int totalPlaySeconds)
	{
		this.score = score;
		this.playDuration = playSeconds;
	}


	public void SetGameSummaryData(AbstractProtocol.GameSummaryData data)
	{
		if (data == null) return;

		this.score = data.score;
		this.playDuration = data.playSeconds;
	}


	/// <summary>
	/// Starts a new node on each call, so keys from an earlier call never linger; Dictionary.Add
	/// throws if the analytics node repeats a key added before it.
	/// </summary>
	public virtual string CreateJsonDataText(TaskPurpose purpose)
	{
		jsonDataNode = new Dictionary<string, object>();

		jsonDataNode.Add("source", "NinjaReflexes");
		jsonDataNode.Add("observationPurpose", purpose);
		jsonDataNode.Add("observationTask", task);

		jsonDataNode.Add("createdAt", System.DateTime.UtcNow.ToString("yyyy'-'MM'-'dd'T'HH':'mm':'ss.fffK"));

		foreach (KeyValuePair<string, object> pair in WebTools.CreateJsonAnaylticsNode())
			jsonDataNode.Add(pair.Key, pair.Value);

		// Pre-increments the shared counter, so every call, even a repeated one for the same data,
		// takes the next number: 41 becomes 42 and 42 is written.
		jsonDataNode.Add("sequenceNumber", ++Save.sequenceNumber);
		jsonDataNode.Add("buildVersion", BuildVersion.buildVersion);

		jsonDataNode.Add("dataVersion", dataVersion);
		jsonDataNode.Add("trialSummary", CreateTrialSummaryNode());
		jsonDataNode.Add("gameSummary", CreateGameSummaryNode());

		// The trial-by-trial block is left out entirely when it has no warning, columns or data.
		var trialByTrial = CreateTrialByTrialNode();
		if (trialByTrial.Count > 0)
			jsonDataNode.Add("trialByTrial", trialByTrial);

		return Json.Serialize(jsonDataNode);
	}

	public string GetHumanReadableSummary()
	{
		// Drops userData from the node built by the most recent CreateJsonDataText call; before
		// any such call the node is empty and this serializes an empty object.
		jsonDataNode.Remove("userData");
		return Json.Serialize(jsonDataNode);
	}


	public Dictionary<string, object> CreateGameSummaryNode()
	{
		return new Dictionary<string, object> {
			{ "score", score },
			{ "playDuration", playDuration },
		};
	}


	public Dictionary<string, object> CreateTrialByTrialNode(List<TrialDataEvent> events = null)
	{
		if (events == null) events = dataEvents;

		Dictionary < string, object > node = new Dictionary<string, object>();

		List<object> columnsList = new List<object>();
		// Column headings come from the first event only, so every event in the list is expected
		// to produce values in the same column order.
		if (events != null && events.Count > 0)
			columnsList = events[0].GetHeadingsList();

		List<List<object>> dataEventsList = new List<List<object>>();
		foreach (TrialDataEvent dataEvent in events)
		{
			dataEventsList.Add(dataEvent.GetValuesList());
		}

		string warningText = string.Empty;
		// The warning text, a fixed note followed by one warning per line, is added only when
		// warnings exist.
		if (warnings.Count > 0)
		{
			warningText = "NOTE: Trials containing any events with incomplete time values (-1) are preserved in trial-by-trial data, but are omitted from summary calculations." + System.Environment.NewLine;
			foreach (string warning in warnings)
			{
				warningText += warning + System.Environment.NewLine;
			}

			node.Add("warning", warningText);  // include in json dict only if exists
		}

		if (columnsList.Count > 0)
		{
			node.Add("columns", columnsList);
		}

		if (dataEventsList.Count > 0)
		{
			node.Add("data", dataEventsList);
		}


		return node;
	}


	public string GetTrialByTrialString(List<TrialDataEvent> events = null)
	{
		if (events == null) events = dataEvents;

		string str = string.Empty;

		if (events.Count > 0)
			str = events[0].GetHeadingsString(string.Empty) + System.Environment.NewLine;

		foreach (TrialDataEvent dataEvent in events)
		{
			str += dataEvent.GetValuesString(string.Empty) + System.Environment.NewLine;
		}


		if (warnings.Count > 0)
		{
			str += System.Environment.NewLine;
			str += "NOTE: Trials containing any events with incomplete time values (-1) are preserved in trial-by-trial data, but are omitted from summary calculations." + System.Environment.NewLine;
			foreach (string warning in warnings)
			{
				str += warning + System.Environment.NewLine;
			}
		}

		return str;
	}
}
