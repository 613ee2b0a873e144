/// <summary>
/// Why a request failed: a server status (negative) or 1001 when the reply never came or could
/// not be read. The request passes no message.
/// </summary>
public class EMGameServerRequestError
{
	public EMGameServerRequestError(int code, string message)
	{
		this.code = code;
	}

	public int code { get; set; }

}
