/*
 * Tree render with no behaviour of its own; fading, darkness and events all come from TreeRender.
 */
using UnityEngine;

public class OakTreeRender : TreeRender
{
}
