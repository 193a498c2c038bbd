/*
 * Tracks whether one tutorial objective is done and raises onComplete or onUncomplete only when
 * the flag actually changes. Reset clears the flag without raising either event. Serialise and
 * Deserialise move the dialogue id, the flag and the requirement list through a byte buffer in a
 * fixed order.
 */
using System;
using System.Collections.Generic;

public class GameObjective : ISerialisable
{
    public TutorialDialogueID dialogueId = TutorialDialogueID._Empty;
    public List<Requirement> requirements = new List<Requirement>();
    public bool isComplete;
    public event Action onComplete;
    public event Action onUncomplete;

    public void Complete()
    {
        // The guard makes repeated calls do nothing, so onComplete fires once for each change from
        // incomplete to complete.
        if (!isComplete)
        {
            this.isComplete = true;
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }

    public void Uncomplete()
    {
        if (this.isComplete)
        {
            this.isComplete = false;
            if (onUncomplete != null)
            {
                onUncomplete();
            }
        }
    }

    /// <summary>
    /// Reset writes the flag directly, so onUncomplete listeners are not told.
    /// </summary>
    public void Reset()
    {
        this.isComplete = false;
    }

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(dialogueId, buffer, offset);
        offset = DataEncoder.Encode(isComplete, buffer, offset);
        offset = DataEncoder.EncodeList<Requirement>(requirements, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        // Fields are read in the same order Serialise writes them, and each call returns the
        // offset just past the bytes it consumed.
        offset = DataEncoder.Decode(out dialogueId, buffer, offset);
        offset = DataEncoder.Decode(out isComplete, buffer, offset);
        offset = DataEncoder.DecodeList<Requirement>(out requirements, buffer, offset);
        return offset;
    }
}
