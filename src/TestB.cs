/*
 * Declares a float-property interface and a component with two TestB(3) fields.
 */
using UnityEngine;

public interface ITestC
{
	float subProp { get; set; }
}

public class TestA : MonoBehaviour
{

	public TestB b = new TestB(3);
	public ITestC c = new TestB(3);
}
