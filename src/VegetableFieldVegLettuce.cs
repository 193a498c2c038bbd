/*
 * Lettuce variant, chosen by VegetableFieldRender when the plant type index is 2.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class VegetableFieldVegLettuce : VegetableFieldVeg
{
}
