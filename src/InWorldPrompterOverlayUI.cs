/*
 * Overlay held 0.8 units above a point given to Init, and registered with GameUI while active.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InWorldPrompterOverlayUI : InWorldOverlayUI
{   
    private Vector3 pos;
    
    public void Init(Vector3 pos)
    {
        this.pos = pos;
    }

    public override void Activate()
    {   
        GameUI.instance.AddActiveInWorldOverlay(this);
        
        base.Activate();
    }
    
    public override void Deactivate()
    {
        GameUI.instance.RemoveActiveInWorldOverlay(this);
        
        base.Deactivate();
    }
    
    public override void CustomUpdate()
    {
        base.CustomUpdate();
        
        // The same value is set on every update; the first placement inside Activate uses whatever
        // worldPos held before.
        SetPosition(pos + new Vector3(0, 0.8f, 0));
    }
}
