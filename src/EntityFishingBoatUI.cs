/*
 * Shows what a fishing boat is doing: travelling, queueing, fishing or unloading, with a progress
 * bar. Init binds the boat only when the panel is not already open, then refreshes and opens. A
 * construction-complete event on the boat triggers another Refresh. Refresh hides all four groups
 * and then shows exactly one, picked by checking fishing, unloading and queueing in that order and
 * falling back to travel. Close and UnInitGame reset isOpen so the next Init is accepted.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class EntityFishingBoatUI : EntitySubInfoUI
{
   public Image progressBarImg;

   [Header("Travel")] public GameObject travelGrp;
   public TextMeshProUGUI travelInfoLbl;

   [Header("Queueing")] public GameObject queuingGrp;
   public TextMeshProUGUI queueingLbl;

   [Header("Fishing")] public GameObject fishingGrp;
   public TextMeshProUGUI fishingInfoLbl;
   public TextMeshProUGUI fishingProgressLbl;

   [Header("Unloading")] public GameObject unloadingGrp;
   public TextMeshProUGUI unloadingProgressLbl;

   private FishingBoat fishingBoat;
   /// <summary>
   /// Guards Init against rebinding. It is set in Init and cleared in Close and UnInitGame.
   /// </summary>
   private bool isOpen;
   private float maxBarWidth;

   public void Init(FishingBoat fishingBoat)
   {
      // A second Init while the panel is open is ignored, so showing another boat needs Close
      // first.
      if (isOpen)
      {
         return;
      }

      // The bar's full width is the parent rect's width minus 10. It is measured once per Init.
      maxBarWidth = (progressBarImg.rectTransform
         .parent as RectTransform).sizeDelta.x - 10;
      isOpen = true;
      this.fishingBoat = fishingBoat;
      Refresh();
      RefreshState();
      ShowRouteOverlay();
      Open();
   }

   protected override void AddListeners()
   {
      // Subscribes only when a boat is bound. RemoveListeners unsubscribes from whatever boat is
      // bound at that moment.
      if (fishingBoat != null)
      {
         fishingBoat.onConstructionComplete += FishingBoatOnConstructionComplete;
      }
   }

   protected override void RemoveListeners()
   {
      if (fishingBoat != null)
      {
         fishingBoat.onConstructionComplete -= FishingBoatOnConstructionComplete;
      }
   }

   private void FishingBoatOnConstructionComplete()
   {
      Refresh();
   }

   private void RefreshState()
   {
      if (!isOpen)
      {
         return;
      }

      FishingBoat boat = fishingBoat;
   }

   private void ShowRouteOverlay()
   {
   }

   public override void Refresh()
   {
      travelGrp.SetActive(false);
      queuingGrp.SetActive(false);
      fishingGrp.SetActive(false);
      unloadingGrp.SetActive(false);
      float progress = fishingBoat.GetProgress();
      // The first matching check wins. A boat reporting both fishing and queueing shows only the
      // fishing group.
      if (fishingBoat.IsFishing())
      {
         fishingGrp.SetActive(true);
         fishingInfoLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("FishingBoat_Fishing"),
            fishingBoat.GetTargetCatchItemTypeId().ToName());
         // A negative progress leaves the percentage blank. A progress of 0.456 rounds to "46%".
         fishingProgressLbl.text = progress >= 0 ? Mathf.RoundToInt(progress * 100).ToString() + "%" : "";
      }
      else if (fishingBoat.IsUnloading())
      {
         unloadingGrp.SetActive(true);
         unloadingProgressLbl.text = progress >= 0 ? Mathf.RoundToInt(progress * 100).ToString() + "%" : "";
      }
      else if (fishingBoat.IsQueueing())
      {
         queuingGrp.SetActive(true);
         queueingLbl.text =
            ReusableData.FormatString(LocalizationManager.GetTranslation("FishingBoat_Queueing"),
               fishingBoat.GetQueueIndex());
      }
      else
      {
         // If targetMode matches none of the listed modes, travelInfoLbl keeps the text from an
         // earlier refresh, though the travel group is still shown.
         if (fishingBoat.targetMode == FishingBoat.TargetMode.Harbour_Dock)
         {
            travelInfoLbl.text = LocalizationManager.GetTranslation("FishingBoat_Returning");
         }
         else if (fishingBoat.targetMode == FishingBoat.TargetMode.WaterContent_Dock
                  || fishingBoat.targetMode == FishingBoat.TargetMode.WaterContent_Queue
                  || fishingBoat.targetMode == FishingBoat.TargetMode.WaterContent_PreQueue)
         {
            travelInfoLbl.text = LocalizationManager.GetTranslation("FishingBoat_HeadingOut");
         }
         else if (fishingBoat.targetMode == FishingBoat.TargetMode.Harbour_NoRoute)
         {
            travelInfoLbl.text = LocalizationManager.GetTranslation("FishingBoatNo_RouteHome");
         }

         travelGrp.SetActive(true);
      }

      Vector2 size = progressBarImg.rectTransform.sizeDelta;
      // The bar width is maxBarWidth times progress. With a full width of 190 and a progress of
      // 0.5, the bar is 95 wide.
      size.x = maxBarWidth * progress;
      progressBarImg.rectTransform.sizeDelta = size;
      progressBarImg.color = ResourceSingleton<GameColours>.Instance.UI_DEFAULT_CAPACITY;

      ShowRouteOverlay();
   }

   public override void Close()
   {
      // base.Close runs while fishingBoat is still set, and the reference is cleared only after
      // it.
      base.Close();
      fishingBoat = null;
      isOpen = false;
   }

   public override void UnInitGame()
   {
      base.UnInitGame();
      // Resets only isOpen, so a later Init is accepted; fishingBoat stays as it was.
      isOpen = false;
   }
}
