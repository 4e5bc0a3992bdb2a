using UnityEngine;

/// <summary>
/// Names a protocol and the class that runs it.
/// </summary>
public class ProtocolConfigWelvavel
{
    public ProtocolConfigWelvavel()
	{		
	}

	/* Variables */
	// these may be publicly set and retrieved
	
	public string protocol { get; set; }

	public string protocolClassName { get; set; }

}
