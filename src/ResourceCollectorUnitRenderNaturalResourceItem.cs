/*
 * Marks a carried-resource model with the natural resource type it shows.
 */
using UnityEngine;

public class ResourceCollectorUnitRenderNaturalResourceItem : MonoBehaviour {
    public NaturalResourceID naturalResourceTypeId;
}
