/*
 * Compares TutorialDialogueID values with ==, hashes each one to its integer value, and exposes
 * one shared instance for reuse.
 */
using System.Collections.Generic;

public class TutorialDialogueIDComparer : IEqualityComparer<TutorialDialogueID>
{
    public static TutorialDialogueIDComparer instance = new TutorialDialogueIDComparer();

    public bool Equals(TutorialDialogueID x, TutorialDialogueID y)
    {
        return x == y;
    }

    public int GetHashCode(TutorialDialogueID x)
    {
        return (int)x;
    }
}
