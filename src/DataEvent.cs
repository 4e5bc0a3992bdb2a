/*
 * Holds an event's begin and end times alongside a second pair marked Close, derives errors and
 * span from them, and renders headings and values either as lists for JSON or as delimited
 * strings. Subclasses extend the two list methods, and the string forms follow from them.
 */
using System;
using System.Collections.Generic;


/// <summary>
/// Performs calculations on and makes available data about accuracy of task subject response at both event level & its serialization/deserialization.
/// </summary>
public class DataEvent
{
    public static string delimiter = "\t";  // file write event data separator


	public float beginTime;  // seconds
	public float endTime;    // seconds
	public float beginTimeClose;
	public float endTimeClose;


	/// <summary>
	/// For example, beginTime 1.000 and beginTimeClose 1.016 give a beginError of 0.016; a negative
	/// value means the Close time came first.
	/// </summary>
	public float beginError       { get { return (beginTimeClose - beginTime); } }

	public float endError         { get { return (endTimeClose - endTime); } }

	public float span             { get { return (endTime - beginTime); } }

	/// <summary>
	/// Sums absolute errors so they cannot cancel: a begin error of -0.010 and an end error of
	/// 0.020 give 0.030.
	/// </summary>
	public float spanError        { get { return (Math.Abs(beginError) + Math.Abs(endError)); } }


	public DataEvent(float beginTime = -1, float beginTimeClose = -1, float endTime = -1, float endTimeClose = -1)
	{
		this.beginTime = beginTime;
		this.endTime = endTime;
		this.beginTimeClose = beginTimeClose;
		this.endTimeClose = endTimeClose;
	}


	public virtual List<object> GetHeadingsList()
	{
		return new List<object> { "Begin (s)", "Begin Close (s)", "Begin Error (s)", "End (s)", "End Close (s)", "End Error (s)", "Span (s)", "Span Error (s)" };
	}


	public virtual List<object> GetValuesList()
	{
		return new List<object> { Math.Round(beginTime, 3), Math.Round(beginTimeClose, 3), Math.Round(beginError, 3), Math.Round(endTime, 3), Math.Round(endTimeClose, 3), Math.Round(endError, 3), Math.Round(span, 3), Math.Round(spanError, 3) };
	}


	/// <summary>
	/// An empty delimiter argument selects the shared tab; every item, including the last, is
	/// followed by the delimiter.
	/// </summary>
	protected string GetString(List<object> list, string tempDelimiter = "")
	{
		if (tempDelimiter == string.Empty)
			tempDelimiter = delimiter;

		string s = string.Empty;

		foreach (object o in list)
		{
			if (o == null)
				s += tempDelimiter;

			else if (o is int && (int)o == -1)  // an int of -1 marks data that is not available and is left blank
				s += tempDelimiter;

			else if (o is float)
				s += string.Format("{0:0.000}", o) + tempDelimiter;

			else
				s += o.ToString() + tempDelimiter;
		}

		return s;
	}


	public virtual string GetHeadingsString(string tempDelimiter = "")
	{
		return GetString(GetHeadingsList(), tempDelimiter);
	}


	public virtual string GetValuesString(string tempDelimiter = "")
	{
		return GetString(GetValuesList(), tempDelimiter);
	}
}
