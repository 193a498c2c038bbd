/*
 * Tags a UI object with the build category its new-item indicator belongs to.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class ConstructionPanelBuildingCategoryToggleNewIndicatorUI : BaseMonoBehaviour
{
	[FormerlySerializedAs("buildMode")]
	public ConstructionPanelUI.BuildCategory buildCategory;
}
