/*
 * Declares a unit render that adds nothing to the UnitRender base.
 */
using UnityEngine;

public class MinterUnitRender : UnitRender {

}
