/*
 * Base for sub-item renders; OnCreation does nothing until a subclass overrides it.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SubItemRender : BaseMonoBehaviour
{
    public virtual void OnCreation(Entity entity)
    {
    }
}
