using UnityEngine;

/// <summary>
/// This is the tree piece used by TreeFieldRender.
/// </summary>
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

	/// <summary>
	/// Fills fruit and mainBody from child objects named "fruit" and "main", with any case.
	/// </summary>
	public void ProcessSubObjects()
	{
		foreach (Transform item in base.transform)
		{
			switch (item.name.ToLower())
			{
			case "fruit":
				fruit = item.gameObject;
				break;
			case "main":
				mainBody = item.gameObject;
				break;
			}
		}
	}

	/// <summary>
	/// The destruction arrays are checked for null before use, and the body is shown again before
	/// pooling.
	/// </summary>
	public override void Deactivate()
	{
		if (destructionCmps != null)
		{
			BuildingRenderDestructionComp[] array = destructionCmps;
			foreach (BuildingRenderDestructionComp buildingRenderDestructionComp in array)
			{
				buildingRenderDestructionComp.Deactivate();
			}
		}
		if (destructionCompleteCmps != null)
		{
			BuildingRenderDestructionCompleteComp[] array2 = destructionCompleteCmps;
			foreach (BuildingRenderDestructionCompleteComp buildingRenderDestructionCompleteComp in array2)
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

	/// <summary>
	/// Unlike the other methods, this one does not check destructionCmps for null.
	/// </summary>
	public void OnStartDestruction(bool isStarting)
	{
		BuildingRenderDestructionComp[] array = destructionCmps;
		foreach (BuildingRenderDestructionComp buildingRenderDestructionComp in array)
		{
			buildingRenderDestructionComp.Activate(isStarting);
		}
	}

	public void OnCompleteDestruction()
	{
		HideMainBodies();
		if (destructionCmps != null)
		{
			BuildingRenderDestructionComp[] array = destructionCmps;
			foreach (BuildingRenderDestructionComp buildingRenderDestructionComp in array)
			{
				buildingRenderDestructionComp.Deactivate();
			}
		}
		if (destructionCompleteCmps != null)
		{
			BuildingRenderDestructionCompleteComp[] array2 = destructionCompleteCmps;
			foreach (BuildingRenderDestructionCompleteComp buildingRenderDestructionCompleteComp in array2)
			{
				buildingRenderDestructionCompleteComp.Activate();
			}
		}
	}
}
