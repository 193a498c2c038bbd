/*
 * Snowmen always report full growth, whatever their state.
 */
using UnityEngine;

public class Snowman : Flora 
{
   public override float GetGrowthProgress()
   {
      return 1f;
   }
}
