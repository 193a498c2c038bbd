/*
 * Pooled tree visual made of fruit, a main body and two sets of destruction components. Starting
 * destruction activates the destruction parts. Completing it hides the main body and switches to
 * the completion parts. Deactivate undoes both, so a reused item comes back whole.
 */
using UnityEngine;

public class CocoaFarmFieldTree : AssetPoolItem
{
	public GameObject fruit;

	public GameObject mainBody;

	[Header("Destruction")]
	public BuildingRenderDestructionComp[] destructionCmps;

	public BuildingRenderDestructionCompleteComp[] destructionCompleteCmps;

	public override void Deactivate()
	{
		foreach (BuildingRenderDestructionComp buildingRenderDestructionComp in destructionCmps)
		{
			buildingRenderDestructionComp.Deactivate();
		}
		foreach (BuildingRenderDestructionCompleteComp buildingRenderDestructionCompleteComp in destructionCompleteCmps)
		{
			buildingRenderDestructionCompleteComp.Deactivate();
		}
		// The main body is shown again before pooling because completing destruction hid it.
		ShowMainBodies();
		base.Deactivate();
	}

	private void ShowMainBodies()
	{
		mainBody.gameObject.SetActive(value: true);
	}

	private void HideMainBodies()
	{
		mainBody.gameObject.SetActive(value: false);
	}

	public void OnStartDestruction(bool isStarting)
	{
		foreach (BuildingRenderDestructionComp buildingRenderDestructionComp in destructionCmps)
		{
			// isStarting is passed straight to each destruction component.
			buildingRenderDestructionComp.Activate(isStarting);
		}
	}

	public void OnCompleteDestruction()
	{
		HideMainBodies();
		foreach (BuildingRenderDestructionComp buildingRenderDestructionComp in destructionCmps)
		{
			buildingRenderDestructionComp.Deactivate();
		}
		foreach (BuildingRenderDestructionCompleteComp buildingRenderDestructionCompleteComp in destructionCompleteCmps)
		{
			buildingRenderDestructionCompleteComp.Activate();
		}
	}
}
