/*
 * Onion variant, chosen by VegetableFieldRender when the plant type index is 1.
 */
using UnityEngine;

public class VegetableFieldVegOnion : VegetableFieldVeg
{
}
