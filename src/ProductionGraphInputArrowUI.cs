/*
 * Holds the normal, active and blocked visual groups of a production graph arrow for other code to
 * toggle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ProductionGraphInputArrowUI : BaseMonoBehaviour
{
	public GameObject normalGrp;
	public GameObject activeGrp;
	public GameObject blockedGrp;
}
