/*
 * Pool item type for natural resource models, with no members.
 */
using UnityEngine;

public class NaturalResourceSubRender : AssetPoolItem {}
