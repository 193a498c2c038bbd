/*
 * Holds one terrain id for a paint-menu toggle, labels it with the enum's raw name and enables the
 * object on Init.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameSubMenuGodPaintTerrainIcon : BaseMonoBehaviour
{
    public TerrainId TerrainId { get; private set; }

    public Toggle mainTgl;
    public TextMeshProUGUI mainLbl;

    public void Init(TerrainId terrainId)
    {
        this.TerrainId = terrainId;
        mainLbl.text = terrainId.ToString();

        gameObject.SetActive(true);
    }
}
