/*
 * Flag bits for which parts of an entity changed; POSITION and ANIMATION use separate bits, so
 * they combine with bitwise OR.
 */
using System;

[Flags]
public enum EntityDirtyType
{
	NONE = 0x1,
	POSITION = 0x2,
	ANIMATION = 0x4
}
