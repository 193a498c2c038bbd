/// <summary>
/// Unit subclass that adds no fields or behaviour; its constructor is empty.
/// </summary>
public class ResidentUnit : Unit
{
	public ResidentUnit()
	{

	}

}
