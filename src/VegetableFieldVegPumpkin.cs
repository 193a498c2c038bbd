/*
 * Pumpkin variant, used for every piece while the pumpkin-harvest setting is on, whatever the
 * plant type.
 */
using UnityEngine;

public class VegetableFieldVegPumpkin : VegetableFieldVeg
{
}
