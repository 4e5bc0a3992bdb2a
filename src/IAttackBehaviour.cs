/// <summary>
/// Two parameterless calls, Attack and Exit, for an attack behaviour to implement.
/// </summary>
public interface IAttackBehaviour
{
	void Attack();
	void Exit();
}
