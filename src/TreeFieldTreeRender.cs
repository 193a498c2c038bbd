/*
 * Pooled tree visual for tree fields. ProcessSubObjects finds the children named "fruit" and
 * "main", ignoring case, and stores them. Starting destruction activates the destruction parts.
 * Completion hides the main body and activates the completion parts. Deactivate switches both sets
 * off and shows the main body again before pooling.
 */
using UnityEngine;

public class TreeFieldTreeRender : AssetPoolItem
{
	public GameObject fruit;

	public GameObject mainBody;

	[Header("Destruction")]
	public BuildingRenderDestructionComp[] destructionCmps;

	public BuildingRenderDestructionCompleteComp[] destructionCompleteCmps;

	private void Start()
	{
	}

	public void ProcessSubObjects()
	{
		foreach (Transform child in base.transform)
		{
			// Lowercasing lets "Fruit" or "MAIN" match, while other children are ignored. A later
			// match overwrites an earlier one.
			switch (child.name.ToLower())
			{
			case "fruit":
				fruit = child.gameObject;
				break;
			case "main":
				mainBody = child.gameObject;
				break;
			}
		}
	}

	public override void Deactivate()
	{
		// Null component arrays are skipped here and in OnCompleteDestruction.
		if (destructionCmps != null)
		{
			foreach (BuildingRenderDestructionComp buildingRenderDestructionComp in destructionCmps)
			{
				buildingRenderDestructionComp.Deactivate();
			}
		}
		if (destructionCompleteCmps != null)
		{
			foreach (BuildingRenderDestructionCompleteComp buildingRenderDestructionCompleteComp in destructionCompleteCmps)
			{
				buildingRenderDestructionCompleteComp.Deactivate();
			}
		}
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
			buildingRenderDestructionComp.Activate(isStarting);
		}
	}

	public void OnCompleteDestruction()
	{
		HideMainBodies();
		if (destructionCmps != null)
		{
			foreach (BuildingRenderDestructionComp buildingRenderDestructionComp in destructionCmps)
			{
				buildingRenderDestructionComp.Deactivate();
			}
		}
		if (destructionCompleteCmps != null)
		{
			foreach (BuildingRenderDestructionCompleteComp buildingRenderDestructionCompleteComp in destructionCompleteCmps)
			{
				buildingRenderDestructionCompleteComp.Activate();
			}
		}
	}
}
