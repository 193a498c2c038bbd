/*
 * Unit subclass that adds no fields or behaviour; its constructor is empty.
 */
using UnityEngine;

public class DefaultWorkerUnit : Unit
{
	public DefaultWorkerUnit()
	{

	}

}
