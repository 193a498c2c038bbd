/*
 * Drives the in-world rendering of a running game: it keeps a pool of EntityRender objects keyed
 * by entity type and byte type id, and turns queued show, hide, dirty and event requests into
 * render changes during each CustomUpdate call. Callers may queue work at any time. CustomUpdate
 * then updates the floor, hides before it shows, delivers buffered events, and updates each render
 * in the dirty list. A game speed change reaches registered particle systems, animating and
 * speed-aware renders, and an audio bus. The class also captures camera snapshots, keeps
 * per-player pooled AI debug markers, and recycles religious range projectors.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class GameRender : BaseMonoBehaviour {
    /// <summary>
    /// Lifecycle flag; only Init changes it, to ACTIVE, and nothing in this class sets it back.
    /// </summary>
    public enum State : int {
        PREPARING,//no tiles
        ACTIVE
    }
    [HideInInspector] public State state;

    /// <summary>
    /// Singleton reference assigned in Awake and cleared in OnDestroy.
    /// </summary>
    public static GameRender instance;

    public FloorRender floorRender;

    /// <summary>
    /// Cached in Awake from PrefabManager.instance and used to pick a prefab when the pool has no
    /// render to reuse.
    /// </summary>
    private PrefabManager prefabManager;

    //debug
    [Header("Debug")]
    public Transform debugHolder;
    public GameObject debugCurrentLayerGrp;

    //Entity pools
    [Header("Entity Pool")]
    public Transform entityPoolHolderTfm;

    [Header("Effects")]
    public Transform effectsHolder;

    //Others
    [Header("Map Editor")]
    public Transform godSculptPrj;

    [Header("InWorld Overlays")]
    public float yOffset;

    /// <summary>
    /// Holds one list per overlay type, created for every enum value in Awake, so indexing by any
    /// Type value finds a list.
    /// </summary>
    private Dictionary<InWorldEntityOverlayBaseUI.Type, List<InWorldEntityOverlayBaseUI>> overlaysDict = new Dictionary<InWorldEntityOverlayBaseUI.Type, List<InWorldEntityOverlayBaseUI>>();
    private Dictionary<Building, List<InWorldEntityOverlayBaseUI>> overlaysBuildingDict = new Dictionary<Building, List<InWorldEntityOverlayBaseUI>>();

    [Header("Train")]
    public List<TrackProgressReference> trackProgressRefs;

    /// <summary>
    /// Built in Awake from trackProgressRefs; when two references share a trackTypeId the one
    /// earlier in the list wins, because the loop runs from the end and later assignments overwrite
    /// earlier ones.
    /// </summary>
    public Dictionary<TrackID, TrackProgressReference> trackProgressDict = new Dictionary<TrackID, TrackProgressReference>();

    [Header("Temp military")]
    public Transform militaryRangePrj;

    [Header("Temp religous")]
    public Projector religousRangePrj;

    [Header("Arc Manager")]
    public ArcMeshManager arcMeshManager;

    [Header("Victory BotCam")]
    public Camera botCamera;
    public GameObject botGrp;
    public GameOverBot gameOverBot;

    [Header("Track Unconnections")]
    public Transform trackUnconnectionsTfm;

    //helper
    [HideInInspector] public bool hasDoneFirstPass;

    [UnityEngine.Serialization.FormerlySerializedAs("isShowingHeightLeewayIndicators")]
    [HideInInspector] public bool isShowingHeightOccupationIndicators;

    private Entity eventEntity;

    /// <summary>
    /// Scratch holder for a particle system's MainModule; MainModule is a struct view, so writing
    /// simulationSpeed through it changes the particle system it was read from.
    /// </summary>
    private ParticleSystem.MainModule main;

    public Dictionary<int, EntityRender> entityRenderDict = new Dictionary<int, EntityRender>();//UId, EntityRender
    /// <summary>
    /// Entities waiting for CustomUpdate to drop or build their render; the two Queue methods keep
    /// an entity in at most one of these two sets.
    /// </summary>
    private HashSet<Entity> queuedHiddenEntities = new HashSet<Entity>();
    private HashSet<Entity> queuedVisibleEntities = new HashSet<Entity>();
    /// <summary>
    /// Renders here stay across calls and are updated on each CustomUpdate until RemoveDirtyEntity
    /// or a hide takes them out.
    /// </summary>
    public LinkedList<EntityRender> dirtyEntityRenders = new LinkedList<EntityRender>();//for each update
    /// <summary>
    /// Uids marked dirty while no render exists; CustomUpdate moves a uid into dirtyEntityRenders
    /// when it creates that entity's render.
    /// </summary>
    private HashSet<int> queuedDirtyEntityUIds = new HashSet<int>();
    /// <summary>
    /// Events buffered until the next CustomUpdate, which handles and releases them in arrival
    /// order and then clears the list.
    /// </summary>
    private List<EntityEvent> dirtyEvents = new List<EntityEvent>();//for each update

    /// <summary>
    /// Pool of inactive renders: the outer key is the entity type, filled for every type in Awake;
    /// the inner key is the entity's byteTypeId, whose stack is created lazily on first release.
    /// </summary>
    private Dictionary<EntityInfo.Type, Dictionary<byte, Stack<EntityRender>>> entityRenderPool = new Dictionary<EntityInfo.Type, Dictionary<byte, Stack<EntityRender>>>(new EntityInfoTypeComparer());//EntityType, EntityHash, Stack of cached EntityRender

    public System.Random rndGen;

    public XXHash xxHash = new XXHash(0);

    /// <summary>
    /// Sets up shared state: the singleton, the MaterialPropertyBlock stored on EntityRender, the
    /// cached PrefabManager (which must already be assigned), hidden projector and bot objects, and
    /// one empty entry per enum value in the overlay and pool dictionaries.
    /// </summary>
    void Awake() {
        instance = this;

        EntityRender.propertyBlock = new MaterialPropertyBlock();

        prefabManager = PrefabManager.instance;

		godSculptPrj.gameObject.SetActive(false);
		militaryRangePrj.gameObject.SetActive(false);

        foreach (InWorldEntityOverlayBaseUI.Type v in EnumUtil.GetValues<InWorldEntityOverlayBaseUI.Type>()) {
            overlaysDict.Add(v, new List<InWorldEntityOverlayBaseUI>());
        }

        for (int i = trackProgressRefs.Count; i-- > 0;) {
            trackProgressDict[trackProgressRefs[i].trackTypeId] = trackProgressRefs[i];
        }

        // Every entity type gets an empty inner dictionary here, so CreateEntityRender and
        // ReleaseEntityRender can index entityRenderPool by type without a check.
        foreach(EntityInfo.Type v in EnumUtil.GetValues<EntityInfo.Type>()) {
            entityRenderPool[v] = new Dictionary<byte, Stack<EntityRender>>();
        }

        botGrp.SetActive(false);
    }

    void OnDestroy() {
        Debug.Log("GameRender.OnDestroy()");
        // Clears the static reference so the destroyed component is no longer reachable through
        // GameRender.instance.
        instance = null;
        floorRender = null;
    }

    ~GameRender() {
        // Runs when the garbage collector finalizes the managed object, which can be later than
        // Unity destroying the component; it only logs.
        Debug.Log("#FINALISE# GameRender");
    }

    //called by game when game is ready for rendering
    public void Init(Game game) {
        // Floor data is handed to floorRender before state becomes ACTIVE.
        floorRender.Init(game.floorData);
        state = State.ACTIVE;
        // The map editor runs without fog and forces speed 1 on registered particles, renders and
        // the building loop bus; other modes turn fog on.
        if (game.mode == Game.Mode.MAP_EDITOR) {
            RenderSettings.fog = false;
            OnGameSpeedUpdated(1);
        } else {
            RenderSettings.fog = true;
        }
    }

    public void InitGame() {
        floorRender.InitGame();
    }

    public void UnInitGame() {
        // Stops every coroutine started on this component, including a thumbnail capture still in
        // progress.
        StopAllCoroutines();
    }

    //NOTE:called after first passing EntityExtraInfoObject change detection (for init)
    public void OnPostFirstCustomUpdate() {
        // Applying the current game speed here brings every registered particle system and render
        // to it after the initial pass; for example, a game at speed 0 pauses them all at this
        // point.
        hasDoneFirstPass = true;
        OnGameSpeedUpdated(CoreManager.instance.GetGameSpeed());
    }

    /// <summary>
    /// Each call instantiates a new ice prefab rather than taking one from a pool, parents it under
    /// floorRender.ices and places it at the layer through SetGroundLocationDirect.
    /// </summary>
    public void CreateIceRender(FloorTileLayer iceLayer) {
        IceRender iceRender = Instantiate(PrefabManager.instance.iceLayerPfb);
        iceRender.gameObject.transform.SetParent(floorRender.ices);
        floorRender.SetGroundLocationDirect(iceRender.transform, iceLayer, -1);
    }

    /// <summary>
    /// Reuses a stacked render for the entity's type and byteTypeId when one exists, otherwise
    /// instantiates the prefab PrefabManager picks. Either way the render is renamed, reparented by
    /// entity type and bound with OnCreation, and only then activated; uid 42 gives a name ending
    /// in [42].
    /// </summary>
    private EntityRender CreateEntityRender(Entity entity) {
        EntityRender ret = null;
        if(entityRenderPool[entity.type].TryGetValue(entity.byteTypeId, out Stack<EntityRender> entityRenders)) {
            if(entityRenders.Count > 0) {
                ret = entityRenders.Pop();
            }
        }
        if(ret == null) {
            EntityRender pfb = prefabManager.GetPrefab(entity);
            ret = this.CustomInstantiate(pfb, true);
        }
        ret.name = ReusableData.FormatString("{0}[{1}]", Lexicon.GetName(entity), entity.uid);
        floorRender.SetEntityParent(ret, entity.type);
        ret.OnCreation(entity);
        ret.gameObject.SetActive(true);
        return ret;
    }

    /// <summary>
    /// Returns null when no render is shown for the uid, because TryGetValue writes the default
    /// into the shared ReusableData.tempEntityRender field.
    /// </summary>
    public EntityRender GetEntityRender(int uid) {
        entityRenderDict.TryGetValue(uid, out ReusableData.tempEntityRender);
        return ReusableData.tempEntityRender;
    }

    /// <summary>
    /// Pushes the render onto its type and byteTypeId stack, creating that stack on first use, then
    /// resets it and parks it inactive under entityPoolHolderTfm.
    /// </summary>
    private void ReleaseEntityRender(EntityRender entityRender) {
        Dictionary<byte, Stack<EntityRender>> entityRenders = entityRenderPool[entityRender.entity.type];
        if (!entityRenders.TryGetValue(entityRender.entity.byteTypeId, out Stack<EntityRender> entityRenderStack)) {
            entityRenderStack = new Stack<EntityRender>();
            entityRenders[entityRender.entity.byteTypeId] = entityRenderStack;
        }
        entityRenderStack.Push(entityRender);
        entityRender.Reset();
        entityRender.transform.SetParent(entityPoolHolderTfm);
        entityRender.gameObject.SetActive(false);
    }

    /// <summary>
    /// Cancels any pending hide and queues the entity to be shown; returns false when it was
    /// already queued.
    /// </summary>
    public bool QueueEntityRenderCreation(Entity entity) {
        queuedHiddenEntities.Remove(entity);
        return queuedVisibleEntities.Add(entity);
    }

    /// <summary>
    /// Cancels any pending show, so whichever of the two queue calls comes last before CustomUpdate
    /// decides the outcome.
    /// </summary>
    public void QueueEntityRenderHide(Entity entity) {
        queuedVisibleEntities.Remove(entity);
        queuedHiddenEntities.Add(entity);
    }

    /// <summary>
    /// Always defers through the uid set, even when a render already exists; the uid is consumed
    /// only when CustomUpdate creates a render for that entity, or dropped by a hide or
    /// RemoveDirtyEntity.
    /// </summary>
    public void AddDirtyEntityToQueue(int entityUId) {
        queuedDirtyEntityUIds.Add(entityUId);
    }

    /// <summary>
    /// Marks a shown entity dirty at once by appending its render, or remembers the uid so the
    /// render is marked when CustomUpdate creates it.
    /// </summary>
    public void AddDirtyEntity(int entityUId) {
        if(entityRenderDict.TryGetValue(entityUId, out EntityRender entityRender)) {
            dirtyEntityRenders.AddLast(entityRender);
            return;
        }
        queuedDirtyEntityUIds.Add(entityUId);
    }

    /// <summary>
    /// Unmarks the entity in both places, whether or not its render exists yet.
    /// </summary>
    public void RemoveDirtyEntity(int entityUId) {
        if(entityRenderDict.TryGetValue(entityUId, out EntityRender entityRender)) {
            dirtyEntityRenders.Remove(entityRender);
        }
        queuedDirtyEntityUIds.Remove(entityUId);
    }

    /// <summary>
    /// The event is only buffered here; CustomUpdate hands it to its entity's render, if one
    /// exists, and then releases it.
    /// </summary>
    public void AddEntityEvent(EntityEvent entityEvent) {
        dirtyEvents.Add(entityEvent);
    }

    /// <summary>
    /// The order matters: floor first, then hides, then shows, which also take up dirty uids queued
    /// before the render existed. Buffered events follow, so they reach renders created in this
    /// call, and each dirty render's own CustomUpdate comes last.
    /// </summary>
    public void CustomUpdate(bool isFirst = false) {
        float p = Time.realtimeSinceStartup;
        floorRender.CustomUpdate(isFirst);
        // Only the first pass logs how long the floor update took.
        if(isFirst) {
            Debug.LogFormat("TOOK - floorRender.CustomUpdate: {0}", Time.realtimeSinceStartup - p);
        }

        //process queued entity renders
        foreach (Entity entity in queuedHiddenEntities) {//hide
            // A queued hide for an entity with no shown render does nothing.
            if(entityRenderDict.TryGetValue(entity.uid, out EntityRender entityRender)) {
                // A destroyed Unity object compares equal to null here, so it is not passed on
                // to be released.
                if (entityRender == null) {//entity destroyed due LRU
                    Debug.Log("#RENDER# null for:" + entity.uid.ToString());
                } else {
                    ReleaseEntityRender(entityRender);
                }
                // The uid leaves the dictionary and the queues even when the render object was
                // already destroyed, so a later show builds a fresh render.
                entityRenderDict.Remove(entity.uid);
                dirtyEntityRenders.Remove(entityRender);//maybe no need because release deactivates
                queuedVisibleEntities.Remove(entity);//to be safe
                queuedDirtyEntityUIds.Remove(entity.uid);//to be safe
            }
        }
        queuedHiddenEntities.Clear();
        foreach (Entity entity in queuedVisibleEntities) {//show
            // An entity that is already shown is skipped, so repeated show requests never create a
            // second render.
            if (!entityRenderDict.ContainsKey(entity.uid)) {
                entityRenderDict[entity.uid] = CreateEntityRender(entity);
                // Remove returns true only if the uid was queued dirty; that pending mark then
                // moves onto the new render.
                if(queuedDirtyEntityUIds.Remove(entity.uid)) {
                    dirtyEntityRenders.AddLast(entityRenderDict[entity.uid]);
                }
            }
        }
        queuedVisibleEntities.Clear();

        //process dirty events
        for (int i = 0, iMax = dirtyEvents.Count; i < iMax; i++) {
            // Events whose entity has no render are skipped but still released, like handled ones.
            EntityEvent evnt = dirtyEvents[i];
            if(entityRenderDict.TryGetValue(evnt.entityUId, out EntityRender entityRender)) {
                entityRender.ProcessEvent(evnt);
            }
            evnt.Release();
        }
        dirtyEvents.Clear();

        //process dirty EntityRender
        LinkedListNode<EntityRender> currEntityRender = dirtyEntityRenders.First;
        while (currEntityRender != null) {
            currEntityRender.Value.CustomUpdate();
            currEntityRender = currEntityRender.Next;
        }
    }

    /// <summary>
    /// Renders the main camera once into a temporary 128x128 target with a 24-bit depth buffer and
    /// copies it into a new ARGB32 Texture2D without mipmaps, which is returned to the caller.
    /// </summary>
    public Texture2D CaptureScreen() {
        RenderTexture activeRenderTexture = RenderTexture.GetTemporary(128, 128, 24);
        CameraManager.instance.cam.targetTexture = activeRenderTexture;
        CameraManager.instance.cam.Render();

        // Read the pixels into a Texture2D
        RenderTexture.active = activeRenderTexture;
        // ReadPixels copies from RenderTexture.active, so the temporary target has to be made
        // active before this read.
        Texture2D ret = new Texture2D(activeRenderTexture.width, activeRenderTexture.height, TextureFormat.ARGB32, false);
        ret.ReadPixels(new Rect(0, 0, activeRenderTexture.width, activeRenderTexture.height), 0, 0);
        ret.Apply();

        // The camera is detached from the temporary target before that target goes back to the
        // pool.
        CameraManager.instance.cam.targetTexture = null;

        RenderTexture.ReleaseTemporary(activeRenderTexture);

        return ret;
    }

    /// <summary>
    /// Coroutine that sets shadows to all types at unlimited distance and yields one frame before
    /// rendering. It renders a 380x380 thumbnail into the editor's current scenario, then restores
    /// the saved shadow settings.
    /// </summary>
    public System.Collections.IEnumerator CaptureScenarioThumbnailCo() {
        ShadowQuality prevShadows = QualitySettings.shadows;
        float prevShadDist = QualitySettings.shadowDistance;

        QualitySettings.shadows = ShadowQuality.All;
        QualitySettings.shadowDistance = float.MaxValue;

        yield return null;

        RenderTexture activeRenderTexture = RenderTexture.GetTemporary(380, 380, 24);
        CameraManager.instance.cam.targetTexture = activeRenderTexture;
        CameraManager.instance.cam.Render();

        // Read the pixels into a Texture2D
        RenderTexture.active = activeRenderTexture;
        // A new texture is assigned to the scenario on each run.
        Game.instance.editorCurrentScenarioGame.thumbnail = new Texture2D(activeRenderTexture.width, activeRenderTexture.height, TextureFormat.ARGB32, false);
        Game.instance.editorCurrentScenarioGame.thumbnail.ReadPixels(new Rect(0, 0, activeRenderTexture.width, activeRenderTexture.height), 0, 0);
        Game.instance.editorCurrentScenarioGame.thumbnail.Apply();

        CameraManager.instance.cam.targetTexture = null;
        RenderTexture.ReleaseTemporary(activeRenderTexture);

        QualitySettings.shadows = prevShadows;
        QualitySettings.shadowDistance = prevShadDist;
    }

    /// <summary>
    /// Particle systems whose speed follows the game speed; entries whose Unity objects were
    /// destroyed are purged on the next speed update.
    /// </summary>
    private HashSet<ParticleSystem> registeredParticleSystems = new HashSet<ParticleSystem>();
    private List<ParticleSystem> destroyedParticleSystems = new List<ParticleSystem>();

    /// <summary>
    /// A speed of 0 pauses particles and the BUILDING LOOP audio bus. Any other value resumes
    /// paused particles and sets their simulation speed to it, so a speed of 3 runs them three
    /// times as fast. Animating and game-speed renders are told in both cases.
    /// </summary>
    public void OnGameSpeedUpdated(int gameSpeed) {
        destroyedParticleSystems.Clear();
        foreach (ParticleSystem registeredParticleSystem in registeredParticleSystems) {
            // A destroyed system compares equal to null; it is collected and removed after the
            // loop, because changing the HashSet during the foreach would throw.
            if(registeredParticleSystem == null) {
                destroyedParticleSystems.Add(registeredParticleSystem);
                continue;
            }
            main = registeredParticleSystem.main;
            if (gameSpeed == 0) {
                registeredParticleSystem.Pause();
            } else {
                if (registeredParticleSystem.isPaused) {
                    registeredParticleSystem.Play();
                }
                // simulationSpeed is written only for nonzero speeds, so a paused system keeps its
                // last running speed.
                main.simulationSpeed = gameSpeed;
            }
        }
        for (int i = destroyedParticleSystems.Count; i-- > 0;) {
            registeredParticleSystems.Remove(destroyedParticleSystems[i]);
        }

        UpdateAnimatingEntityRenders(gameSpeed);
        UpdateGameSpeedEntityRenders(gameSpeed);

        if(gameSpeed == 0) {
            MasterAudio.PauseBus("BUILDING LOOP");
        } else {
            MasterAudio.UnpauseBus("BUILDING LOOP");
        }
    }

    public void RegisterParticleEffect(ParticleSystem particleSystem) {
        // New systems start at the current game speed; at speed 0 this sets simulationSpeed to 0
        // instead of pausing them.
        main = particleSystem.main;
        main.simulationSpeed = CoreManager.instance.GetGameSpeed();
        registeredParticleSystems.Add(particleSystem);
    }

    public void DeregisterParticleEffect(ParticleSystem particleSystem) {
        registeredParticleSystems.Remove(particleSystem);
    }

    /// <summary>
    /// Unlike the game-speed hash set, this list keeps duplicates: a render registered twice gets
    /// OnUpdateGameSpeed twice and needs two deregistrations.
    /// </summary>
    private LinkedList<EntityRender> animatingRenders = new LinkedList<EntityRender>();

    public void RegisterAnimatingEntityRender(EntityRender entityRender) {
        animatingRenders.AddLast(entityRender);
    }

    public void DeregisterAnimatingEntityRender(EntityRender entityRender) {
        animatingRenders.Remove(entityRender);
    }

    private void UpdateAnimatingEntityRenders(int gameSpeed) {
        LinkedListNode<EntityRender> curr = animatingRenders.First;
        while(curr != null) {
            curr.Value.OnUpdateGameSpeed(gameSpeed);
            curr = curr.Next;
        }
    }

    /// <summary>
    /// A set, so registering the same render again has no effect.
    /// </summary>
    private HashSet<EntityRender> registeredGameSpeedEntityRenderHash = new HashSet<EntityRender>();

    public void RegisterGameSpeedEntityRender(EntityRender entityRender) {
        registeredGameSpeedEntityRenderHash.Add(entityRender);
    }

    public void DeregisterGameSpeedEntityRender(EntityRender entityRender) {
        registeredGameSpeedEntityRenderHash.Remove(entityRender);
    }

    private void UpdateGameSpeedEntityRenders(int gameSpeed) {
        foreach (EntityRender entityRender in registeredGameSpeedEntityRenderHash) {
            entityRender.OnUpdateGameSpeed(gameSpeed);
        }
    }

    /// <summary>
    /// Per-player debug marker lists keyed by Player.gameId; the markers are pooled
    /// AssetPoolManager items handed back through the matching Clear method.
    /// </summary>
    private Dictionary<byte, List<AITerritoryExpansionWeightingRender>> aiTerritoryExpansionWeightingIndicators = new Dictionary<byte, List<AITerritoryExpansionWeightingRender>>();//PlayerId, list of iconHolder
    private Dictionary<byte, List<DebugAIPotentialSheepFarmLocationRender>> aiSheepFarmLayerIndicators = new Dictionary<byte, List<DebugAIPotentialSheepFarmLocationRender>>();//PlayerId, list of iconHolder
    private Dictionary<byte, List<DebugAIPotentialFishingHutLocationRender>> aiFishingHutLayerIndicators = new Dictionary<byte, List<DebugAIPotentialFishingHutLocationRender>>();//PlayerId, list of iconHolder
    private Dictionary<byte, List<DebugAIPotentialMountainMineLocationRender>> aiMountainMineLayerIndicators = new Dictionary<byte, List<DebugAIPotentialMountainMineLocationRender>>();//PlayerId, list of iconHolder
    private Dictionary<byte, List<DebugAIReservedCoordRender>> aiReservedCoordsIndicator = new Dictionary<byte, List<DebugAIReservedCoordRender>>();//PlayerId, list of cone

    /// <summary>
    /// Passing null clears every marker kind for all players, then pathfinding points are cleared
    /// too.
    /// </summary>
    public void ClearAllDebugs() {
        ClearAITerritoryExpansionWeightings(null);
        ClearAIFishingHutLayers(null);
        ClearAIMountainMineLayers(null);
        ClearAIReservedCoords(null);
        ClearAISheepFarmLayers(null);
        ClearDebugPathfinding();
    }

    /// <summary>
    /// With null, every pooled item of this type is reset and all players are forgotten. With a
    /// player, only that player's markers go back to the pool and its list is kept, now empty. The
    /// other marker Clear methods follow the same pattern.
    /// </summary>
    public void ClearAITerritoryExpansionWeightings(Player player) {
        if(player == null) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItems<AITerritoryExpansionWeightingRender>();
            aiTerritoryExpansionWeightingIndicators.Clear();
            return;
        }
        if (aiTerritoryExpansionWeightingIndicators.ContainsKey(player.gameId)) {
            List<AITerritoryExpansionWeightingRender> list = aiTerritoryExpansionWeightingIndicators[player.gameId];
            for (int i = list.Count; i-- > 0;) {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem<AITerritoryExpansionWeightingRender>(list[i]);
            }
            list.Clear();
        }
    }

    /// <summary>
    /// Old markers for the player are cleared first; then one marker per weighting is placed on the
    /// top layer of its coord and initialised from that weighting.
    /// </summary>
    public void RefreshAITerritoryExpansionWeightings(Player player, List<AI2MilitaryExpansionTarget> weightings) {
        ClearAITerritoryExpansionWeightings(player);
        if (!aiTerritoryExpansionWeightingIndicators.ContainsKey(player.gameId)) {
            aiTerritoryExpansionWeightingIndicators.Add(player.gameId, new List<AITerritoryExpansionWeightingRender>());
        }
        for (int i = weightings.Count; i-- > 0;) {
            AITerritoryExpansionWeightingRender weightRender = ResourceSingleton<AssetPoolManager>.Instance.Get<AITerritoryExpansionWeightingRender>();
            weightRender.Activate(debugHolder);
            FloorRender.SetLayerHeight(weightRender.transform, Game.instance.floorData.GetTopLayer(weightings[i].coord));
            weightRender.Init(weightings[i]);
            aiTerritoryExpansionWeightingIndicators[player.gameId].Add(weightRender);
        }
    }

    public void ClearAISheepFarmLayers(Player player) {
        if(player == null) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItems<DebugAIPotentialSheepFarmLocationRender>();
            aiSheepFarmLayerIndicators.Clear();
            return;
        }
        if (aiSheepFarmLayerIndicators.ContainsKey(player.gameId)) {
            List<DebugAIPotentialSheepFarmLocationRender> list = aiSheepFarmLayerIndicators[player.gameId];
            for (int i = list.Count; i-- > 0;) {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem<DebugAIPotentialSheepFarmLocationRender>(list[i]);
            }
            list.Clear();
        }
    }

    /// <summary>
    /// Each location yields one full-size marker at the building entrance, plus markers scaled 0.6
    /// per building coord, 0.4 per path coord and 0.2 per field layer; 4 building, 3 path and 6
    /// field entries give 14 markers.
    /// </summary>
    public void RefreshAISheepFarmBuildingPlacementSpecs(Player player, List<AIPotentialSheepFarmLocation> locations) {
        ClearAISheepFarmLayers(player);
        if (!aiSheepFarmLayerIndicators.ContainsKey(player.gameId)) {
            aiSheepFarmLayerIndicators.Add(player.gameId, new List<DebugAIPotentialSheepFarmLocationRender>());
        }
        foreach (AIPotentialSheepFarmLocation v in locations) {
            DebugAIPotentialSheepFarmLocationRender iconRender;
            iconRender = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugAIPotentialSheepFarmLocationRender>();
            iconRender.Activate(debugHolder);
            FloorRender.SetLayerHeight(iconRender.transform, v.buildingEntranceLayer);
            aiSheepFarmLayerIndicators[player.gameId].Add(iconRender);
            foreach (FloorIntVector2 coord in v.buildingCoordHash) {
                iconRender = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugAIPotentialSheepFarmLocationRender>();
                iconRender.Activate(debugHolder);
                FloorRender.SetLayerHeight(iconRender.transform, Game.instance.floorData.GetTopLayer(coord));
                iconRender.transform.localScale = Vector3.one * 0.6f;
                aiSheepFarmLayerIndicators[player.gameId].Add(iconRender);
            }
            foreach (FloorIntVector2 coord in v.pathCoordHash) {
                iconRender = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugAIPotentialSheepFarmLocationRender>();
                iconRender.Activate(debugHolder);
                FloorRender.SetLayerHeight(iconRender.transform, Game.instance.floorData.GetTopLayer(coord));
                iconRender.transform.localScale = Vector3.one * 0.4f;
                aiSheepFarmLayerIndicators[player.gameId].Add(iconRender);
            }
            foreach (FloorTileLayer layer in v.fieldLayerHash) {
                iconRender = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugAIPotentialSheepFarmLocationRender>();
                iconRender.Activate(debugHolder);
                FloorRender.SetLayerHeight(iconRender.transform, layer);
                iconRender.transform.localScale = Vector3.one * 0.2f;
                aiSheepFarmLayerIndicators[player.gameId].Add(iconRender);
            }
        }
    }

    public void ClearAIFishingHutLayers(Player player) {
        if (player == null) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItems<DebugAIPotentialFishingHutLocationRender>();
            aiFishingHutLayerIndicators.Clear();
            return;
        }
        if (aiFishingHutLayerIndicators.ContainsKey(player.gameId)) {
            List<DebugAIPotentialFishingHutLocationRender> list = aiFishingHutLayerIndicators[player.gameId];
            for (int i = list.Count; i-- > 0;) {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem<DebugAIPotentialFishingHutLocationRender>(list[i]);
            }
            list.Clear();
        }
    }

    /// <summary>
    /// One marker per spec, on the top layer of its main coord; the queue is enumerated rather than
    /// dequeued, so the caller's specs stay in place.
    /// </summary>
    public void RefreshAIFishingHutBuildingPlacementSpecs(Player player, Queue<BuildingPlacementSpec> specs) {
        ClearAIFishingHutLayers(player);
        if (!aiFishingHutLayerIndicators.ContainsKey(player.gameId)) {
            aiFishingHutLayerIndicators.Add(player.gameId, new List<DebugAIPotentialFishingHutLocationRender>());
        }
        foreach (BuildingPlacementSpec v in specs) {
            DebugAIPotentialFishingHutLocationRender iconRender;
            iconRender = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugAIPotentialFishingHutLocationRender>();
            iconRender.Activate(debugHolder);
            FloorRender.SetLayerHeight(iconRender.transform, Game.instance.floorData.GetTopLayer(v.mainCoord));
            aiFishingHutLayerIndicators[player.gameId].Add(iconRender);
        }
    }

    public void ClearAIMountainMineLayers(Player player) {
        if (player == null) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItems<DebugAIPotentialMountainMineLocationRender>();
            aiMountainMineLayerIndicators.Clear();
            return;
        }
        if (aiMountainMineLayerIndicators.ContainsKey(player.gameId)) {
            List<DebugAIPotentialMountainMineLocationRender> list = aiMountainMineLayerIndicators[player.gameId];
            for (int i = list.Count; i-- > 0;) {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem<DebugAIPotentialMountainMineLocationRender>(list[i]);
            }
            list.Clear();
        }
    }

    public void RefreshAIMountainMineBuildingPlacementSpecs(Player player, Queue<BuildingPlacementSpec> specs) {
        ClearAIMountainMineLayers(player);
        if (!aiMountainMineLayerIndicators.ContainsKey(player.gameId)) {
            aiMountainMineLayerIndicators.Add(player.gameId, new List<DebugAIPotentialMountainMineLocationRender>());
        }
        foreach (BuildingPlacementSpec v in specs) {
            DebugAIPotentialMountainMineLocationRender iconRender;
            iconRender = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugAIPotentialMountainMineLocationRender>();
            iconRender.Activate(debugHolder);
            FloorRender.SetLayerHeight(iconRender.transform, Game.instance.floorData.GetTopLayer(v.mainCoord));
            aiMountainMineLayerIndicators[player.gameId].Add(iconRender);
        }
    }

    public void ClearAIReservedCoords(Player player) {
        if(player == null) {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItems<DebugAIReservedCoordRender>();
            aiReservedCoordsIndicator.Clear();
            return;
        }
        if (aiReservedCoordsIndicator.ContainsKey(player.gameId)) {
            List<DebugAIReservedCoordRender> list = aiReservedCoordsIndicator[player.gameId];
            for (int i = list.Count; i-- > 0;) {
                ResourceSingleton<AssetPoolManager>.Instance.ResetItem<DebugAIReservedCoordRender>(list[i]);
            }
            list.Clear();
        }
    }

    /// <summary>
    /// One marker per reserved coord, placed on that coord's top layer.
    /// </summary>
    public void RefreshAIReservedCoords(Player player, HashSet<FloorIntVector2> reservedCoordsHash) {
        ClearAIReservedCoords(player);
        if (!aiReservedCoordsIndicator.ContainsKey(player.gameId)) {
            aiReservedCoordsIndicator.Add(player.gameId, new List<DebugAIReservedCoordRender>());
        }
        foreach (FloorIntVector2 coord in reservedCoordsHash) {
            DebugAIReservedCoordRender iconRender;
            iconRender = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugAIReservedCoordRender>();
            iconRender.Activate(debugHolder);
            FloorRender.SetLayerHeight(iconRender.transform, Game.instance.floorData.GetTopLayer(coord));
            aiReservedCoordsIndicator[player.gameId].Add(iconRender);
        }
    }

    /// <summary>
    /// Pathfinding points are not tracked per player, so this resets every one of them.
    /// </summary>
    public void ClearDebugPathfinding() {
        Debug.Log("ClearDebugPathfinding");
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<DebugPathfindingPoint>();
    }

    /// <summary>
    /// The point is positioned through floorRender's raycast placement at the layer's coord, and
    /// only ClearDebugPathfinding takes it away again.
    /// </summary>
    public void AddDebugPathfinding(FloorTileLayer layer) {
        DebugPathfindingPoint point = ResourceSingleton<AssetPoolManager>.Instance.Get<DebugPathfindingPoint>();
        point.Activate();
        floorRender.SetGroundLocationRaycast(layer.coord, point.transform, 5000f, false);
    }

    /// <summary>
    /// Religious range projector pool: idle projectors wait inactive in the stack, and active ones
    /// are tracked in the hash set.
    /// </summary>
    private Stack<Projector> availableReligousProjectors = new Stack<Projector>();
    private HashSet<Projector> usedReligousProjectorsHash = new HashSet<Projector>();

    /// <summary>
    /// Reuses an idle projector or clones the religousRangePrj template under the same parent, then
    /// activates and tracks it.
    /// </summary>
    public Projector GetReligousProjector() {
        Projector ret = null;
        if(availableReligousProjectors.Count > 0) {
            ret = availableReligousProjectors.Pop();
        } else {
            ret = Instantiate(religousRangePrj, religousRangePrj.transform.parent);
        }
        ret.gameObject.SetActive(true);
        usedReligousProjectorsHash.Add(ret);
        return ret;
    }
    /// <summary>
    /// Ignores null and any projector not currently in use, so resetting one twice cannot push it
    /// onto the stack twice.
    /// </summary>
    public void ResetReligousProjector(Projector proj) {
        if(proj == null || !usedReligousProjectorsHash.Contains(proj)) {
            return;
        }
        proj.gameObject.SetActive(false);
        usedReligousProjectorsHash.Remove(proj);
        availableReligousProjectors.Push(proj);
    }

    /// <summary>
    /// Returns every active projector to the pool in one pass; the set is cleared after the loop
    /// rather than during it.
    /// </summary>
    public void ResetReligousProjectors() {
        foreach(Projector proj in usedReligousProjectorsHash) {
            proj.gameObject.SetActive(false);
            availableReligousProjectors.Push(proj);
        }
        usedReligousProjectorsHash.Clear();
    }

    public void SetTrackUnconnectionMarkersVisibility(bool isOn) {
    }
}
