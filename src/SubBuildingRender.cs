/*
 * Base for sub-building renders; OnCreation does nothing until a subclass overrides it.
 */
using DarkTonic.MasterAudio;
using UnityEngine;

public class SubBuildingRender : BaseMonoBehaviour
{
    public virtual void OnCreation(Entity entity)
    {
    }

}
