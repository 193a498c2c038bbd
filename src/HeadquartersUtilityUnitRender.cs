/// <summary>
/// Updates this utility unit render's height using the collider-based height update.
/// </summary>
public class HeadquartersUtilityUnitRender : UtilityUnitRender {
    protected override void UpdateHeight() {
        UpdateHeightByCollider();
    }
}
