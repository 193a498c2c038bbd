/// <summary>
/// Reuses the in-demand icon tooltip and click behaviour as it is, adding no members.
/// </summary>
public class UITooltip2UITriggerItemUpgradeItem : UITooltip2UITriggerItemInDemandIcon
{
}
