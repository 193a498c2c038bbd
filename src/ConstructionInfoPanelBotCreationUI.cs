/*
 * Init only makes this section's GameObject active; it takes no data.
 */
using UnityEngine;

public class ConstructionInfoPanelBotCreationUI : BaseMonoBehaviour
{
    public void Init()
    {
        this.gameObject.SetActive(true);
    }
}
