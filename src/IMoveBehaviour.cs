/// <summary>
/// One parameterless call, Move, for a move behaviour to implement.
/// </summary>
public interface IMoveBehaviour
{
	void Move();
}
