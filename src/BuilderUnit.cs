/*
 * Declares a Unit subclass with no added members or overrides.
 */
using UnityEngine;
#region Using Statements
#endregion

public class BuilderUnit : Unit
{
}
