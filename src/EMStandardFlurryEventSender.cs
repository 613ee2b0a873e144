/*
 * Sends analytics events through EMFlurryInterface after merging per-call parameters over a
 * standard set supplied by the createStandardEventParameters delegate.
 */
using UnityEngine;
using System.Collections.Generic;

public class EMStandardFlurryEventSender : MonoBehaviour
{
	public delegate Dictionary<string, string> EMStandardFlurryEventSenderCreateStandardEventParameters();

	public EMStandardFlurryEventSenderCreateStandardEventParameters createStandardEventParameters;

	virtual public void LogStandardFlurryEvent(string eventName)
	{
		LogStandardFlurryEvent(eventName, new Dictionary<string, string>());
	}
	
	virtual public void LogStandardFlurryEvent(string eventName, Dictionary<string, string> parameters)
	{
		Dictionary<string, string> parameterDict;
		
		if (createStandardEventParameters != null)
		{
        	// The dictionary returned here is written into below, so a shared one would collect
        	// the parameters of each call.
        	parameterDict = createStandardEventParameters();
		}
		else
		{
			parameterDict = new Dictionary<string, string>();
		}
		
		foreach (var key in parameters.Keys)
		{
			// A caller's value replaces a standard one with the same key.
			parameterDict[key] = parameters[key];
		}
		
		// With no parameters at all, the plain event call is used.
		if (parameterDict.Count == 0)
		{
        	EMFlurryInterface.LogEvent(eventName);
		}
		else
		{
	        EMFlurryInterface.LogEvent(eventName, parameterDict);
		}
    }
	
	virtual public void LogStandardFlurryEvent(string eventName, string parameter, string value)
	{
		var parameters = new Dictionary<string, string>();
		parameters[parameter] = value;
		LogStandardFlurryEvent(eventName, parameters);
	}
}
