/*
 * Shows one starting item stack in the scenario editor with its name and quantity, changes the
 * quantity in place, and reports removal through onRemove. Deactivate clears the subscribers and
 * the stack so that a pooled row carries nothing into its next use.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScenarioStartingItemRowUI : AssetPoolItem {
    public TextMeshProUGUI nameLbl;
    [Header("Quantity")]
    public TextMeshProUGUI quantityLbl;

    public event System.Action<ItemStack> onRemove;

    private ItemStack itemStack;

    public void Init(ItemStack itemStack) {
        this.itemStack = itemStack;
        Refresh();
    }

    public override void Deactivate() {
        onRemove = null;
        itemStack = null;
        base.Deactivate();
    }

    private void DevTools_onToggled(bool isOn) {
        Refresh();
    }

    public void Refresh() {
        nameLbl.text = itemStack.itemTypeId.ToName();
        quantityLbl.text = itemStack.quantity.ToString();
    }

    private void IncreaseAmount() {
        // The quantity stops rising once the scenario's starting items are at capacity.
        if (Game.instance.editorCurrentScenarioGame.scenarioData.IsStartingItemsAtCapacity()) {
            return;
        }
        itemStack.quantity++;
        Refresh();
    }

    private void DecreaseAmount() {
        // The quantity never drops below 1 here; a stack at 1 can leave only through ClickRemove.
        if (itemStack.quantity <= 1) {
            return;
        }
        itemStack.quantity--;
        Refresh();
    }

    public void ClickRemove() {
        if (onRemove != null) {
            onRemove(itemStack);
        }
    }

    public void ClickIncreaseAmount() {
        IncreaseAmount();
    }

    public void ClickDecreaseAmount() {
        DecreaseAmount();
    }

    
}
