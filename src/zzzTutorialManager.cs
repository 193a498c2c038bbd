/*
 * Tracks a player's tutorial progress as two lists of objective types, the ones currently active
 * and the ones already finished. OnCreation binds the player and seeds the first objective, and
 * CheckCurrentObjectives, which reads that player, then compares active objectives against the
 * player's buildings and residences, retiring satisfied ones and queuing their successors.
 * Subscribers to onCurrentObjectivesRefreshed are notified after seeding and after any check pass
 * that completed something. Serialise and Deserialise write and read both lists in the same fixed
 * order.
 */
using System;
using System.Collections.Generic;

public class zzzTutorialManager : ISerialisable
{
    /// <summary>
    /// Stays null until OnCreation sets it, and Deserialise does not set it, so
    /// CheckCurrentObjectives must only run after OnCreation has been called.
    /// </summary>
    public Player player;

    /// <summary>
    /// Called whenever <see cref="activeTypes"/> are refreshed.
    /// </summary>
    public event Action onCurrentObjectivesRefreshed;
    
    /// <summary>
    /// Call to initialise some objectives.
    /// </summary>
    public void OnCreation(Player player)
    {
        this.player = player;

        // The first objective is to build a residence
        this.activeTypes.Add(TutorialObjective.Type.BUILD_RESIDENCE);
        
        // Invoke
        if (this.onCurrentObjectivesRefreshed != null) this.onCurrentObjectivesRefreshed.Invoke();
    }

    /// <summary>
    /// Call when you complete a specific tutorial objective type.
    /// Added to <see cref="completeTypes"/>.
    /// </summary>
    public void CompleteType(TutorialObjective.Type type)
    {
        // No duplicate check is made, so a type completed twice appears twice in completeTypes.
        this.completeTypes.Add(type);
    }

    /// <summary>
    /// Loops through <see cref="activeTypes"/> to check if they've been completed.
    /// If so, removes them and adds the objectives that follow them.
    /// Triggers <see cref="onCurrentObjectivesRefreshed"/> at the end.
    /// </summary>
    public void CheckCurrentObjectives()
    {
        // Lets the event fire only when at least one objective finished, so a pass that changes
        // nothing notifies no one.
        bool anyCompleted = false;
        
        // Walks backwards so that RemoveAt(i) only shifts entries already visited. Successors are
        // appended at the end, beyond i, so they are not checked until the next call: with
        // [BUILD_RESIDENCE] and three residences, BUILD_RESIDENCE is removed, BUILD_WELL lands at
        // index 0, and the loop ends with i at -1.
        for (int i = this.activeTypes.Count - 1; i >= 0; i--)
        {
            TutorialObjective.Type t = this.activeTypes[i];

            // Types with no case here, such as the HAVE_FUN types added below, are left in
            // activeTypes untouched.
            switch (t)
            {
                // Any Colony_Ship building counts, whatever its state.
                case TutorialObjective.Type.BUILD_HEADQUARTERS:
                    // If we have a HQ...
                    if (this.player.buildings.Exists(_b => _b.typeId == BuildingID.Colony_Ship))
                    {
                        this.activeTypes.RemoveAt(i);
                        this.activeTypes.Add(TutorialObjective.Type.BUILD_RESIDENCE);
                        CompleteType(t);
                        anyCompleted = true;
                    }
                    continue;

                case TutorialObjective.Type.BUILD_PATH:
                    Building ship = this.player.buildings.Find(_b => _b.typeId == BuildingID.Colony_Ship);
                    continue;

                case TutorialObjective.Type.BUILD_RESIDENCE:
                    // Counts residences without looking at their state; three or more completes
                    // the objective.
                    if (this.player.residences.Count >= 3)
                    {
                        this.activeTypes.RemoveAt(i);
                        this.activeTypes.Add(TutorialObjective.Type.BUILD_WELL);
                        CompleteType(t);
                        anyCompleted = true;
                    }
                    continue;

                case TutorialObjective.Type.BUILD_WELL:
                    // If we have at least one active well...
                    if (this.player.buildings.FindAll(_b => _b.typeId == BuildingID.Well && _b.state == Building.State.ACTIVE).Count >= 1)
                    {
                        this.activeTypes.RemoveAt(i);
                        this.activeTypes.Add(TutorialObjective.Type.BUILD_LUMBERJACK);
                        this.activeTypes.Add(TutorialObjective.Type.BUILD_SAWMILL);
                        CompleteType(t);
                        anyCompleted = true;
                    }
                    continue;

                case TutorialObjective.Type.BUILD_LUMBERJACK:
                    // If at least one lumberjack is active...
                    if (this.player.buildings.FindAll(_b => _b.typeId == BuildingID.Lumberjack_Hut && _b.state == Building.State.ACTIVE).Count >= 1)
                    {
                        this.activeTypes.RemoveAt(i);
                        // The lumberjack and sawmill objectives run in parallel, and only the one
                        // finishing second queues BUILD_FOOD_SOURCE, because it no longer finds
                        // the other in the list. If both finish in one pass, BUILD_SAWMILL sits at
                        // the higher index and is visited first, sees BUILD_LUMBERJACK still
                        // present and adds nothing; BUILD_LUMBERJACK then finds BUILD_SAWMILL gone
                        // and adds BUILD_FOOD_SOURCE exactly once.
                        if (!this.activeTypes.Contains(TutorialObjective.Type.BUILD_SAWMILL)) this.activeTypes.Add(TutorialObjective.Type.BUILD_FOOD_SOURCE);
                        CompleteType(t);
                        anyCompleted = true;
                    }
                    continue;

                case TutorialObjective.Type.BUILD_SAWMILL:
                    if (this.player.buildings.FindAll(_b => _b.typeId == BuildingID.Sawmill && _b.state == Building.State.ACTIVE).Count >= 1)
                    {
                        this.activeTypes.RemoveAt(i);
                        if (!this.activeTypes.Contains(TutorialObjective.Type.BUILD_LUMBERJACK)) this.activeTypes.Add(TutorialObjective.Type.BUILD_FOOD_SOURCE);
                        CompleteType(t);
                        anyCompleted = true;
                    }
                    continue;

                case TutorialObjective.Type.BUILD_FOOD_SOURCE:
                    // If we have a farm or fishing hut active...
                    if (this.player.buildings.FindAll(_b => (_b.typeId == BuildingID.Fishing_Hut || _b.typeId == BuildingID.Wheat_Farm || _b.typeId == BuildingID.Sheep_Farm || _b.typeId == BuildingID.Cow_Farm) && _b.state == Building.State.ACTIVE).Count >= 1)
                    {
                        this.activeTypes.RemoveAt(i);
                        this.activeTypes.Add(TutorialObjective.Type.BUILD_WATCHTOWER);
                        CompleteType(t);
                        anyCompleted = true;
                    }
                    continue;

                case TutorialObjective.Type.BUILD_WATCHTOWER:
                    // If we have a watchtower...
                    if (this.player.buildings.FindAll(_b => _b.typeId == BuildingID.Watchtower && _b.state == Building.State.ACTIVE).Count >= 1)
                    {
                        // Completion queues three HAVE_FUN objectives; since none has a case
                        // above, they stay active from then on.
                        this.activeTypes.RemoveAt(i);
                        this.activeTypes.Add(TutorialObjective.Type.HAVE_FUN_1);
                        this.activeTypes.Add(TutorialObjective.Type.HAVE_FUN_2);
                        this.activeTypes.Add(TutorialObjective.Type.HAVE_FUN_3);
                        CompleteType(t);
                        anyCompleted = true;
                    }
                    continue;
            }
        }
        
        // Invoke
        if (anyCompleted && this.onCurrentObjectivesRefreshed != null) this.onCurrentObjectivesRefreshed.Invoke();
    }

    /// <summary>
    /// Current active tutorial types.
    /// </summary>
    public List<TutorialObjective.Type> activeTypes = new List<TutorialObjective.Type>();

    /// <summary>
    /// Tutorial objective types we've already completed (by playing the game).
    /// </summary>
    public List<TutorialObjective.Type> completeTypes = new List<TutorialObjective.Type>();

    #region Serialisation
    public int Serialise(byte[] buffer, int offset)
    {
        // Order matters: Deserialise reads activeTypes first and then completeTypes, and the
        // returned offset points just past both lists.
        offset = DataEncoder.Encode(this.activeTypes, buffer, offset);
        offset = DataEncoder.Encode(this.completeTypes, buffer, offset);

        return offset;
    }
    public int Deserialise(byte[] buffer, int offset)
    {
        // The out parameters replace both list instances outright, so references to the previous
        // lists no longer reflect this object. Player and event subscribers are left as they were.
        offset = DataEncoder.Decode(out this.activeTypes, buffer, offset);
        offset = DataEncoder.Decode(out this.completeTypes, buffer, offset);

        return offset;
    }
    #endregion
}
