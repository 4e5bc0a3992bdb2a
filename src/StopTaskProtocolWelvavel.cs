/*
 * Inherits the base protocol's empty behaviour and declares delegate types for fixate, stimulus
 * and stop display; its three registration methods ignore the delegate they receive.
 */
using UnityEngine;

public class StopTaskProtocolWelvavel : AbstractProtocolWelvavel
{
	public StopTaskProtocolWelvavel()
	{
	}

	public void addShowFixateDelegate(StopTaskProtocolWelvavel.ShowFixateDelegate showFixateDelegate)			//Unused
	{
	}

	public void addShowStimulusDelegate(StopTaskProtocolWelvavel.ShowStimulusDelegate showStimulusDelegate)
	{
	}

	public void addShowStopDelegate(StopTaskProtocolWelvavel.ShowStopDelegate showStopDelegate)
	{
	}

	public delegate void ShowFixateDelegate ();                     //Unused

	public delegate void ShowStimulusDelegate (int index);

	public delegate void ShowStopDelegate (int index);
}
