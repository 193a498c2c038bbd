/*
 * Declares an empty pooled-item base type and four subclasses, none adding members.
 */
using UnityEngine;

public class IceEdgeRender : AssetPoolItem {
}
public class IceEdge0NRender : IceEdgeRender {
}
public class IceEdge1NRender : IceEdgeRender {
}
public class IceEdge2NRender : IceEdgeRender {
}
public class IceEdge3NRender : IceEdgeRender {
}
