using UnityEngine;

public static class ProcotolFactory
{
	/// <summary>
	/// Calls itself with the class name from the config, and loadProtocolConfig returns null, so
	/// config.protocolClassName throws before any protocol is made.
	/// </summary>
	public static IProtocolWelvavel createProtocol(string name)
	{		
		ProtocolConfigWelvavel config = ProtocolEngine.loadProtocolConfig(name);
		IProtocolWelvavel protocol = createProtocol(config.protocolClassName);
		protocol.init(config);
		return protocol;
	}
}
