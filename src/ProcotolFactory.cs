using UnityEngine;

public static class ProcotolFactory
{
	/// <summary>
	/// Makes the class named in the config and hands it the config. loadProtocolConfig returns
	/// null, so config.protocolClassName throws before any protocol is made.
	/// </summary>
	public static IProtocolWelvavel createProtocol(string name)
	{		
		ProtocolConfigWelvavel config = ProtocolEngine.loadProtocolConfig(name);
		IProtocolWelvavel protocol = (IProtocolWelvavel)System.Activator.CreateInstance(System.Type.GetType(config.protocolClassName));
		protocol.init(config);
		return protocol;
	}
}
