/*
 * Builds one Unity mesh of translucent quads laid over the terrain's top core layers, to shade
 * tiles around a point, around a set of coords, or at coloured fixed coords. Each public Draw
 * records the type, calls Clear, collects per-tile entries in entryDict with the four corner
 * heights, colour and alpha, then calls the private Draw. The private Draw turns the dictionary
 * into vertices, colours, UVs and triangles in shared ReusableData buffers and writes them to the
 * mesh. Clear resets the instance so it can be reused, and Init or SetId gives it its id and atlas
 * position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Serialization;

public class GridOverlayRender : BaseMonoBehaviour
{
    /// <summary>
    /// Per-tile data gathered by the public Draw overloads and read by the private Draw; heightData
    /// holds four corner heights in the same order as the quad's vertices.
    /// </summary>
    private class OverlayEntry
    {
        public FloorIntVector2 coord;
        public int[] heightData;
        public Color col;
        public float alpha;
    }

    public GameObject meshChunk;
    /// <summary>
    /// Set by GetMesh on the first Draw and reused after that.
    /// </summary>
    private Mesh landMesh;

    /// <summary>
    /// Keyed by layer coord through the project's comparer, so each tile gets at most one quad; the
    /// set-based Draw relies on this to merge overlapping ranges.
    /// </summary>
    private Dictionary<FloorIntVector2, OverlayEntry> entryDict
        = new Dictionary<FloorIntVector2, OverlayEntry>(FloorIntVector2IDComparer.instance);

    /// <summary>
    /// Set once the mesh has been written, so Clear does not touch landMesh before GetMesh has
    /// assigned it.
    /// </summary>
    private bool hasDrawn;
    /// <summary>
    /// Added to each corner height before scaling so the overlay sits just above the terrain
    /// surface instead of level with it.
    /// </summary>
    private const float Y_OFFSET = 0.04f;

    private const float Y_OFFSET_INC = 0.002f;

    public enum Type
    {
        ConstructionGrid,
        CoordOverlay,
        AvailableMilitaryCoords,
    }

    public Type type { get; private set; }
    public int id { get; private set; }
    /// <summary>
    /// Position of this overlay's 128-pixel cell in the detail atlas, in UV units; SetBaseUVs
    /// offsets from it.
    /// </summary>
    private Vector2 textureCoord;

    public void Init(int id, Vector2 textureCoord)
    {
        this.id = id;
        this.textureCoord = textureCoord;
    }

    /// <summary>
    /// Used when a pooled instance is handed out again; unlike Init, it keeps the textureCoord that
    /// was set earlier.
    /// </summary>
    public void SetId(int id)
    {
        this.id = id;
    }

    public void Clear()
    {
        // Skipped before the first Draw because landMesh is still null at that point.
        if (hasDrawn)
        {
            landMesh.Clear();
            hasDrawn = false;
        }

        entryDict.Clear();
    }

    private Mesh GetMesh()
    {
        if (this.landMesh == null)
        {
            // MeshFilter.mesh gives this object its own mesh instance, so writing to it does not
            // change other objects that share the source mesh.
            this.landMesh = this.meshChunk.GetComponent<MeshFilter>().mesh;
        }

        return this.landMesh;
    }

    /// <summary>
    /// Tests every offset in the square of side 2·range+1 around centreCoord and keeps only cells
    /// strictly closer than range, which gives a disc that fades toward its edge.
    /// </summary>
    public void Draw(Type newType, FloorIntVector2 centreCoord, bool isValid, int range)
    {
        this.type = newType;
        Clear();
        for (int x = -range; x <= range; x++)
        {
            for (int y = -range; y <= range; y++)
            {
                var offset = new FloorIntVector2(x, y);
                var coord = centreCoord + offset;

                var distance = (FloorIntVector2.Distance(centreCoord, coord));
                // Cells at distance range or more are dropped, so range 0 draws nothing, and the
                // alpha stored below stays above zero.
                if (distance >= range)
                {
                    continue;
                }

                // Tiles with no top core layer get no quad.
                var topLayer = Game.instance.floorData.GetTopCoreLayer(coord);
                if (topLayer == null)
                {
                    continue;
                }

                // The corner heights are copied into a new array, so the entry keeps the values it
                // had at draw time.
                this.entryDict.Add(topLayer.coord,
                    new OverlayEntry
                    {
                        coord = topLayer.coord,
                        col = Color.black,
                        alpha = 1f - distance / range,
                        heightData = new[] { topLayer.renderUpperHeightData[0], topLayer.renderUpperHeightData[1], topLayer.renderUpperHeightData[2], topLayer.renderUpperHeightData[3] },
                    });
            }
        }

        Draw();
    }

    /// <summary>
    /// Joins the range discs around every coord in coordHash; where discs overlap, a tile keeps the
    /// highest alpha, which comes from its nearest source coord.
    /// </summary>
    public void Draw(Type type, HashSet<FloorIntVector2> coordHash, bool isValid, int range)
    {
        this.type = type;
        Clear();
        foreach (var coord in coordHash)
        {
            for (int x = -range; x <= range; x++)
            {
                for (int y = -range; y <= range; y++)
                {
                    var offset = new FloorIntVector2(x, y);
                    var coord2 = coord + offset;

                    // For construction grids the selected coords themselves are left unshaded,
                    // which leaves a band around the selection.
                    if (type == Type.ConstructionGrid && coordHash.Contains(coord2))
                    {
                        continue;
                    }

                    var distance = (FloorIntVector2.Distance(coord, coord2));
                    if (distance >= range)
                    {
                        continue;
                    }

                    // Holds the distance fraction; the stored alpha is 1 minus this value, so
                    // nearer tiles are more opaque.
                    var alpha = (distance) / range;
                    var topLayer = Game.instance.floorData.GetTopCoreLayer(coord2);
                    if (topLayer == null)
                    {
                        continue;
                    }

                    // A tile reached from several source coords keeps one entry, and its alpha
                    // only rises. For example, an entry stored at 0.25 rises to 0.75 when a nearer
                    // coord reaches it, and a later, farther coord does not lower it again.
                    if (this.entryDict.TryGetValue(topLayer.coord, out var existingEntry))
                    {
                        if (1f - alpha > existingEntry.alpha)
                        {
                            existingEntry.alpha = 1f - alpha;
                        }
                        continue;
                    }

                    this.entryDict.Add(topLayer.coord,
                        new OverlayEntry
                        {
                            coord = topLayer.coord,
                            col = Color.black,
                            alpha = 1f - alpha,
                            heightData = new[] { topLayer.renderUpperHeightData[0], topLayer.renderUpperHeightData[1], topLayer.renderUpperHeightData[2], topLayer.renderUpperHeightData[3] },
                        });
                }
            }
        }

        Draw();
    }

    /// <summary>
    /// Draws one fully opaque quad per entry in that entry's own colour, and only for CoordOverlay;
    /// for any other type Clear runs and no quads are built.
    /// </summary>
    public void Draw(Type type, List<PlayerFixedOverlayCoordEntry> coordEntries)
    {
        this.type = type;
        Clear();
        if (type == Type.CoordOverlay)
        {
            foreach (var entry in coordEntries)
            {
                var topLayer = Game.instance.floorData.GetTopCoreLayer(entry.coord);
                // Keyed by entry.coord, so a coord that appears twice in the list makes
                // Dictionary.Add throw.
                this.entryDict.Add(entry.coord,
                    new OverlayEntry
                    {
                        coord = entry.coord,
                        col = entry.GetColour(),
                        alpha = 1f,
                        heightData = new[] { topLayer.renderUpperHeightData[0], topLayer.renderUpperHeightData[1], topLayer.renderUpperHeightData[2], topLayer.renderUpperHeightData[3] },
                    });
            }
        }

        Draw();
    }

    /// <summary>
    /// Turns entryDict into geometry: four vertices, four equal colours, four UVs and six triangle
    /// indices for each entry.
    /// </summary>
    private void Draw()
    {
        var col = (Color32)Color.black;
        var length = entryDict.Count;

        // These buffers are shared through ReusableData, so each one is emptied before it is
        // filled.
        var vertices = ReusableData.tempVertices;
        vertices.Clear();
        var colors = ReusableData.tempColors;
        colors.Clear();
        var uv = ReusableData.tempUVs;
        uv.Clear();

        var triangles = ReusableData.tempTriangleList1;
        triangles.Clear();

        var mesh = GetMesh();

        int triangleIndex = 0;
        foreach (var entry in entryDict.Values)
        {
            var adjustedCoord = entry.coord;

            // Heights below 90 are raised to 90 before scaling. For example, corners at 60 and 120
            // become 90 and 120, then Y_OFFSET is added and the result is multiplied by
            // HEIGHT_SCALE.
            const int minHeight = 90;
            var heightA = entry.heightData[0];
            var heightB = entry.heightData[1];
            var heightC = entry.heightData[2];
            var heightD = entry.heightData[3];

            // The vertex order is (x, y+1), (x+1, y+1), (x, y), (x+1, y), and heightData, the UVs
            // and the triangle indices all follow that order.
            vertices.Add(new Vector3(adjustedCoord.x, (Mathf.Max(minHeight, heightA) + Y_OFFSET) * FloorTileLayerRender.HEIGHT_SCALE, adjustedCoord.y + 1));
            vertices.Add(new Vector3(adjustedCoord.x + 1, (Mathf.Max(minHeight, heightB) + Y_OFFSET) * FloorTileLayerRender.HEIGHT_SCALE, adjustedCoord.y + 1));
            vertices.Add(new Vector3(adjustedCoord.x, (Mathf.Max(minHeight, heightC) + Y_OFFSET) * FloorTileLayerRender.HEIGHT_SCALE, adjustedCoord.y));
            vertices.Add(new Vector3(adjustedCoord.x + 1, (Mathf.Max(minHeight, heightD) + Y_OFFSET) * FloorTileLayerRender.HEIGHT_SCALE, adjustedCoord.y));

            col = entry.col;
            // Alpha is stored as a truncated byte, so 0.5 becomes 127 and 1 becomes 255.
            col.a = (byte)(entry.alpha * 255f);
            colors.Add(col);
            colors.Add(col);
            colors.Add(col);
            colors.Add(col);

            SetBaseUVs(uv);

            // Each quad is two triangles that share the edge between its vertices 1 and 2;
            // triangleIndex moves on by four so the indices point at this entry's vertices.
            triangles.Add(triangleIndex);
            triangles.Add(triangleIndex + 1);
            triangles.Add(triangleIndex + 2);
            triangles.Add(triangleIndex + 2);
            triangles.Add(triangleIndex + 1);
            triangles.Add(triangleIndex + 3);
            triangleIndex += 4;

            // This runs inside the loop, so after the last entry the mesh holds the complete
            // lists; with no entries the mesh keeps whatever Clear left.
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uv);
            mesh.SetTriangles(triangles, 0);
            mesh.SetColors(colors);
        }

        // Marks the mesh as written so the next Clear empties it.
        hasDrawn = true;
    }

    /// <summary>
    /// Adds four UVs in vertex order that cover a 128×128-pixel cell starting at textureCoord; with
    /// a 1024-pixel-wide atlas, w is 0.125.
    /// </summary>
    private void SetBaseUVs(List<Vector2> uv)
    {
        var w = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasWidth;
        var h = 128f / ResourceSingleton<GlobalAssetManager>.Instance.customDetailAtlasHeight;

        var bl = new Vector2(this.textureCoord.x, this.textureCoord.y + h);
        var br = new Vector2(this.textureCoord.x + w, this.textureCoord.y + h);
        var tl = new Vector2(this.textureCoord.x, this.textureCoord.y);
        var tr = new Vector2(this.textureCoord.x + w, this.textureCoord.y);

        uv.Add(bl);
        uv.Add(br);
        uv.Add(tl);
        uv.Add(tr);
    }
}
