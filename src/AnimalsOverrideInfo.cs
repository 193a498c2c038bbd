/*
 * Pairs a list of animal definitions with integer animal ids marked disabled.
 */
using System.Collections.Generic;

public class AnimalsOverrideInfo
{
	public List<AnimalInfo> animals = new List<AnimalInfo>();

	public List<int> disabledAnimalIds = new List<int>();
}
