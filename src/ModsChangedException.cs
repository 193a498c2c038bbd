/*
 * An exception type that carries the mod instances involved; it sets no message of its own.
 */
using System;
using System.Collections.Generic;

public class ModsChangedException : Exception
{
    public List<ModInstance> modInstances;
}
