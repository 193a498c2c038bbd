/// <summary>
/// Outcome handed to callbacks: success flag, message and parsed submit reply.
/// </summary>
public class ServerResponse
{
	public bool isSuccess;
	public string message;
	public JSONWrapper json;
}
