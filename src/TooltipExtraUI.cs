/// <summary>
/// Extra lines under an entity's in-world tooltip, refreshed while the tooltip shows.
/// </summary>
public class TooltipExtraUI : BaseMonoBehaviour
{
    public virtual void Refresh()
    {
    }
}
