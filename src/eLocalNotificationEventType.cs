/// <summary>
/// An enum whose single member, TRAINING_SUCCESSFUL, has the value 0.
/// </summary>
public enum eLocalNotificationEventType
{
	TRAINING_SUCCESSFUL
}
