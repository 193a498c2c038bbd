/*
 * Renders a crashed colony ship that sits on the map like flora. It shows a dirt base or a rock
 * base depending on the terrain under the ship, and shows the bot only while some player is
 * recovering the ship. On each darkness update it tints the parts with a player colour chosen by
 * the scenario. It also drives the bot's dance animation speed from the game speed. OnCreation
 * registers the render for game-speed callbacks and Reset deregisters it, so the two calls must
 * stay paired.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrashedColonyShipRender : FloraRender
{
    public GameObject dirtGrp;
    public GameObject rocksGrp;
    public List<MeshRenderer> rockMeshRenderers;

    //COLOUR SPECIAL
    public List<UnitMeshRendererMaterialRef> colour1MeshRendererRefs;
    public List<UnitMeshRendererMaterialRef> colour2MeshRendererRefs;

    //BOT
    public GameObject bot;
    public Animation botAnim;
    public SkinnedMeshRenderer botMeshRenderer;

    private CrashedColonyShip crashedColonyShip;
    //ANIM
    protected AnimationState curBotAnimState; //Anim speed changes frame speed
    protected string curAnim;

    public override void OnCreation(Entity entity)
    {
        // Cached before base.OnCreation because FloraRender.OnCreation calls OnPositionUpdated,
        // and the override here reads crashedColonyShip.state; assigning it after base creation
        // would hit a null reference.
        crashedColonyShip = entity as CrashedColonyShip;

        base.OnCreation(entity);

        GameRender.instance.RegisterGameSpeedEntityRender(this);

        //Entity
        UpdateAll();
    }

    public override void Reset()
    {
        // Undoes the registration made in OnCreation so game-speed changes no longer reach this
        // render after reset.
        GameRender.instance.DeregisterGameSpeedEntityRender(this);

        crashedColonyShip = null;

        base.Reset();
    }

    #region Update Render
    private void UpdateAll()
    {
        OnPositionUpdated();
        RefreshBotStatus();
    }

    protected override void OnPositionUpdated()
    {
        base.OnPositionUpdated();

        // Both groups are hidden first, so at most one of them ends up visible.
        rocksGrp.SetActive(false);
        dirtGrp.SetActive(false);

        // A temporary ship leaves both the dirt and the rock group hidden.
        if (crashedColonyShip.state == Flora.State.TEMPORARY)
        {
            return;
        }

        // The categories _NONE and Mud show dirt; every other terrain category shows rocks.
        if (entity.occupierData.mainBaseLayer.fullTerrainCategory == TerrainCategory._NONE || entity.occupierData.mainBaseLayer.fullTerrainCategory == TerrainCategory.Mud)
        {
            dirtGrp.SetActive(true);
        }
        else
        {
            rocksGrp.SetActive(true);
        }

    }

    public override bool ProcessEvent(EntityEvent entityEvent)
    {
        if (!base.ProcessEvent(entityEvent))
        {
            switch (entityEvent.type)
            {
                // Only the recovered event is handled here, and it reports true; every other event
                // reaches the final return false, even one the base handled.
                case EntityEvent.Type.CrashedColonyShipRecovered: RefreshBotStatus(); return true;
            }
        }

        return false;
    }

    private void RefreshBotStatus()
    {
        // The bot is visible exactly when recoveringPlayer is set, and hidden again once it
        // becomes null.
        bool isOn = crashedColonyShip.recoveringPlayer != null;

        // SetActive is skipped when the bot is already in the wanted state.
        if (bot.activeSelf == isOn)
        {
            return;
        }

        bot.SetActive(isOn);
    }
    #endregion Update Render

    #region Environment
    public override bool ApplyDarkness(float factor)
    {
        if (base.ApplyDarkness(factor) == false)
        {
            return false;
        }

        // EntityRender.propertyBlock is shared static state, so it is cleared before use.
        // _LightFactor set here stays in the block for both colour passes below, so colour-ref
        // renderers get light plus their own _Color.
        EntityRender.propertyBlock.Clear();

        EntityRender.propertyBlock.SetFloat("_LightFactor", factor);

        int i = meshRenderers.Count;
        while (i-- > 0) meshRenderers[i].SetPropertyBlock(EntityRender.propertyBlock);

        //Special colouring
        PlayerColourId playerColourId = PlayerColourId.Special1;

        // Special1 is kept outside gameplay mode or when there is no scenario data; otherwise the
        // colour comes from the lookup for the current scenario.
        if (CoreManager.instance.mode == CoreManager.Mode.GAMEPLAY && Game.instance.scenarioData != null)
        {
            ScenarioID scenarioId = Game.instance.scenarioData.scenarioId;
            ProjectRomeUser.scenarioPlayerColourDict.TryGetValue(scenarioId, out playerColourId);
        }

        Color subColour1 = playerColourId.ToColour1();
        Color subColour2 = playerColourId.ToColour2();

        //Colour1
        EntityRender.propertyBlock.SetColor("_Color", subColour1);
        foreach (UnitMeshRendererMaterialRef item in this.colour1MeshRendererRefs)
        {
            item.meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, item.materialIndex);
        }

        //Colour2
        EntityRender.propertyBlock.SetColor("_Color", subColour2);
        foreach (UnitMeshRendererMaterialRef item in this.colour2MeshRendererRefs)
        {
            item.meshRenderer.SetPropertyBlock(EntityRender.propertyBlock, item.materialIndex);
        }

        //BOT
        EntityRender.propertyBlock.Clear();
        EntityRender.propertyBlock.PopulatePropertyBlockWithPlayerColour(playerColourId);
        botMeshRenderer.SetPropertyBlock(EntityRender.propertyBlock, 0);

        //Rocks extra controls
        if (crashedColonyShip.state != Flora.State.TEMPORARY)
        {
            Color terrainColor;
            ResourceSingleton<GlobalAssetManager>.Instance.terrainColourDict.TryGetValue(entity.occupierData.mainBaseLayer.terrainType1, out terrainColor);
            //Rocks
            foreach (MeshRenderer meshRenderer in rockMeshRenderers)
            {
                EntityRender.propertyBlock.Clear();
                // Each rock gets its own random blend, 35 to 45 percent toward white, re-rolled on
                // every call. For example, 0.4 gives 60 percent terrain colour and 40 percent
                // white.
                EntityRender.propertyBlock.SetColor("_Color", Color.Lerp(terrainColor, Color.white, Random.Range(0.35f, 0.45f)));
                EntityRender.propertyBlock.SetFloat("_LightFactor", factor);
                meshRenderer.SetPropertyBlock(EntityRender.propertyBlock);
            }
        }

        return true;
    }
    #endregion Environment

    public override void OnUpdateGameSpeed(int gameSpeed)
    {
        base.OnUpdateGameSpeed(gameSpeed);

        //ANIM
        curBotAnimState = botAnim["GameOver_Bot_Dance"];

        // The Animation indexer gives null when no state has that name, hence the guard. The speed
        // equals the integer game speed: 2 plays at double rate and 0 freezes the dance.
        if (curBotAnimState != null)
        {
            curBotAnimState.speed = gameSpeed;
        }
    }
}
