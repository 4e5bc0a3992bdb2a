/// <summary>
/// A parameterless callback type, and an interface whose only call is init, taking a
/// ProtocolConfigWelvavel.
/// </summary>
public delegate void GameCompleteDelegate();

public interface IProtocolWelvavel
{
	void init(ProtocolConfigWelvavel config);
}
