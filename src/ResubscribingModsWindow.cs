/*
 * Re-subscribes a list of workshop items one at a time while an animated message is shown, and
 * closes itself when the list is empty. Once opening has finished, it starts the dot animation and
 * requests the first id. Each subscribe or download-failed event removes its id from the list and
 * requests the next one. The handlers are attached in Enable and detached in Disable. The id list
 * in the parameters is changed in place.
 */
using MiroRix.UI;
using I2.Loc;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ResubscribingModsWindow : ProjectRomeWindow
{
    public class Params : WindowParams
    {
        public List<ulong> workshopIds;
    }

    public TextMeshProUGUI messageLbl;

    private Params param;

    private int dotIndex;

    private float dotTimer;

    protected override void Enable()
    {
        base.Enable();

        WorkshopManager.onSubscribeEvent += WorkshopManagerOnonSubscribeEvent;
        // An item that cannot be subscribed is passed over the same way, so the rest still go.
        WorkshopManager.onDownloadFailedEvent += WorkshopManagerOnonSubscribeEvent;
    }

    protected override void Disable()
    {
        base.Disable();
        
        WorkshopManager.onSubscribeEvent -= WorkshopManagerOnonSubscribeEvent;
        WorkshopManager.onDownloadFailedEvent -= WorkshopManagerOnonSubscribeEvent;
    }
    
    private void WorkshopManagerOnonSubscribeEvent(ulong id)
    {
        // Removal is by value. An id that is not in the list leaves the list as it was, so the
        // same front item is requested again.
        param.workshopIds.Remove(id);
        
        ResubscribeNextMod();
    }
    
    private void ResubscribeNextMod()
    {
        if (param.workshopIds.Count > 0)
        {
            // Requests always go to the front item, which stays in the list until its own event
            // removes it.
            ResourceSingleton<WorkshopManager>.Instance.SubscribeItem(param.workshopIds[0]);
        }
        else
        {
            CloseSelf();
        }
    }

    /// <summary>
    /// The dot count goes 0, 1, 2, 3 and back to 0, one step every 0.4 unscaled seconds, so the
    /// animation keeps running when time is scaled. The loop stops once the list is empty.
    /// </summary>
    IEnumerator ResubscribeMods()
    {
        yield return new WaitForSeconds(0.1f);
        
        while (param.workshopIds.Count > 0)
        {
            dotTimer += Time.unscaledDeltaTime;
            if (dotTimer > 0.4f)
            {
                ++dotIndex;
                if (dotIndex > 3)
                {
                    dotIndex = 0;
                }

                dotTimer = 0;
            }
            string txt = LocalizationManager.GetTranslation("ResubscribingModsMessage");
            for (int i = 0; i < dotIndex; ++i)
            {
                txt += ".";
            }
            messageLbl.text = txt;
            
            yield return null;
        }
    }
    
    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as Params;
        
        messageLbl.text = LocalizationManager.GetTranslation("ResubscribingModsMessage");
        dotIndex = 0;
        dotTimer = 0;

        return base.ProcessOpen(parameters);
    }
    
    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();

        // The animation starts before the first request so the message is already moving while the
        // first item is processed.
        StartCoroutine(ResubscribeMods());

        ResubscribeNextMod();
    }

    public void ClickOK()
    {
        CloseSelf();
    }
}
