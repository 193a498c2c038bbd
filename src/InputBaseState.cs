/*
 * Shared base for input states. Each state is built with its mode and debug flag, receives the
 * pointer position, tile layer, hit type and terrain position through UpdateCoreInput, and exposes
 * virtual Enter, Exit, Update and mouse hooks for subclasses to override. UpdateCoreInput sets
 * hasFloorTileLayerChanged only for the call in which the pointer's tile layer switches, and
 * subclass updates and UpdateTreeFade key their work off it. The class also provides modifier key
 * checks, raycasts for entity renders under the mouse, and fading of trees around the pointer's
 * tile.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputBaseState : Object
{
    public InputManager.InputMode inputMode { get; private set; }

    public bool isDebug { get; private set; }

    protected Vector3 currentPointerPosition;
    protected FloorTileLayer previousFloorTileLayer;
    protected FloorTileLayer currentFloorTileLayer;
    protected InputManager.HitType currentHitType;
    protected Vector3 currentTerrainInputPosition;
    protected int currentLayerHit;
    /// <summary>
    /// Debounce state for tile changes. lastChangeTimeMin is 0.05 seconds, lastChangeTime is when
    /// the current layer last changed, and the lock marks a switch back to the previous tile that
    /// is being held.
    /// </summary>
    private bool isFloorTileLayerChangeLocked = false;
    private float lastChangeTimeMin = 0.05f;
    protected bool hasFloorTileLayerChanged = false;
    private float lastChangeTime;
    /// <summary>
    /// Raycast mask built in the constructor from the Content, Bridge and RoadBridge layers.
    /// </summary>
    private int contentLayer;

    /// <summary>
    /// Exit resets this to false, and nothing in this class sets it.
    /// </summary>
    public bool hasRegisteredEnter;

    private HighlightOverlayGroup treeOccupiedOverlayGroup;

    /// <summary>
    /// currentTreeHash holds the trees currently faded. The other two sets are scratch space that
    /// UpdateTreeFade reuses on each call instead of reallocating.
    /// </summary>
    private HashSet<Tree> currentTreeHash = new HashSet<Tree>();
    private HashSet<Tree> newTreeHash = new HashSet<Tree>();
    private HashSet<Tree> removeTreeHash = new HashSet<Tree>();
    /// <summary>
    /// Trees are collected within 8 tiles, but fading only starts if at least one of them lies
    /// within 3.
    /// </summary>
    private int treeFadeRadius = 8;
    private int triggerTreeFadeRadius = 3;

    public InputBaseState (InputManager.InputMode inputMode, bool isDebug)
    {
        this.inputMode = inputMode;
        this.isDebug = isDebug;

        // Each NameToLayer index becomes one bit, and the bits are OR-ed into a single mask for
        // the content raycast.
        contentLayer = (1 << LayerMask.NameToLayer("Content")) | (1 << LayerMask.NameToLayer("Bridge")) | (1 << LayerMask.NameToLayer("RoadBridge"));
    }

    protected bool IsShiftPressed ()
    {
        return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
    }

    protected bool IsControlPressed ()
    {
        return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
    }

    protected bool IsAltPressed ()
    {
        return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
    }

    protected bool IsTabDown ()
    {
        return Input.GetKey(KeyCode.Tab);
    }

    public virtual InputManager.TerrainHitMode GetTerrainHitMode ()
    {
        return InputManager.TerrainHitMode.LAND;
    }

    public virtual void InitGame ()
    {
    }

    /// <summary>
    /// Forgets both tile layers. The tree fade sets and the overlay group are left as they are.
    /// </summary>
    public virtual void UnInitGame ()
    {
        previousFloorTileLayer = null;
        currentFloorTileLayer = null;
    }

    /// <summary>
    /// Some states are expensive to enter/exit, for example due to references between objects that need to be set in each case.
    /// This call only happens if the state is actually the current one, as not all states register enter and exit.
    /// </summary>
    public virtual void Enter ()
    {
    }

    /// <summary>
    /// Resets hasRegisteredEnter and deactivates the tooltip, so overrides must call it to keep
    /// both behaviours.
    /// </summary>
    public virtual void Exit ()
    {
        hasRegisteredEnter = false;
        Tooltip2UI.instance.Deactivate();
    }

    public virtual void Hide ()
    {
    }

    /// <summary>
    /// See also OnRightMouseUp/Down
    /// </summary>
    public virtual bool Cancel ()
    {
        // Returning true lets a right click fall back to SELECT mode. An override that returns
        // false keeps the current state.
        return true;
    }

    /// <summary>
    /// Debounces flicker between two tiles. For example, the pointer moves A to B at t=1.00, so
    /// previous=A, current=B and lastChangeTime=1.00. At t=1.02 A is reported again: A equals
    /// previous and 0.02&lt;0.05, so the lock is set, current stays B and the method returns. At
    /// t=1.06, 0.06≥0.05, so the held switch goes through: previous=B, current=A and
    /// hasFloorTileLayerChanged is true.
    /// </summary>
    public void UpdateCoreInput (Vector3 pointerPosition, FloorTileLayer floorTileLayer, InputManager.HitType hitType, Vector3 terrainInputPosition, int layerHit)
    {
        currentPointerPosition = pointerPosition;

        hasFloorTileLayerChanged = false;

        if (floorTileLayer == previousFloorTileLayer)
        {
            if (isFloorTileLayerChangeLocked && Time.time - lastChangeTime < lastChangeTimeMin) return;

            if (Time.time - lastChangeTime < lastChangeTimeMin)
            {
                isFloorTileLayerChangeLocked = true;
                return;
            }
        }

        // A held switch, with the lock set, counts as a change even if the incoming layer equals
        // the current one.
        hasFloorTileLayerChanged = (currentFloorTileLayer != floorTileLayer) || isFloorTileLayerChangeLocked;
        if (hasFloorTileLayerChanged)
        {
            previousFloorTileLayer = currentFloorTileLayer;
            lastChangeTime = Time.time;
            isFloorTileLayerChangeLocked = false;
        }

        // Reached only on calls that are not held. The early returns above keep the hit type,
        // terrain position and layer hit from the previous call.
        currentFloorTileLayer = floorTileLayer;
        currentHitType = hitType;
        currentTerrainInputPosition = terrainInputPosition;
        currentLayerHit = layerHit;
    }

    public virtual void Update ()
    {
    }

    public virtual void FixedUpdate ()
    {
    }

    public virtual void OnLeftMouseDown ()
    {
    }

    public virtual void OnLeftMouseUp ()
    {
    }

    public virtual void OnLeftDoubleClick ()
    {
    }

    public virtual void OnRightMouseDown ()
    {
    }

    public virtual void OnRightMouseUp (bool isClick)
    {
        // Asks the manager's current state, not necessarily this one, whether to cancel. Only a
        // click triggers this.
        if (isClick && InputManager.instance.currentInputState.Cancel())
        {
            InputManager.instance.SwitchInputMode(InputManager.InputMode.SELECT);
        }
    }

    /// <summary>
    /// Returns true if something was hit. The state can then do whatever. Otherwise a terrain area is picked.
    /// </summary>
    public virtual bool OnMiddleMouseClick ()
    {
        return false;
    }

    public virtual void OnScrollLeft ()
    {
    }

    public virtual void OnScrollRight ()
    {
    }

    public virtual void OnRotate ()
    {
    }

    public virtual void OnFlip ()
    {
    }

    /// <summary>
    /// Casts up to 500 units from the mouse through the main camera against contentLayer. It yields
    /// the nearest EntityRender on the hit object or its parents, and returns false if there is
    /// none, even when something was hit.
    /// </summary>
    protected bool GetEntityRenderAtInputPosition (out EntityRender entityRender)
    {
        RaycastHit hit;
        if (Physics.Raycast(CameraManager.instance.cam.ScreenPointToRay(Input.mousePosition), out hit, 500, contentLayer) && hit.transform)
        {
            entityRender = hit.transform.gameObject.GetComponentInParent<EntityRender>();

            return entityRender != null;
        }
        
        entityRender = null;
        return false;
    }

    /// <summary>
    /// Same as above, but uses the caller's layer mask instead of contentLayer.
    /// </summary>
    protected bool GetEntityRenderAtInputPosition(out EntityRender entityRender, int customLayer)
    {
        RaycastHit hit;
        if (Physics.Raycast(CameraManager.instance.cam.ScreenPointToRay(Input.mousePosition), out hit, 500, customLayer) && hit.transform)
        {
            entityRender = hit.transform.gameObject.GetComponentInParent<EntityRender>();

            return entityRender != null;
        }

        entityRender = null;
        return false;
    }

    protected void UpdateTreeFade ()
    {
        // Does nothing unless UpdateCoreInput reported a tile change, so the fade set stays as it
        // is while the pointer stays on one tile.
        if (!hasFloorTileLayerChanged) return;

        if (currentFloorTileLayer == null)
        {
            ClearTreeFade();
            return;
        }

        // The group is taken lazily here and released by ClearTreeFade, so between calls it is
        // held only while some trees are faded.
        if (treeOccupiedOverlayGroup == null)
            treeOccupiedOverlayGroup = GameRender.instance.floorRender.highlightOverlayRenderManager.GetOverlayGroup(0);

        newTreeHash.Clear();

        bool isPlayerNearTree = false;

        FloorIntVector2 originCoord = currentFloorTileLayer.coord;
        for (int x = -treeFadeRadius; x <= treeFadeRadius; x++)
        {
            for (int y = -treeFadeRadius; y <= treeFadeRadius; y++)
            {
                FloorIntVector2 targetCoord = originCoord + new FloorIntVector2(x, y);

                // Skips the corners of the square that CheapDistanceCheck puts outside the radius.
                if (FloorIntVector2.CheapDistanceCheck(targetCoord, originCoord, treeFadeRadius) == false)
                {
                    continue;
                }

                FloorTileLayer targetFTL = Game.instance.floorData.GetLandLayer(targetCoord);
                Tree tree;
                if (targetFTL != null && targetFTL.HasOccupier(out tree))
                {
                    if (isPlayerNearTree == false)
                    {
                        if (FloorIntVector2.CheapIntDistance(targetCoord, originCoord) <= triggerTreeFadeRadius)
                        {
                            isPlayerNearTree = true;
                        }
                    }

                    // A tree reported from several tiles is kept only once, because this is a set.
                    newTreeHash.Add(tree);
                }
            }
        }

        // For example, if the only tree is 5 tiles away, beyond the trigger radius of 3, every
        // fade is cleared even though that tree lies within 8.
        if (isPlayerNearTree == false)

        {
            ClearTreeFade();
            return;
        }

        // Trees faded now but not found this time go to removeTreeHash. Found trees that are
        // already faded are dropped from newTreeHash, which leaves it holding only the trees that
        // still need fading.
        removeTreeHash.Clear();

        foreach (Tree tree in currentTreeHash)
        {
            if (newTreeHash.Contains(tree) == false)
            {
                removeTreeHash.Add(tree);
            }
            else
            {
                newTreeHash.Remove(tree);
            }
        }


        foreach (Tree tree in newTreeHash)
        {
            currentTreeHash.Add(tree);

            EntityRender treeEntityRender;
            if (tree.TryGetRender(out treeEntityRender) && treeEntityRender is TreeRender treeRender)
            {
                treeRender.SetFade(true);
            }
        }

        foreach (Tree tree in removeTreeHash)
        {
            currentTreeHash.Remove(tree);

            EntityRender treeEntityRender;
            if (tree.TryGetRender(out treeEntityRender) && treeEntityRender is TreeRender treeRender)
            {
                treeRender.SetFade(false);
            }
        }

        // The overlay is rebuilt from scratch on each call, marking the main base layer of each
        // faded tree.
        treeOccupiedOverlayGroup.Clear();
        foreach (Tree tree in currentTreeHash)
        {
            treeOccupiedOverlayGroup.Add(tree.occupierData.mainBaseLayer, TerrainOverlayTypeId.TileOccupiedByTree);
        }
    }

    /// <summary>
    /// Unfades every tracked tree whose render is available, then empties the set and gives back
    /// the overlay group. UpdateTreeFade takes a new group the next time.
    /// </summary>
    protected void ClearTreeFade ()
    {
        foreach (Tree tree in currentTreeHash)
        {
            EntityRender treeEntityRender;
            if (tree.TryGetRender(out treeEntityRender) && treeEntityRender is TreeRender treeRender)
            {
                treeRender.SetFade(false);
            }
        }

        currentTreeHash.Clear();

        GameRender.instance.floorRender.highlightOverlayRenderManager.ReleaseOverlayGroup(treeOccupiedOverlayGroup);
        treeOccupiedOverlayGroup = null;
    }
}
