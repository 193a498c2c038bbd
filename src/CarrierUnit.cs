/*
 * Gives carrier units two idle behaviours. One is a randomly chosen idle animation, started
 * whenever the base idle check allows it. The other is an on-demand wave that drops any pending
 * idle timestamps and registers an achievement.
 */
using UnityEngine;
#region Using Statements
#endregion

public class CarrierUnit : Unit
{
    #region Overrides

    /// <summary>
    /// Starts an activity only when the base check passes, the unit is not blocked and no sub-state
    /// is set; returns true only when one was started.
    /// </summary>
    protected override bool OnDoIdleActivity()
    {
        if (base.OnDoIdleActivity())
        {
            if (!isBlocked)
            {
                if (subState == SubState._NONE)
                {
                    // Draws from the owner's random source keyed by this unit's uid; a value up to
                    // 2 picks the first dance and 3 picks the second.
                    int randomIndex = ownerData.owner.GetRandomRange(1, 4, this.uid);
                    float duration = 4.25f;
                    if (randomIndex <= 2)
                    {
                        duration = 8.5f;
                        subState = SubState.CARRIER_IDLE_DANCE;
                    }
                    else if (randomIndex == 3)
                    {
                        duration = 8.5f;
                        subState = SubState.CARRIER_IDLE_DANCE_2;
                    }
                    else if (randomIndex < 10)
                    {
                        duration = ownerData.owner.GetRandomRange(4f, 10f, this.uid);
                        subState = SubState.IDLING_1;
                    }
                    else
                    {
                        duration = ownerData.owner.GetRandomRange(1.4f, 3f, this.uid);
                        subState = SubState.IDLING_2;
                    }
                    // Every choice is halved: either dance runs 4.25 s, and an IDLING_1 pick drawn
                    // between 4 and 10 s runs between 2 and 5 s.
                    duration *= 0.5f;

                    StartIdleActivity(duration);
                    return true;
                }
            }
        }
        return false;
    }

    #endregion

    public void DoIdleWave()
    {
        if (state == Unit.State.IDLE)
        {
            if (!isBlocked)
            {
                float duration = 4f;
                subState = SubState.CARRIER_IDLE_WAVE;
                // Both pending idle timestamps are removed before the 4 s wave is scheduled, so
                // only the wave's own timing remains queued.
                timestampData.RemoveNextTimestamp(TimestampAction.UNIT_COMPLETE_IDLE);
                timestampData.RemoveNextTimestamp(TimestampAction.UNIT_START_IDLE);
                StartIdleActivity(duration);
                ProjectRomeUser.me.RegisterAchievement(AchievementID.CARRYBOT_WAVE);
            }
        }
    }
}
