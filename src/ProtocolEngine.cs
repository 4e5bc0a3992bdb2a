/*
 * Static helpers: config loading returns null and result saving does nothing.
 */
using UnityEngine;

public static class ProtocolEngine 
{
	public static ProtocolConfigWelvavel loadProtocolConfig(string protocolName)
	{
        return null;
	}

    public static void saveResults(UserContext userContext, string jsonResults)
	{
	}
}
