/*
 * Exception type with only a parameterless constructor and no message.
 */
using System;
using UnityEngine;

public class ProtocolException : Exception
{
	public ProtocolException ()
	{
	}
}
