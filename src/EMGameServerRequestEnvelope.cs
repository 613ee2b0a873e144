using System.Collections.Generic;

/// <summary>
/// One answered message of a server reply: its payload strings and its status (negative when the
/// server refused it). The order number is not read.
/// </summary>
public class EMGameServerRequestEnvelope
{
	public EMGameServerRequestEnvelope(List<object> payload, int ordinance, int status)
	{
		this.payload = payload;
		this.status = status;
	}

	public List<object> payload { get; set; }

	public int status { get; set; }

}
