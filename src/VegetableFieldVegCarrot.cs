/*
 * Carrot variant, chosen by VegetableFieldRender when the plant type index is 0.
 */
using UnityEngine;

public class VegetableFieldVegCarrot : VegetableFieldVeg
{
}
