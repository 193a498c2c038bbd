/*
 * Builds a new list of built-in animal definitions on each call: a sheep as SheepInfo and a cow as
 * plain AnimalInfo, each with one locomotor component of max speed 0.01.
 */
using System.Collections.Generic;

public class Animals
{
	public static List<AnimalInfo> Get()
	{
		List<AnimalInfo> animals = new List<AnimalInfo>();
		animals.Add(new SheepInfo
		{
			typeId = AnimalID.SHEEP,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.01f
				}
			}
		});
		animals.Add(new AnimalInfo
		{
			typeId = AnimalID.COW,
			componentInfos = new List<EntityDataComponentInfo>
			{
				new EntityLocomotorDataInfo
				{
					maxSpeed = 0.01f
				}
			}
		});
		return animals;
	}
}
