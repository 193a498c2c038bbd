using UnityEngine;
using UnityEngine.UI;

// Overrides the layer of the "Blocker" object that the dropdown instantiates,
// setting it to the "UI" layer.
public class CustomDropdown : Dropdown {
    /// <summary>
    /// The blocker takes its layer from the created object, so without this it may not sit on the
    /// UI layer.
    /// </summary>
    protected override GameObject CreateBlocker(Canvas rootCanvas) {
        GameObject result = base.CreateBlocker(rootCanvas);
        result.layer = LayerMask.NameToLayer("UI");
        return result;
    }
}
