/*
 * A setup window for a random game that holds a map size and a seed, written into the input fields
 * on each open. Button listeners are added in Enable and removed in Disable, so reopening doesn't
 * stack duplicate handlers. Close returns to NewGameWindow.
 */
using System.Collections;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class NewRandomGameWindow : ProjectRomeWindow
{
	public Button closeBtn;

	[Header("Size")]
	public Button decSizeBtn;
	public Button incSizeBtn;
	public InputField sizeIpt;

	[Header("Seed")]
	public Button rndSeedBtn;
	public InputField seedLbl;
	public Button genSeedBtn;

	public Toggle autoPlaceHQTgl;
	
	/// <summary>
	/// The seed shown until the generate button replaces it.
	/// </summary>
	private int seed = 1816113465;
	/// <summary>
	/// Changed in steps of 20.
	/// </summary>
	private int size = 200;
	
	protected override void Enable()
	{
		base.Enable();

		closeBtn.onClick.AddListener(DoClose);
		decSizeBtn.onClick.AddListener(DoDecSize);
		incSizeBtn.onClick.AddListener(DoIncSize);
		genSeedBtn.onClick.AddListener(DoGenSeed);
		rndSeedBtn.onClick.AddListener(DoSeedGame);
	}

	protected override void Disable()
	{
		base.Disable();

		closeBtn.onClick.RemoveListener(DoClose);
		decSizeBtn.onClick.RemoveListener(DoDecSize);
		incSizeBtn.onClick.RemoveListener(DoIncSize);
		genSeedBtn.onClick.RemoveListener(DoGenSeed);
		rndSeedBtn.onClick.RemoveListener(DoSeedGame);
	}

	private void DoClose()
	{
		WindowManager.instance.OpenWindow<NewGameWindow>();
	}
	
	private void DoDecSize()
	{
		size -= 20;
		// Clamped at 20, so a size of 30 steps to 10 and is then raised to 20.
		if (size < 20)
		{
			size = 20;
		}
		
		RefreshSize();
	}
	
	private void DoIncSize()
	{
		size += 20;
		RefreshSize();
	}

	private void RefreshSize()
	{
		sizeIpt.text = size.ToString();
	}
	
	private void DoSeedGame()
	{

	}

	private void DoGenSeed()
	{
		// Unity's integer Random.Range excludes the maximum, so this gives 0 to int.MaxValue − 1.
		seed = Random.Range(0, int.MaxValue);
		RefreshSeed();
	}
	
	private void RefreshSeed()
	{
		seedLbl.text = seed.ToString();
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		RefreshSize();
		RefreshSeed();
		
		return base.ProcessOpen(parameters);
	}
}
