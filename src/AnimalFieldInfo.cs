/*
 * Adds no members; the cow field registration creates an instance of it.
 */
using UnityEngine;

public class AnimalFieldInfo : StructureInfo {
}
