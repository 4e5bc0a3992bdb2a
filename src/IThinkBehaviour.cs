/// <summary>
/// One parameterless call, Think, for a think behaviour to implement.
/// </summary>
public interface IThinkBehaviour
{
	void Think();
}
