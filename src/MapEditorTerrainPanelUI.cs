/*
 * Drives the terrain-painting side panel. Activate rebuilds one pooled row per terrain category,
 * sets the brush-size slider and text from the current paint-terrain input state, and shows the
 * colour controls only in the editor. While the panel is enabled it listens to the input state's
 * static events, so brush-size and terrain-type changes made elsewhere reach the slider and the
 * rows' selection markers. UI events flow the other way: slider moves call SetBrushSize, and
 * picking a row changes the terrain type and loads that terrain's colour into the RGB sliders,
 * which are then written back as a custom terrain colour.
 */
using System.Collections.Generic;
using System.Globalization;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapEditorTerrainPanelUI : BaseMonoBehaviour
{
	//Declarations
	public Slider brushSizeSld;
	public TMP_InputField brushSizeIpt;
	public Transform categoryRowHolderTfm;
	public Image debugPreviewImg;
	public Slider redSld;
	public TMP_InputField redIpt;
	public Slider greenSld;
	public TMP_InputField greenIpt;
	public Slider blueSld;
	public TMP_InputField blueIpt;
	public GameObject debugPreviewColGrp;

	//Fields
	private List<MapEditorTerrainPanelCategoryRowUI> terrainCategoryRowUIs = new List<MapEditorTerrainPanelCategoryRowUI>();
	/// <summary>
	/// True only while the brush slider is being written from the input state; OnBrushSizeChanged
	/// returns early in that window so the value is not sent back through SetBrushSize.
	/// </summary>
	private bool isExternalSet;
	/// <summary>
	/// Last colour built from the three RGB sliders; DoCopyColour copies it as hex text.
	/// </summary>
	private Color debugPreviewCol;

	//Methods
	public void Activate()
	{
		// Returns the pooled terrain item UIs before the category rows are redrawn. The as-casts
		// in this class assume the current input state is a paint-terrain state; any other state
		// gives null.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapEditorTerrainTypeItemUI>();
		DrawCategories();

		// The change event only reports later changes, and it is subscribed only once the object
		// is enabled below, so the current brush size is applied by hand first.
		InputGodPaintTerrainState_onBrushSizeChanged((InputManager.instance.currentInputState as InputGodPaintTerrainState).currentBrushSize);
		debugPreviewColGrp.SetActive(Application.isEditor);

		gameObject.SetActive(true);
	}

	private void OnEnable()
	{
		InputGodPaintTerrainState.onTerrainTypeChanged += InputGodPaintTerrainState_onTerrainTypeChanged;
		InputGodPaintTerrainState.onBrushSizeChanged += InputGodPaintTerrainState_onBrushSizeChanged;
	}

	private void OnDisable()
	{
		InputGodPaintTerrainState.onTerrainTypeChanged -= InputGodPaintTerrainState_onTerrainTypeChanged;
		InputGodPaintTerrainState.onBrushSizeChanged -= InputGodPaintTerrainState_onBrushSizeChanged;
	}

	private void InputGodPaintTerrainState_onBrushSizeChanged(float brushSize)
	{
		// Assigning value raises the slider's change event, so the guard flag is set around the
		// assignment.
		isExternalSet = true;
		// The slider works in tenths of the brush size: a brush size of 1.5 puts the slider at 15
		// and the text at "15".
		brushSizeSld.value = brushSize*10f;
		isExternalSet = false;

		brushSizeIpt.text = (brushSize*10f).ToString("0");
	}

	private void InputGodPaintTerrainState_onTerrainTypeChanged(TerrainId terrainId)
	{
		// Each row updates the selection marker of its items for the new terrain id.
		foreach (MapEditorTerrainPanelCategoryRowUI terrainCategoryRowUI in terrainCategoryRowUIs)
			terrainCategoryRowUI.UpdateSelected(terrainId);
	}

	private void ClearCategories()
	{
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<MapEditorTerrainPanelCategoryRowUI>();
		terrainCategoryRowUIs.Clear();
	}

	private void DrawCategories()
	{
		ClearCategories();
		foreach (TerrainCategory category in EnumUtil.GetValues<TerrainCategory>())
		{
			// One row per category, skipping _NONE; rows come from the pool and are parented under
			// categoryRowHolderTfm.
			if (category == TerrainCategory._NONE)
				continue;
			MapEditorTerrainPanelCategoryRowUI terrainCategoryRowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<MapEditorTerrainPanelCategoryRowUI>();
			terrainCategoryRowUI.Init(category);
			terrainCategoryRowUI.onItemSelected += ItemOnonItemSelected;
			terrainCategoryRowUI.Activate(categoryRowHolderTfm);
			terrainCategoryRowUIs.Add(terrainCategoryRowUI);
		}
	}	

	private void ItemOnonItemSelected(TerrainId terrainId)
	{
		(InputManager.instance.currentInputState as InputGodPaintTerrainState).ChangeTerrainType(terrainId);

		//Set default colour
		Color colourRGB;
		// The terrain type is already changed at this point; a terrain with no colour-table entry
		// leaves the sliders and its custom colour as they were.
		if (!ResourceSingleton<GlobalAssetManager>.Instance.terrainColourDict.TryGetValue(terrainId, out colourRGB))
			return;
		// SetValueWithoutNotify stops each slider from firing its own partial update, so
		// UpdateDebugPreviewCol runs once afterwards. A red channel of 0.2 becomes slider value
		// 51.
		redSld.SetValueWithoutNotify(Mathf.RoundToInt(colourRGB.r * 255f));
		greenSld.SetValueWithoutNotify(Mathf.RoundToInt(colourRGB.g * 255f));
		blueSld.SetValueWithoutNotify(Mathf.RoundToInt(colourRGB.b * 255f));

		UpdateDebugPreviewCol();
	}

	private void UpdateDebugPreviewCol()
	{
		debugPreviewCol = new Color(redSld.value/255f, greenSld.value/255f, blueSld.value/255f);
		debugPreviewImg.color = debugPreviewCol;

		// Read after ChangeTerrainType, so picking a terrain writes its colour to the newly
		// selected terrain, not the previous one.
		TerrainId currentTerrainId = (InputManager.instance.currentInputState as InputGodPaintTerrainState).currentTerrainId;

		// The text boxes mirror the slider values, formatted with the invariant culture.
		redIpt.text = redSld.value.ToString(CultureInfo.InvariantCulture);
		greenIpt.text = greenSld.value.ToString(CultureInfo.InvariantCulture);
		blueIpt.text = blueSld.value.ToString(CultureInfo.InvariantCulture);
		ResourceSingleton<GlobalAssetManager>.Instance.SetCustomTerrainColour(currentTerrainId, debugPreviewCol);
	}

	private void DoCopyColour()
	{
		// Unity's TextEditor puts the hex text onto the system clipboard through select-all and
		// copy.
		TextEditor te = new TextEditor();
		te.text = debugPreviewCol.ToHex();
		te.SelectAll();
		te.Copy();
	}

	private void DoPasteColour()
	{
		
	}

	//Events
	public void OnBrushSizeChanged(float value)
	{
		if (isExternalSet)
			return;
		(InputManager.instance.currentInputState as InputGodPaintTerrainState).SetBrushSize(value/10f);
	}

	public void OnEndEditBrushSize(string value)
	{
		int newValue;
		// Text that is not an integer is ignored. A parsed value goes through value, so the slider
		// clamps it to its range and raises its change event, just as a drag would.
		if (int.TryParse(value, out newValue))
			brushSizeSld.value = newValue;
	}

	public void OnEndEditRedColour(string value)
	{
		int newValue;
		// Same rule as the brush-size box: unparsable text is ignored; otherwise the slider takes
		// the value and notifies its listeners.
		if (int.TryParse(value, out newValue))
			redSld.value = newValue;
	}

	public void OnEndEditGreenColour(string value)
	{
		int newValue;
		if (int.TryParse(value, out newValue))
			greenSld.value = newValue;
	}

	public void OnEndEditBlueColour(string value)
	{
		int newValue;
		if (int.TryParse(value, out newValue))
			blueSld.value = newValue;
	}

	public void OnDebugPreviewSliderChanged(float value)
	{
		// Any single channel change rebuilds the whole colour from all three sliders.
		UpdateDebugPreviewCol();
	}

	public void ClickCopyColour()
	{
		DoCopyColour();
	}

	public void ClickPasteColour()
	{
		DoPasteColour();
	}
}
