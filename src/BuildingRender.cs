/*
 * Drives the in-world look of one building by showing and hiding child objects picked by the
 * building's age and state. ProcessChildren scans the prefab's children by name and fills the
 * per-age arrays for main bodies, construction stages, burnable meshes and rubble. OnCreation
 * hides everything and then reapplies the current state. After that, entity events routed through
 * ProcessEvent switch pieces on and off as construction, upgrade, processing and destruction
 * progress. Pooled overlay UI, a pooled blessing effect, and instantiated bot-generator and
 * trade-ship renders are owned here. Reset returns or destroys all of them before calling the base
 * Reset.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;

public class BuildingRender : EntityRender
{
    /// <summary>
    /// Filled in OnCreation from animTriggerGroups and compared with
    /// BuildingStateComparer.instance. Because that loop runs from the last index down to 0, when
    /// two groups share a state the one with the lower list index is written last and is the one
    /// kept.
    /// </summary>
    protected Dictionary<Building.State, AnimationTriggerGroup> animTriggerDict = new Dictionary<Building.State, AnimationTriggerGroup>(BuildingStateComparer.instance);
    /// <summary>
    /// Taken from the asset pool. It stays null for TEMPORARY buildings and after
    /// ContractOverlayHolder or Reset, so every caller null-checks it or recreates it first.
    /// </summary>
    public InWorldEntityOverlayHolderUI overlayHolder { get; private set; }
    [Header("Main")]
    public GameObject[] mainBodyGrps;
    [Header("Construction")]
    public Transform inWorldConstructionOverlayTfm;
    /// <summary>
    /// Per-age construction meshes. ShowConstructionState only ever activates element 0 of the
    /// chosen group's stage list.
    /// </summary>
    public BuildingRenderConstructionGroup[] constructionLevelGrps;
    /// <summary>
    /// Per-age scaffolding. During an upgrade the slot one above the current age is shown, so the
    /// array needs an entry for the target age.
    /// </summary>
    public GameObject[] scaffoldingGrps;
    [Header("Destruction")]
    public BuildingRenderDestructionComp[] destructionCmps;
    public BuildingRenderDestructionComp[] underConstructionDestructionCmps;
    /// <summary>
    /// Rubble components per age. OnCompleteDestruction activates the one for the current age.
    /// </summary>
    public BuildingRenderDestructionCompleteComp[] destructionCompleteCmps;
    [Header("Animation Triggers")]
    public List<AnimationTriggerGroup> animTriggerGroups;
    [Header("Audio Transform")]
    public Transform customAudioTfm;
    [Header("Production Animations")]
    public BuildingProductionRender productionRender;

    /// <summary>
    /// Burnable mesh renderers per age, collected from "main" children by ProcessChildren and
    /// toggled by the destruction methods.
    /// </summary>
    public BuildingDestructionGroup[] destructionAgeGroups;
    /// <summary>
    /// Same as destructionAgeGroups, but for the meshes of buildings destroyed while still under
    /// construction.
    /// </summary>
    public BuildingDestructionGroup[] constructionDestructionAgeGroups;

    /// <summary>
    /// Set by SetToAnim. The state is only sampled at a chosen time and then disabled again, never
    /// left playing.
    /// </summary>
    private AnimationState curAnimState;
    private Animation curAnim;
    /// <summary>
    /// The entity cast as Building in OnCreation; almost every method here reads it.
    /// </summary>
    protected Building building;
    /// <summary>
    /// Exists only while OnSelectableUpdated reports a positive value; otherwise it is returned to
    /// the pool.
    /// </summary>
    InWorldSelectableIndicatorOverlayUI selectableIndicatorOverlayUI;
    protected BotGeneratorRender botGeneratorRender;
    protected TradeTerminalShipRender tradeTerminalShipRender;
    protected BuildingBlessingEffectRender blessingVFX;

    /// <summary>
    /// Maps direct children to per-age slots by name. The part before the first underscore picks
    /// the role ("main", "construction" or "rubble", compared case-insensitively). The next part
    /// picks the age: "l2" to "l5" give indices 1 to 4, and anything else leaves index 0. For
    /// example, "Main_L3" splits into ["Main","L3"] and fills slot 2. Children with other prefixes
    /// are ignored.
    /// </summary>
    public override void ProcessChildren()
    {
        foreach (Transform t in transform)
        {
            var nameParts = t.name.Split('_');
            Debug.LogFormat("nameParts[0]: {0}", nameParts[0]);
            // Default slot when the level suffix matches none of l2 to l5.
            int ageIndex = 0;

            if (string.Equals(nameParts[0], "main", System.StringComparison.OrdinalIgnoreCase))
            {
                if (string.Equals(nameParts[1], "l2", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 1; 
                }

                else if (string.Equals(nameParts[1], "l3", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 2;
                }

                else if (string.Equals(nameParts[1], "l4", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 3;
                }

                else if (string.Equals(nameParts[1], "l5", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 4;
                }

                // Arrays are allocated with five slots only when null. An already assigned array
                // keeps its other entries, and only the matched slot is overwritten.
                if (mainBodyGrps == null)
                {
                    mainBodyGrps = new GameObject[5];           // HARDCODED NUMBER of AgeTypes
                }

                mainBodyGrps[ageIndex] = t.gameObject;

                if (destructionAgeGroups == null)
                {
                    destructionAgeGroups = new BuildingDestructionGroup[5];
                }

                // A fresh group replaces any earlier one for this age, so a second child mapped to
                // the same age discards the entries gathered for the first.
                destructionAgeGroups[ageIndex] = new BuildingDestructionGroup();
                var ageGrp = destructionAgeGroups[ageIndex];

                foreach (Transform grandChild in t.transform)
                {
                    var grandChildNameParts = grandChild.name.Split('_');
                    // A grandchild counts as burnable when its last underscore-separated segment
                    // ends with "burn", in any case. For example, "Roof_Burn" and "Wall_Afterburn"
                    // both qualify. Only grandchildren that carry a MeshRenderer become entries.
                    if (grandChildNameParts[grandChildNameParts.Length - 1].EndsWith("burn", System.StringComparison.OrdinalIgnoreCase))
                    {
                        var meshRnd = grandChild.GetComponent<MeshRenderer>();
                        if (meshRnd != null)
                        {
                            var entry = new BuildingDestructionEntry();
                            entry.targetMeshRnd = meshRnd;
                            ageGrp.entries.Add(entry);
                        }
                    }
                }

                // Second pass over the same grandchildren, this time looking for a first name
                // segment of "production".
                foreach (Transform grandChild in t.transform)
                {
                    if (string.Equals(grandChild.name.Split('_')[0], "production", System.StringComparison.OrdinalIgnoreCase))
                    {
                        Animation anim;
                        if (grandChild.TryGetComponent<Animation>(out anim) && anim != null)
                        {
                            List<AnimationClip> clpsList = new List<AnimationClip>();

                            // Iterating an Animation yields its AnimationStates; each clip is
                            // looked up by the state's name.
                            foreach (AnimationState state in anim)
                            {
                                clpsList.Add(anim.GetClip(state.name));
                            }

                            Debug.LogFormat("[{1}] ProcChildren - clips: {0}", clpsList.PrintList(), this);

                            // A new BuildingProductionRender is added to each production
                            // grandchild that has an Animation, and the field ends up pointing at
                            // the last one added.
                            productionRender = grandChild.gameObject.AddComponent<BuildingProductionRender>();
                            Debug.LogFormat("ProcChildren - productionRender: {0}", productionRender);
                            productionRender.anim = anim;

                            foreach (AnimationClip clp in clpsList)
                            {
                                Debug.LogFormat("clip.name: {0}", clp.name);
                                // Clips are sorted by name suffix into idle, process-once and
                                // process-loop. Names with other suffixes are skipped, and a later
                                // clip with the same suffix overwrites an earlier one.
                                if (clp.name.EndsWith("idle", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    productionRender.productionIdleClp = clp;
                                }

                                else if (clp.name.EndsWith("processonce", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    productionRender.productionProcessOnceClp = clp;
                                }

                                else if (clp.name.EndsWith("processloop", System.StringComparison.OrdinalIgnoreCase))
                                {
                                    productionRender.productionProcessLoopClp = clp;
                                }
                            }

                            // Called only after all three clip slots have been assigned from this
                            // Animation.
                            productionRender.ProcessClips();
                        }

                        var particles = grandChild.GetComponents<ParticleSystem>();
                        if (particles != null)
                        {
                            foreach (var particle in particles)
                            {
                                // A component is added here only if none exists yet. Particles
                                // from a production child without an Animation are therefore
                                // attached to whatever productionRender already refers to, which
                                // may sit on another child.
                                if (productionRender == null)
                                {
                                    productionRender = grandChild.gameObject.AddComponent<BuildingProductionRender>();
                                }

                                // The particle list is created lazily and is added to across all
                                // production children.
                                if (productionRender.productionPrts == null)
                                {
                                    productionRender.productionPrts = new List<ParticleSystem>();
                                }

                                productionRender.productionPrts.Add(particle);
                            }
                        }
                    }
                }
            }

            else if (string.Equals(nameParts[0], "construction", System.StringComparison.OrdinalIgnoreCase))
            {
                // Same l2 to l5 mapping as for main bodies, with index 0 as the default.
                if (string.Equals(nameParts[1], "l2", System.StringComparison.OrdinalIgnoreCase)) 
                { 
                    ageIndex = 1;
                }

                else if (string.Equals(nameParts[1], "l3", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 2;
                }

                else if (string.Equals(nameParts[1], "l4", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 3;
                }

                else if (string.Equals(nameParts[1], "l5", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 4;
                }

                if (constructionLevelGrps == null)
                {
                    constructionLevelGrps = new BuildingRenderConstructionGroup[5];      
                }

                // Each group holds a single stage, the construction child itself, which is the
                // element 0 that ShowConstructionState activates.
                constructionLevelGrps[ageIndex] = new BuildingRenderConstructionGroup { constructionStages = new List<GameObject> { t.gameObject } };

                if (constructionDestructionAgeGroups == null)
                {
                    constructionDestructionAgeGroups = new BuildingDestructionGroup[5];   // HARDCODED NUMBER of AgeTypes    
                }

                constructionDestructionAgeGroups[ageIndex] = new BuildingDestructionGroup();
                var ageGrp = constructionDestructionAgeGroups[ageIndex];

                foreach (Transform grandChild in t.transform)
                {
                    var grandChildNameParts = grandChild.name.Split('_');
                    // Same "ends with burn" rule as for main bodies, but the entries go into the
                    // under-construction destruction groups.
                    if (grandChildNameParts[grandChildNameParts.Length - 1].EndsWith("burn", System.StringComparison.OrdinalIgnoreCase))
                    {
                        var meshRnd = grandChild.GetComponent<MeshRenderer>();
                        if (meshRnd != null)
                        {
                            var entry = new BuildingDestructionEntry();

                            Debug.LogFormat("yes construction destruction entry!");

                            entry.targetMeshRnd = meshRnd;
                            ageGrp.entries.Add(entry);
                        }
                    }
                }
            }

            else if (string.Equals(nameParts[0], "rubble", System.StringComparison.OrdinalIgnoreCase))
            {
                // Allocated with five slots only when null, like the other per-age arrays.
                if (destructionCompleteCmps == null)
                {
                    destructionCompleteCmps = new BuildingRenderDestructionCompleteComp[5];   // HARDCODED NUMBER of AgeTypes 
                }


                // Every rubble child gets its own completion component before its age is parsed,
                // even if a later child overwrites the same slot.
                var cmp = t.gameObject.AddComponent<BuildingRenderDestructionCompleteComp>();    
                
                if (string.Equals(nameParts[1], "l2", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 1;
                }

                else if (string.Equals(nameParts[1], "l3", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 2;
                }

                else if (string.Equals(nameParts[1], "l4", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 3;
                }

                else if (string.Equals(nameParts[1], "l5", System.StringComparison.OrdinalIgnoreCase))
                {
                    ageIndex = 4;
                }

                destructionCompleteCmps[ageIndex] = cmp;

                foreach (Transform grandChild in t.transform)
                {
                    var grandChildNameParts = grandChild.name.Split('_');
                    // Unlike the main and construction passes, the last segment must equal "Burn"
                    // exactly (case-insensitive). So "Wall_Burn" qualifies here but
                    // "Wall_Afterburn" does not.
                    if (string.Equals(grandChildNameParts[grandChildNameParts.Length - 1], "Burn", System.StringComparison.OrdinalIgnoreCase))
                    {
                        var meshRnd = grandChild.GetComponent<MeshRenderer>();
                        if (meshRnd != null)
                        {
                            // The renderer list is created on first use.
                            if (cmp.targetMeshRnds == null)
                            {
                                cmp.targetMeshRnds = new List<MeshRenderer>();
                            }

                            cmp.targetMeshRnds.Add(meshRnd);
                        }
                    }
                }

            }
        }
    }

    public override void OnCreation(Entity entity)
    {
        // Everything below reads building, so the cast happens before any other step.
        building = entity as Building;
        base.OnCreation(entity);

        // All bodies, construction stages, scaffolding and destruction pieces are hidden first, so
        // OnEventStateChange and InstantRefresh only need to turn on what the state requires.
        HideMainBodies();
        HideConstructionStates();
        HideDestructionStates();

        // TEMPORARY buildings get no overlay UI. RefreshInWorldOverlayPosition and
        // SetInWorldOverlayPosition then do nothing, because overlayHolder is null.
        if (building.state != Building.State.TEMPORARY)
        {
            CreateInWorldOverlayUI();
        }

        // PLACEHOLDER buildings are moved onto the "Default" layer.
        if (building.state == Building.State.PLACEHOLDER)
        {
            gameObject.ChangeLayers(LayerMask.NameToLayer("Default"));
        }

        // Shows the pieces for the current state and moves the overlay to the matching anchor.
        OnEventStateChange();

        // If ProcessChildren never set the field, a BuildingProductionRender already present among
        // the children is used instead.
        if (productionRender == null)
        {
            productionRender = GetComponentInChildren<BuildingProductionRender>();
        }

        if (productionRender != null)
        {
            productionRender.Init(this);
        }

        // TEMPORARY buildings are placed from tempOccupierData; all others from occupierData.
        if (building.state == Building.State.TEMPORARY)
        {
            OnTempPositionUpdated();
        }

        else
        {
            OnPositionUpdated();
        }

        // Applies destruction, upgrade and construction visuals directly from the state, since the
        // events that would normally trigger them have already happened.
        if (building.state != Building.State.TEMPORARY)
        {
            InstantRefresh();
        }

        // Walks backwards from Count-1 down to 0; see the dictionary field for which group wins on
        // duplicate states.
        var animGrpCount = animTriggerGroups.Count;
        while (animGrpCount-- > 0)
        {
            var animGrp = animTriggerGroups[animGrpCount];
            animGrp.Init();
            animTriggerDict[animGrp.buildingState] = animGrp;
        }

        // The bot-generator render is instantiated only once and reused on later creations until
        // Reset destroys it. Init is still called every time with the current data.
        var botCreationData = building.botCreationData;
        if (botCreationData != null)
        {
            if (botGeneratorRender == null)
            {
                botGeneratorRender = Instantiate(PrefabManager.instance.botGeneratorRenderPfb, transform, true);
            }

            botGeneratorRender.Init(building, botCreationData);
        }

        // Regular and allied trade terminals share one ship render. If both data objects are
        // present, Init runs twice, and the allied data is applied last.
        var tradeTerminalData = building.tradeTerminalData;
        if (tradeTerminalData != null)
        {
            if (tradeTerminalShipRender == null)
            {
                var tradeTerminalShipRenderPfb = PrefabManager.instance.GetTradeTerminalShipRender(building.typeId);

                tradeTerminalShipRender = Instantiate(tradeTerminalShipRenderPfb, transform, true);
            }

            tradeTerminalShipRender.Init(building, tradeTerminalData);
        }

        var alliedTradeTerminalData = building.alliedTradeTerminalData;
        if (alliedTradeTerminalData != null)
        {
            if (tradeTerminalShipRender == null)
            {
                var tradeTerminalShipRenderPfb = PrefabManager.instance.GetTradeTerminalShipRender(building.typeId);
                tradeTerminalShipRender = Instantiate(tradeTerminalShipRenderPfb, transform, true);
            }

            tradeTerminalShipRender.Init(building, alliedTradeTerminalData);
        }

        // Sub-building renders found anywhere below this transform are created with the same
        // entity.
        var subBuildingRenders = transform.GetComponentsInChildren<SubBuildingRender>();

        foreach (SubBuildingRender subBuildingRender in subBuildingRenders)
        {
            subBuildingRender.OnCreation(entity);
        }

        // For a Prepared building, a pooled dust effect plays on each additional base layer of the
        // temporary footprint that is not HIDDEN in the local player's fog of war. OnEventCreation
        // does the same for the Default state using occupierData.
        if (building.preparedState == Building.PreparedState.Prepared)
        {
            var layerCount = building.tempOccupierData.additionalBaseLayers.Count;
            for (int layerIdx = 0; layerIdx < layerCount; ++layerIdx)
            {
                var layer = building.tempOccupierData.additionalBaseLayers[layerIdx];
                if (layer.parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN)
                {
                    Vector3 pos = layer.coord.ToVector3FromCoord();
                    // The dust is placed at the layer's coordinate, raised to the height
                    // FloorRender reports for that layer.
                    pos.y = FloorRender.GetLayerHeight(pos, layer);

                    var render = ResourceSingleton<AssetPoolManager>.Instance.Get<PlaceBuildingDustEffectRender>();
                    render.Activate(GameRender.instance.effectsHolder, true);
                    render.transform.position = pos;
                    render.AutoPlayAndDestroy();
                }
            }
        }

        OnBlessingChanged();
        // Colour is applied last, so the bot-generator and trade-ship renders created above also
        // receive the owner's colour.
        OnChangeColour();
    }

    /// <summary>
    /// Returns this render to a neutral state: pooled UI goes back to the pool, all visual pieces
    /// are hidden or reset, and instantiated child renders are destroyed. base.Reset runs last,
    /// after this class has finished with its own fields.
    /// </summary>
    public override void Reset()
    {
        if (overlayHolder != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(overlayHolder);
        }
        // Cleared in every case, so a later ToggleForceExpandOverlayHolder creates a fresh holder.
        overlayHolder = null;

        if (selectableIndicatorOverlayUI != null)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(selectableIndicatorOverlayUI);
            selectableIndicatorOverlayUI = null;
        }

        HideConstructionStates();
        HideScaffolding();
        HideDestructionStates();

        // These arrays are iterated without null checks and must be assigned; only the age-group
        // arrays are checked for null.
        foreach (var cmp in destructionCmps)
        {
            if (cmp != null)
            {
                cmp.Reset();
            }
        }


        if (destructionAgeGroups != null)
        {                     
            foreach (var ageGrp in destructionAgeGroups)
            {
                if (ageGrp != null)
                {
                    foreach (var entries in ageGrp.entries)
                    {
                        if (entries != null)
                        {
                            entries.Reset();
                        }

                    }
                }
            }
        }


        foreach (var cmp in underConstructionDestructionCmps)
        {
            if (cmp != null)
            {
                cmp.Reset();
            }
        }


        // Entries of the under-construction groups are deactivated here, while the main
        // destruction entries above are reset.
        if (constructionDestructionAgeGroups != null)
        {
            foreach (var ageGrp in constructionDestructionAgeGroups)
            {
                if (ageGrp != null)
                {
                    foreach (var entries in ageGrp.entries)
                    {
                        if (entries != null)
                        {
                            entries.Deactivate();
                        }

                    }
                }
            }
        }

        foreach (var cmp in destructionCompleteCmps)
        {
            if (cmp != null)
            {
                cmp.Reset();
            }
        }

        if (productionRender != null)
        {
            productionRender.Reset();
        }

        // Also resets every animation trigger group through OnStopWorkerProcessing.
        OnStopWorkerProcessing();

        if (botGeneratorRender != null)
        {
            // Fields are nulled after Destroy, so the next OnCreation instantiates new child
            // renders instead of reusing destroyed ones.
            Destroy(botGeneratorRender.gameObject);
            botGeneratorRender = null;
        }

        if (tradeTerminalShipRender != null)
        {
            Destroy(tradeTerminalShipRender.gameObject);
            tradeTerminalShipRender = null;
        }
        if (blessingVFX != null)
        {
            // The particle system is stopped before the effect goes back to the pool.
            blessingVFX.mainParticleSystem.Stop();
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(blessingVFX);
            blessingVFX = null;
        }

        base.Reset();
    }

    protected override void OnChangeColour()
    {
        base.OnChangeColour();

        // The owner's colour id is forwarded to the child renders that exist; the base call
        // handles this render's own colouring.
        var colourId = building.ownerData.owner.colourId;

        if (botGeneratorRender != null)
        {
            botGeneratorRender.OnChangeColour(colourId);
        }

        if (tradeTerminalShipRender != null)
        {
            tradeTerminalShipRender.OnChangeColour(colourId);
        }
    }

    protected override void OnPositionUpdated()
    {
        // Snaps the transform to the ground of the main base layer.
        GameRender.instance.floorRender.SetGroundLocationDirect(transform, building.occupierData.mainBaseLayer);

        // A flipped building is mirrored by a negative X scale; GetTransformPoint negates local X
        // to match.
        transform.localScale = new Vector3(building.isFlipped ? -1.0f : 1.0f, 1.0f, 1.0f);
        transform.rotation = Quaternion.Euler(new Vector3(0.0f, building.occupierData.rotation.ConvertToDegrees(), 0.0f));

        // The overlay follows the building after every move.
        RefreshInWorldOverlayPosition();
    }

    protected override void OnTempPositionUpdated()
    {
        // Nothing is moved until the temporary footprint has a main base layer.
        if (building.tempOccupierData.mainBaseLayer == null)
        {
            return;
        }
        int upperHeightIndex = building.tempOccupierData.mainBaseLayer.renderUpperHeightData[0];
        // The height index is clamped to at least one above sea level. For example, if seaLevel
        // were 3 and the layer reported 2, the building would be placed at index 4.
        if (upperHeightIndex < FloorData.seaLevel + 1) upperHeightIndex = FloorData.seaLevel + 1;

        GameRender.instance.floorRender.SetGroundLocationDirect(transform, building.tempOccupierData.mainBaseLayer, upperHeightIndex);

        transform.localScale = new Vector3(building.tempOccupierData.isFlipped ? -1.0f : 1.0f, 1.0f, 1.0f);
        transform.rotation = Quaternion.Euler(new Vector3(0.0f, building.tempOccupierData.rotation.ConvertToDegrees(), 0.0f));
    }

    /// <summary>
    /// Picks one visual from the state in priority order: destruction complete, then
    /// UNDER_DESTRUCTION_1, then upgrading, then under construction. The production render
    /// refreshes in every case.
    /// </summary>
    protected virtual void InstantRefresh()
    {
        if (building.state == Building.State.DESTRUCTION_COMPLETE)
        {
            OnCompleteDestruction();
        }

        else if (building.state == Building.State.UNDER_DESTRUCTION_1)
        {
            // A building destroyed mid-construction first shows its construction mesh, then its
            // under-construction destruction pieces. isStarting is false here, while the
            // BuildingStartDestruction1 event passes true.
            if (building.wasUnderConstructionWhenDestroyed)
            {
                ShowConstructionState();
            }

            OnStartDestruction(building.wasUnderConstructionWhenDestroyed, false);
        }

        else if (building.IsUpgrading())
        {
            UpdateUpgradeState();
        }

        else if (building.IsUnderConstruction())
        {
            ShowConstructionState();
        }

        if (productionRender != null)
        {
            productionRender.InstantRefresh();
        }
    }

    public void RefreshInWorldOverlayPosition()
    {
        SetInWorldOverlayPosition(GetInWorldOverlayPosition());
    }

    public void SetInWorldOverlayPosition(Vector3 pos)
    {
        if (overlayHolder != null)
        {
            overlayHolder.SetPosition(pos);
        }
    }

    public override Vector3 GetInWorldOverlayPosition()
    {
        // During construction and deconstruction the overlay uses inWorldConstructionOverlayTfm
        // when it is assigned; otherwise it falls back to the base position.
        if (building.state == Building.State.UNDER_CONSTRUCTION ||
            building.state == Building.State.UNDER_DECONSTRUCTION ||
            building.state == Building.State.DECONSTRUCTION_COMPLETE)
        {
            if(inWorldConstructionOverlayTfm != null)
            {
                return inWorldConstructionOverlayTfm.position;
            }
        }

        return base.GetInWorldOverlayPosition();
    }

    /// <summary>
    /// Returns the body for the current age, or slot 0 when the age is past the array end. For
    /// example, age 4 with three slots returns slot 0. An empty array gives null.
    /// </summary>
    GameObject GetMainBody()
    {
        if (mainBodyGrps.Length == 0)
        {
            return null;
        }

        int ageIndex = (int)building.age;

        if (ageIndex >= mainBodyGrps.Length)
        {
            return mainBodyGrps[0];
        }

        return mainBodyGrps[ageIndex];
    }

    /// <summary>
    /// Only the current age's body is toggled, so callers hide all bodies first when switching
    /// ages.
    /// </summary>
    void SetMainBodyVisibility(bool isOn)
    {
        GameObject mainBody = GetMainBody();
        if(mainBody == null)
        {
            return;
        }

        mainBody.SetActive(isOn);
    }

    void HideMainBodies()
    {
        if(mainBodyGrps == null)
        {
            return;
        }

        foreach(GameObject mainBody in mainBodyGrps)
        {
            if(mainBody == null)
            {
                continue;
            }
            mainBody.SetActive(false);
        }
    }

    /// <summary>
    /// Validity toggles only the current age's main body.
    /// </summary>
    public override void SetValid()
    {
        SetMainBodyVisibility(true);
    }

    public override void SetInvalid()
    {
        SetMainBodyVisibility(false);
    }

    /// <summary>
    /// Takes a holder from the pool, binds it to this building and render, parents it under the
    /// game UI's overlay holder, and redraws every part.
    /// </summary>
    void CreateInWorldOverlayUI()
    {
        overlayHolder = ResourceSingleton<AssetPoolManager>.Instance.Get<InWorldEntityOverlayHolderUI>();
        overlayHolder.Init(building, this);
        overlayHolder.Activate(GameUI.instance.inWorldOverlayHolder, true);
        overlayHolder.Redraw(InWorldEntityOverlayHolderUI.RefreshTypes._ALL);
    }

    /// <summary>
    /// A force-expanded holder is kept; any other holder is returned to the pool.
    /// </summary>
    public void ContractOverlayHolder()
    {
        if (overlayHolder != null && !overlayHolder.isForceExpand)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(overlayHolder);
            overlayHolder = null;
        }
    }

    /// <summary>
    /// Creates the holder on demand, so force-expanding works even after the holder was contracted
    /// or never created.
    /// </summary>
    public void ToggleForceExpandOverlayHolder(bool isForceOn)
    {
        if (overlayHolder == null)
        {
            CreateInWorldOverlayUI();
        }

        overlayHolder.ToggleForceExpand(isForceOn);
    }

    public override bool CustomUpdate()
    {
        if (base.CustomUpdate())
        {
            // Child renders update only when the base update ran and the entity has the ANIMATION
            // dirty flag set.
            if ((entity.dirtyTypes & EntityDirtyType.ANIMATION) == EntityDirtyType.ANIMATION)
            {
                if (productionRender != null)
                {
                    productionRender.CustomUpdate();
                }

                if (botGeneratorRender != null)
                {
                    // Progress is forwarded only once a unit deploy tick has been recorded, that
                    // is, when the tick is above -1.
                    if(building.botCreationData.startedUnitDeployTick > -1)
                    {
                        var progress = building.botCreationData.GetBotCreationProgress();
                        botGeneratorRender.OnUpdateBotGenerationProgress(progress);
                    }
                }

                if (tradeTerminalShipRender != null)
                {
                    tradeTerminalShipRender.CustomUpdate();
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Stops sounds attached to both the building transform and the custom audio transform when
    /// this object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        MasterAudio.StopAllSoundsOfTransform(transform);
        MasterAudio.StopAllSoundsOfTransform(customAudioTfm);
    }

    public void SetToAnim(AnimationClip animClp, Animation anim)
    {
        curAnim = anim;
        // The AnimationState is looked up by the clip's name, so the clip must already be part of
        // that Animation.
        curAnimState = curAnim[animClp.name];

        ResetToCurrentAnim();
    }

    public void ResetToCurrentAnim()
    {
        if (curAnimState == null)
        {
            return;
        }

        // Enable, full weight, time 0, Sample, then disable. This poses the object at the clip's
        // first frame without leaving the state playing.
        curAnimState.enabled = true;
        curAnimState.weight = 1;
        curAnimState.normalizedTime = 0;
        curAnim.Sample();
        curAnimState.enabled = false;
    }

    void ShowConstructionState()
    {
        // Empty array: nothing is shown, and scaffolding is skipped as well.
        if (constructionLevelGrps.Length == 0)
        {
            return;
        }

        int ageIndex = (int)building.age;
        BuildingRenderConstructionGroup constructionGrp;

        // An age past the end of the array falls back to group 0, like GetMainBody.
        if (ageIndex >= constructionLevelGrps.Length)
        {
            constructionGrp = constructionLevelGrps[0];
        }

        else
        {
            constructionGrp = constructionLevelGrps[ageIndex];
        }

        if (constructionGrp != null)
        {
            if (constructionGrp.constructionStages.Count > 0 && constructionGrp.constructionStages[0] != null)
            {
                constructionGrp.constructionStages[0].gameObject.SetActive(true);
            }
        }

        // Scaffolding uses the raw age index; ShowScaffolding ignores indices outside its array.
        ShowScaffolding(ageIndex);
    }

    /// <summary>
    /// Deactivates every stage of every age group, then all scaffolding.
    /// </summary>
    void HideConstructionStates()
    {
        foreach(var constructionGrp in constructionLevelGrps)
        {
            if (constructionGrp != null)
            {
                foreach (var constructionPart in constructionGrp.constructionStages)
                {
                    if (constructionPart != null)
                    {
                        constructionPart.SetActive(false);
                    }
                }
            }
           
        }
        HideScaffolding();
    }

    protected virtual void OnConstructionCompleted()
    {
        HideConstructionStates();
        // The finished body for the current age replaces the construction stage and scaffolding.
        SetMainBodyVisibility(true);
    }

    private void ShowScaffolding(int ageIndex)
    {
        // Out-of-range indices are ignored, so asking for an age that has no scaffolding shows
        // nothing.
        if (ageIndex < scaffoldingGrps.Length)
        {
            if (scaffoldingGrps[ageIndex] != null)
            {
                scaffoldingGrps[ageIndex].gameObject.SetActive(true);
            }

        }
    }

    private void HideScaffolding()
    {
        foreach(var scaffoldingGrp in scaffoldingGrps)
        {
            if (scaffoldingGrp != null)
            { 
                scaffoldingGrp.SetActive(false);
            }
        }
    }

    protected virtual void UpdateUpgradeState()
    {
        if (building.IsUpgrading())
        {
            // An upgrade shows the scaffolding of the target age. For example, at age 1 the code
            // activates scaffoldingGrps[2].
            ShowScaffolding((int)building.age + 1);
        }
        else
        {
            HideScaffolding();
        }
    }

    protected virtual void OnUpgradeCancelled()
    {
        HideScaffolding();
    }

    protected virtual void OnUpgradeCompleted()
    {
        HideScaffolding();
        // All bodies are hidden before the current age's body is shown, so the previous age's body
        // does not stay visible.
        HideMainBodies();
        SetMainBodyVisibility(true);
    }

    /// <summary>
    /// Empty hook; subclasses may override it.
    /// </summary>
    protected virtual void OnOwnerChanged()
    {

    }

    /// <summary>
    /// Empty hook for hit events; subclasses may override it.
    /// </summary>
    protected virtual void OnEventTakeHit(FloorVector3 pos, bool isFirst)
    {

    }

    /// <summary>
    /// Empty hook for damage events; subclasses may override it.
    /// </summary>
    protected virtual void OnEventTakeDamage(int amount)
    {

    }

    /// <summary>
    /// Deactivates every destruction piece for every age, in both the normal and the
    /// under-construction sets, plus all rubble.
    /// </summary>
    void HideDestructionStates()
    {
        foreach(var cmp in destructionCmps)
        {
            if (cmp != null)
            {
                cmp.Deactivate();
            }
        }

        if (destructionAgeGroups != null)
        {
            foreach (var ageGrp in destructionAgeGroups)
            {
                if (ageGrp != null)
                {
                    foreach (var entries in ageGrp.entries)
                    {
                        if (entries != null)
                        {
                            entries.Deactivate();
                        }

                    }
                }
            }
        }


        foreach (var cmp in underConstructionDestructionCmps)
        {
            if (cmp != null)
            {
                cmp.Deactivate();
            }
        }


        if (constructionDestructionAgeGroups != null)
        {
            foreach (var ageGrp in constructionDestructionAgeGroups)
            {
                if (ageGrp != null)
                {
                    foreach (var entries in ageGrp.entries)
                    {
                        if (entries != null)
                        {
                            entries.Deactivate();
                        }

                    }
                }
            }
        }

        foreach (var cmp in destructionCompleteCmps)
        {
            if (cmp != null)
            {
                cmp.Deactivate();
            }
        }
    }

    public virtual void OnStartDestruction(bool isUnderConstruction, bool isStarting)
    {
        // The under-construction set is used when the building was destroyed mid-construction;
        // otherwise the normal set is used. In both cases only the current age's entries are
        // touched, and an age past an array's end is skipped.
        if (isUnderConstruction)
        {
            if ((int)building.age < underConstructionDestructionCmps.Length &&
                underConstructionDestructionCmps[(int)building.age] != null)
            {
                underConstructionDestructionCmps[(int)building.age].Activate(isStarting);
            }

            if(constructionDestructionAgeGroups != null)
            {
                if ((int)building.age < constructionDestructionAgeGroups.Length)
                {
                    var constructionGrp = constructionDestructionAgeGroups[(int)building.age];
                    if (constructionGrp != null)
                    {
                        foreach (var entry in constructionGrp.entries)
                        {
                            // Each burnable mesh entry of this age is activated.
                            entry.Activate();
                        }
                    }
                }
            }
        }

        else
        {
            if ((int)building.age < destructionCmps.Length &&
                destructionCmps[(int)building.age] != null)
            {
                destructionCmps[(int)building.age].Activate(isStarting);
            }

            if (destructionAgeGroups != null)
            {
                if ((int)building.age < destructionAgeGroups.Length)
                {
                    var ageGrp = destructionAgeGroups[(int)building.age];
                    if (ageGrp != null)
                    {                      
                        foreach (var entry in ageGrp.entries)
                        {
                            entry.Activate();
                        }
                        
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ends destruction for the current age. It deactivates the in-progress pieces of both sets,
    /// destroys the bot-generator object, hides construction and main bodies, and finally shows the
    /// rubble for that age if one exists.
    /// </summary>
    void OnCompleteDestruction()
    {
        if ((int)building.age < destructionCmps.Length &&
            destructionCmps[(int)building.age] != null)
        {
            destructionCmps[(int)building.age].Deactivate();
        }
     
        if (destructionAgeGroups != null)
        {                      
            if ((int)building.age < destructionAgeGroups.Length)
            {
                var ageGrp = destructionAgeGroups[(int)building.age];
                
                if (ageGrp != null)
                {
                    foreach (var entry in ageGrp.entries)
                    {
                        entry.Deactivate();
                    }
                }
            }
        }
        


        if ((int)building.age < underConstructionDestructionCmps.Length &&
            underConstructionDestructionCmps[(int)building.age] != null)
        {
            underConstructionDestructionCmps[(int)building.age].Deactivate();
        }

        if(constructionDestructionAgeGroups != null)
        {
            if ((int)building.age < constructionDestructionAgeGroups.Length)
            {
                var constructionGrp = constructionDestructionAgeGroups[(int)building.age];

                if (constructionGrp != null)
                {
                    foreach (var entry in constructionGrp.entries)
                    {
                        entry.Deactivate();
                    }
                }
            }
            
        }

        if (botGeneratorRender != null)
        {
            Destroy(botGeneratorRender.gameObject);
        }

        HideConstructionStates();
        HideMainBodies();

        // No rubble is shown when the age is beyond the rubble array.
        if ((int)building.age >= destructionCompleteCmps.Length)
        {
            return;
        }

        if (destructionCompleteCmps[(int)building.age] != null)
        {
            destructionCompleteCmps[(int)building.age].Activate();
        }
    }

    /// <summary>
    /// Scrubs the current animation state to the building's destruction progress, using the same
    /// sample-then-disable pattern as ResetToCurrentAnim.
    /// </summary>
    void UpdateDestruction()
    {
        var physicalProgressPct = building.GetDestructionProgress();

        if (curAnimState != null)
        {
            curAnimState.enabled = true;
            curAnimState.weight = 1;
            curAnimState.normalizedTime = building.GetDestructionProgress();
            curAnim.Sample();
            curAnimState.enabled = false;
        }
    }

    void OnBlessingChanged()
    {
    }

    /// <summary>
    /// Handles an event only when the base render did not. Every type listed here returns true, and
    /// any other type returns false.
    /// </summary>
    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        if (!base.ProcessEvent(entityEvent))
        {
            switch (entityEvent.type)
            {
                case EntityEvent.Type.BuildingSubAction:
                    OnSubActionEvent(entityEvent);
                    return true;

                case EntityEvent.Type.MilitaryTakeHit:
                    // The event is cast to BuildingMilitaryTakeHitEvent to read the hit position
                    // and the first-hit flag.
                    OnEventTakeHit((entityEvent as BuildingMilitaryTakeHitEvent).pos, (entityEvent as BuildingMilitaryTakeHitEvent).isFirst);
                    return true;
                case EntityEvent.Type.MilitaryTakeDamage:
                    OnEventTakeDamage(entityEvent.targetInt);
                    return true;

                case EntityEvent.Type.BuildingConstructionCompleted:
                    OnConstructionCompleted();
                    return true;

                case EntityEvent.Type.BuildingUpgradeInitiated:
                    UpdateUpgradeState();
                    return true;

                case EntityEvent.Type.BuildingUpgradeCancelled:
                    OnUpgradeCancelled();
                    return true;

                case EntityEvent.Type.BuildingUpgradeCompleted:
                    OnUpgradeCompleted();
                    return true;

                case EntityEvent.Type.BuildingStartProcessing:
                    OnStartWorkerProcessing();
                    return true;

                case EntityEvent.Type.BuildingCompleteProcessing:
                    OnCompleteWorkerProcessing();
                    return true;

                case EntityEvent.Type.BuildingCancelProcessing:
                    OnCancelWorkerProcessing();
                    return true;

                case EntityEvent.Type.BuildingStartDestruction1:
                    // targetInt of 1 marks a building that was under construction when destroyed.
                    OnStartDestruction(entityEvent.targetInt == 1, true);
                    return true;

                case EntityEvent.Type.BuildingDestructionComplete:
                    OnCompleteDestruction();
                    return true;

                case EntityEvent.Type.BuildingRemoved:
                    OnRemoved((entityEvent as BuildingRemovedEvent).floorCoords);
                    return true;

                case EntityEvent.Type.EntityToggleValid:
                    // targetInt of 1 means valid; any other value means invalid.
                    if (entityEvent.targetInt == 1)
                    {
                        SetValid();
                    }

                    else
                    {
                        SetInvalid();
                    }

                    return true;

                case EntityEvent.Type.BuildingChangedOwner:
                    OnOwnerChanged();
                    return true;

                case EntityEvent.Type.BuildingBotCreationStarted:
                    if (botGeneratorRender != null)
                    {
                        botGeneratorRender.OnBotGenerationStarted();
                    }
                    return true;

                case EntityEvent.Type.BuildingBotCreationCompleted:
                    if (botGeneratorRender != null)
                    {
                        botGeneratorRender.OnBotGenerationCompleted();
                    }
                    return true;

                // Trade and ship events are passed on to the ship render if one exists; they are
                // reported as handled either way.
                case EntityEvent.Type.BuildingTradeTerminalItemSupplied:
                case EntityEvent.Type.SpacePortShipAction:
                case EntityEvent.Type.BuildingItemSold:
                case EntityEvent.Type.BuildingItemPurchased:
                    if (tradeTerminalShipRender != null)
                    {
                        tradeTerminalShipRender.ProcessEvent(entityEvent);
                    }
                    return true;
                case EntityEvent.Type.BuildingItemContributed:
                case EntityEvent.Type.BuildingItemWithdrawn:
                    if (tradeTerminalShipRender != null)
                    {
                        tradeTerminalShipRender.ProcessEvent(entityEvent);
                    }
                    return true;
                case EntityEvent.Type.BuildingBlessingChanged:
                    OnBlessingChanged();
                    return true;
            }
        }

        return false;
    }

    protected override void OnSelectableUpdated(int infoInt)
    {
        // A positive value creates the indicator once; the value 2 is passed as the second
        // argument. Because the indicator is created only when null, a change from 1 to 2 leaves
        // the existing one as it is.
        if (infoInt > 0)
        {
            if(selectableIndicatorOverlayUI == null)
            {
                selectableIndicatorOverlayUI = GameUI.instance.CreateInWorldSelectableIndicator(GetInWorldOverlayPosition(), (infoInt == 2));
            }

        }
        else if (selectableIndicatorOverlayUI != null)
        {
            // Zero or a negative value returns the indicator to the pool.
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(selectableIndicatorOverlayUI);
            selectableIndicatorOverlayUI = null;
        }
    }

    protected override void OnSelectableHover(bool isHover)
    {
        if (selectableIndicatorOverlayUI != null)
        {
            selectableIndicatorOverlayUI.ChangeHover(isHover);
        }

        // The outline follows hover even when there is no indicator.
        ToggleOutline(isHover, OutlineMode.GAME_SELECT_HOVER);
    }

    protected virtual void OnSubActionEvent(EntityEvent entityEvent)
    {

    }


    protected override void OnEventCreation()
    {
        // Plays dust on each visible additional base layer, for buildings in the Default prepared
        // state; Prepared buildings get this in OnCreation instead.
        if (building.preparedState == Building.PreparedState.Default)
        {
            var layerCount = building.occupierData.additionalBaseLayers.Count;
            for (int layerIdx = 0; layerIdx < layerCount; ++layerIdx)
            {
                var layer = building.occupierData.additionalBaseLayers[layerIdx];
                if (layer.parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN)
                {
                    Vector3 pos = layer.coord.ToVector3FromCoord();
                    pos.y = FloorRender.GetLayerHeight(pos, layer);

                    var render = ResourceSingleton<AssetPoolManager>.Instance.Get<PlaceBuildingDustEffectRender>();
                    render.Activate(GameRender.instance.effectsHolder, true);
                    render.transform.position = pos;
                    render.AutoPlayAndDestroy();
                }
            }
        }
    }

    protected void OnRemoved(List<FloorIntVector2> floorCoords)
    {
        foreach (var floorCoord in floorCoords)
        {
            // Dust is placed on the land layer of each removed floor coordinate, skipping tiles
            // HIDDEN in the local player's fog of war.
            FloorTileLayer layer = Game.instance.floorData.GetLandLayer(floorCoord);
            if (layer.parentTile.GetFogOfWar(Player.me) != FloorTile.FogOfWar.HIDDEN)
            {
                Vector3 pos = layer.coord.ToVector3FromCoord();
                pos.y = FloorRender.GetLayerHeight(pos, layer);

                var render = ResourceSingleton<AssetPoolManager>.Instance.Get<PlaceBuildingDustEffectRender>();
                render.Activate(GameRender.instance.effectsHolder, true);
                render.transform.position = pos;
                render.AutoPlayAndDestroy();
            }
        }
    }

    protected virtual void OnStartWorkerProcessing()
    {
        if (productionRender != null)
        {
            productionRender.OnStartWorkerProcessing();
        }
    }

    /// <summary>
    /// Stopping processing also resets every animation trigger group; complete and cancel both go
    /// through here.
    /// </summary>
    protected virtual void OnStopWorkerProcessing()
    {
        if (productionRender != null)
        {
            productionRender.OnStopWorkerProcessing();
        }

        foreach(var animTriggerGrp in animTriggerGroups)
        {
            animTriggerGrp.Reset();
        }
    }

    protected virtual void OnCompleteWorkerProcessing()
    {
        OnStopWorkerProcessing();
    }

    protected virtual void OnCancelWorkerProcessing()
    {
        OnStopWorkerProcessing();
    }

    protected override void OnEventStateChange()
    {
        // The overlay is moved before visuals change, because GetInWorldOverlayPosition depends on
        // the state.
        SetInWorldOverlayPosition(GetInWorldOverlayPosition());

        switch (building.state)
        {
            case Building.State.TEMPORARY:
                // A temporary building previews either its construction stage or its finished
                // current-age body, depending on tempConstructionState.
                if (building.tempConstructionState == Building.State.UNDER_CONSTRUCTION)
                {
                    ShowConstructionState();
                    HideMainBodies();
                }
                else
                {
                    HideConstructionStates();
                    HideMainBodies();
                    SetMainBodyVisibility(true);
                }
                break;

            case Building.State.UNDER_CONSTRUCTION:
            case Building.State.PLACEHOLDER:
            case Building.State.UNDER_FREE_CONSTRUCTION:

                ShowConstructionState();
                HideMainBodies();
                break;

            case Building.State.UNDER_DECONSTRUCTION:
                ShowConstructionState();
                HideMainBodies();
                break;

            case Building.State.DECONSTRUCTION_COMPLETE:
                // Harbours and buildings with boatyard docks data keep their construction pieces
                // visible after deconstruction; other buildings hide them.
                if(!(building.typeId.IsHarbour() || building.boatyardDocksData != null))
                {
                    HideConstructionStates();
                }
                HideMainBodies();
                break;

            case Building.State.UNDER_DESTRUCTION_1:
            case Building.State.DESTROYED:
                // Handled via destruction events
                break;
            default:
                // Any other state is treated as finished: it shows the current age's body, plus
                // the next age's scaffolding when an upgrade is under way.
                HideConstructionStates();
                HideMainBodies();
                SetMainBodyVisibility(true);
                UpdateUpgradeState();
                break;
        }
    }

    public override Vector3 GetTransformPoint(Vector3 pos)
    {
        // Local X is negated to match the negative X scale that OnPositionUpdated applies to
        // flipped buildings.
        if (building.isFlipped)
        {
            pos.x = -pos.x;
        }
        return base.GetTransformPoint(pos);
    }
}
