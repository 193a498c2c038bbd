/*
 * Pairs a building type with an age, with value equality and a matching equality comparer so the
 * pair can serve as a dictionary key. Serialise writes the type before the age, and Deserialise
 * reads them back in that order.
 */
using System;
using System.Collections.Generic;

[Serializable]
public struct BuildingAge : ISerialisable
{
    public BuildingID buildingTypeId;
    public Age age;

    public BuildingAge(BuildingID buildingTypeId, Age age)
    {
        this.buildingTypeId = buildingTypeId;
        this.age = age;
    }

    public override bool Equals(object obj)
    {
        return obj is BuildingAge && Equals((BuildingAge)obj);
    }

    public bool Equals(BuildingAge buildingAge)
    {
        return buildingAge.age == age && buildingAge.buildingTypeId == buildingTypeId;
    }

    public override string ToString()
    {
        return "BuildingAge " + buildingTypeId.ToString() + ":" + age.ToString();
    }

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(buildingTypeId, buffer, offset);
        offset = DataEncoder.Encode(age, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out buildingTypeId, buffer, offset);
        offset = DataEncoder.Decode(out age, buffer, offset);

        return offset;
    }
}

public class BuildingAgeComparer : IEqualityComparer<BuildingAge>
{
    public static BuildingAgeComparer instance = new BuildingAgeComparer();

    public bool Equals(BuildingAge x, BuildingAge y)
    {
        return x.buildingTypeId == y.buildingTypeId && x.age == y.age;
    }

    public int GetHashCode(BuildingAge x)
    {
        // Hashes as age × 1000 + type id, so age 2 with type 15 gives 2015. Type ids of 1000 or
        // more can collide with another age, but Equals still tells such pairs apart.
        return (int)x.age * 1000 + (int)x.buildingTypeId;
    }
}
