/*
 * Inherits all of its behaviour from BuildingRender and adds nothing.
 */
using UnityEngine;

public class LargeTrainStationRender : BuildingRender {

}
