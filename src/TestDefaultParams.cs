/*
 * Overload resolution with optional parameters: Go(1f) and Go(1, 0) pick Go(float, int), and Go(0)
 * picks Go(int).
 */
using UnityEngine;

public class TestDefaultParams
{
	public TestDefaultParams ()
	{
		
	}
			
	public void Go (int a = 0)
	{
		
	}

	public void Go (float d, int a = 0)
	{

	}
		
	
	public void Test ()
	{
		Go (1f);
		Go (1, 0);
		Go (0);		
	}

}
