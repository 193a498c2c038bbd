/*
 * Wrapper that Techs.Export serialises. Export sets only techs, so both id lists stay empty there.
 */
using System.Collections.Generic;

public class TechsOverrideInfo
{
    public List<TechInfo> techs = new List<TechInfo>();
    public List<int> preresearchedTechIds = new List<int>();
    public List<int> disabledTechIds = new List<int>();
}
