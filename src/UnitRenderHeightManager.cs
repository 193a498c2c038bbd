/// <summary>
/// Height updater whose virtual UpdateHeight does nothing unless overridden.
/// </summary>
public class UnitRenderHeightManager {
    public virtual void UpdateHeight() { }
}
