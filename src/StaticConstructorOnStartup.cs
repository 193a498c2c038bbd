/*
 * An attribute type that adds no members to what Attribute provides.
 */
using System;

public class StaticConstructorOnStartup : Attribute
{

}
