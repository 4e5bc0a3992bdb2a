/*
 * TestB is serializable and implements ITestC; TestD passes its constructor argument on to TestB.
 */
using UnityEngine;

[System.Serializable]
public class TestB : ITestC 
{
	public float f = 3.14f;
	public float subProp { get; set; }

	public TestB(float p)
	{
		
	}
		
	public void M()
	{
		
	}

}

public class TestD : TestB{
	
	public TestD(float p) : base(p)
	{

	}
	
}
