/*
 * Editor-only assertions that throw on a false condition; Conditional removes the calls, argument
 * evaluation included, from builds without UNITY_EDITOR.
 */
using UnityEngine;
using System;
using System.Diagnostics;

public class EMDebug
{
	[Conditional("UNITY_EDITOR")]
	public static void Assert(bool condition)
	{
        if (!condition)
        {
            throw new Exception();
        }
	}
	
	[Conditional("UNITY_EDITOR")]
	public static void AssertMessage(bool condition, string message)
	{
        if (!condition)
        {
            throw new Exception(message);
        }
	}
}
