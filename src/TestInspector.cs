/*
 * Nests serializable MonoBehaviour classes A and B, B extending A, and exposes fields of both for
 * the inspector.
 */
using UnityEngine;

public class TestInspector : MonoBehaviour {
	[System.Serializable]
	public class A : MonoBehaviour
	{
		public int a;
	}
	
	[System.Serializable]
	public class B : A
	{
		public int b;		
	}
	
	public A a;
	public B b;
	public A aa;

}
