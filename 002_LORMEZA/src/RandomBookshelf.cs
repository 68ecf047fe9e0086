/*
 * Generates a single mesh of books. Generate walks every shelf start transform, stacks shelfCount
 * rows by shelfSpacing and steps across each row in baseWidth columns. It adds front, top, left
 * and right quads with random size changes, gaps and cover choices. AddQuad appends four vertices,
 * two triangles and UVs, and ModUv maps each side's UVs into one cell of a book texture atlas. The
 * result replaces meshFilter.sharedMesh.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// This creates a bookshelf mesh of random height and width, optionally with random gaps
/// </summary>
public class RandomBookshelf : MonoBehaviour
{
    public Vector3 shelfSize = new Vector3(1.5f, 0.5f, 0.5f);
    public Vector3 maxSizeVariation = new Vector3(0.02f, 0.05f, 0.05f);
    public float shelfSpacing = 0.8f;
    public int shelfCount = 8;
    public float baseWidth = 0.05f;
    [Range(0, 1)]
    public float gapChance;
    [Range(0, 1)]
    public float chaos = 1;

    public Vector2Int bookTextureCount = new Vector2Int(2, 2);

    public BookshelfUv[] uvs = new BookshelfUv[4];

    public Transform[] shelfStartPositions;
    public MeshRenderer rend;

    public MeshFilter meshFilter;

    public void Generate () {
        List<Vector3> verts = new List<Vector3>();
        List<int> tris = new List<int>();
        List<Vector2> meshUvs = new List<Vector2>();

        // The corners live outside the loops, so the Right quad that closes a book can reuse the
        // previous book's corners.
        Vector3 topLeft = Vector3.zero;
        Vector3 topRight = Vector3.zero;
        Vector3 bottomLeft = Vector3.zero;
        Vector3 bottomRight = Vector3.zero;
        Vector3 back_tl = Vector3.zero;
        Vector3 back_tr = Vector3.zero;
        Vector3 back_bl = Vector3.zero;
        Vector3 back_br = Vector3.zero;

        foreach (Transform shelfStart in shelfStartPositions) {
            Vector3 localShelfStart = transform.InverseTransformPoint(shelfStart.position);

            for (int shelfIndex = 0; shelfIndex < shelfCount; shelfIndex++) {
                // Per-row size offset within plus or minus maxSizeVariation; books keep it until a
                // chaos roll replaces it.
                Vector3 shelfModSize = new Vector3(Random.Range(-maxSizeVariation.x, maxSizeVariation.x),
                                                            Random.Range(-maxSizeVariation.y, maxSizeVariation.y),
                                                            Random.Range(-maxSizeVariation.z, maxSizeVariation.z));
                Vector2Int chooseCover = new Vector2Int(Random.Range(0, bookTextureCount.x), Random.Range(0, bookTextureCount.y));

                // Each column advances by baseWidth here plus shelfModSize.x at the loop end,
                // which matches the right edge used in the quads. E.g. a width of 1.5 and a
                // baseWidth of 0.05 start at -0.75 and run while the position is below 0.7.
                for (float shelfProgression = -shelfSize.x / 2; shelfProgression < (shelfSize.x / 2) - baseWidth; shelfProgression += baseWidth) {
                    // A Random.value above gapChance places a book; a gap adds no geometry but
                    // still advances the column.
                    if (Random.value > gapChance) {
                        bool placeSide = false;
                        // A chaos roll starts a new book with new non-negative size offsets and a
                        // new cover. It also adds a Right quad closing the previous book, which is
                        // skipped in the first column, where there is none.
                        if (Random.value < chaos) {
                            placeSide = true;

                            shelfModSize = new Vector3(Random.Range(0, maxSizeVariation.x), Random.Range(0, maxSizeVariation.y), Random.Range(0, maxSizeVariation.z));

                            if (shelfProgression > -shelfSize.x / 2) {
                                AddQuad(verts, tris, meshUvs, chooseCover, topRight, back_tr, bottomRight, back_br, BookshelfSide.Right);
                            }

                            chooseCover = new Vector2Int(Random.Range(0, bookTextureCount.x), Random.Range(0, bookTextureCount.y));
                        }

                        //front coords
                        float shelfBottom = -shelfSize.y / 2 + shelfIndex * shelfSpacing;
                        float bookHeight = shelfSize.y / 2 + shelfModSize.y + shelfIndex * shelfSpacing;
                        
                        // A negative z offset pulls the front face out and a positive one pushes
                        // it back; the back face stays fixed at half the depth.
                        float frontDepth = (-shelfSize.z / 2 + shelfModSize.z);

                        topLeft = localShelfStart + new Vector3(shelfProgression, bookHeight, frontDepth);
                        topRight = localShelfStart + new Vector3(shelfProgression + baseWidth + shelfModSize.x, bookHeight, frontDepth);
                        bottomLeft = localShelfStart + new Vector3(shelfProgression, shelfBottom, frontDepth);
                        bottomRight = localShelfStart + new Vector3(shelfProgression + baseWidth + shelfModSize.x, shelfBottom, frontDepth);

                        //back coords
                        float backDepth = shelfSize.z / 2;
                        back_tl = localShelfStart + new Vector3(shelfProgression , bookHeight, backDepth);
                        back_tr = localShelfStart + new Vector3(shelfProgression + baseWidth + shelfModSize.x, bookHeight, backDepth);
                        back_bl = localShelfStart + new Vector3(shelfProgression, shelfBottom, backDepth);
                        back_br = localShelfStart + new Vector3(shelfProgression + baseWidth + shelfModSize.x, shelfBottom, backDepth);

                        //Add front quad
                        AddQuad(verts, tris, meshUvs, chooseCover, topLeft, topRight, bottomLeft, bottomRight, BookshelfSide.Front);

                        // Left faces appear only where a new book starts, so consecutive columns
                        // without a chaos roll read as one wider book.
                        if (placeSide) {   
                            AddQuad(verts, tris, meshUvs, chooseCover, back_tl, topLeft, back_bl, bottomLeft, BookshelfSide.Left);
                        }

                        AddQuad(verts, tris, meshUvs, chooseCover, back_tl, back_tr, topLeft, topRight, BookshelfSide.Top);
                    }

                    shelfProgression += shelfModSize.x;
                }

                // Closes the row's last placed book with its Right face.
                AddQuad(verts, tris, meshUvs, chooseCover, topRight, back_tr, bottomRight, back_br, BookshelfSide.Right);
            }
        }

        //finish the mesh off
        Mesh shelf = new Mesh();
        shelf.SetVertices(verts.ToArray());
        shelf.SetTriangles(tris.ToArray(), 0);

        shelf.SetUVs(0, meshUvs.ToArray());

        shelf.RecalculateNormals();
        shelf.RecalculateBounds();
        shelf.RecalculateTangents();

        // A fresh mesh is built on every call and assigned as the shared mesh.
        meshFilter.sharedMesh = shelf;
    }

    void AddQuad (List<Vector3> verts, List<int> tris, List<Vector2> uv, Vector2Int coverNumber, Vector3 topleft, Vector3 topRight, Vector3 bottomLeft, Vector3 bottomRight, BookshelfSide side) {
        int arrayEndInitial = verts.Count;

        verts.Add(topleft);
        verts.Add(topRight);
        verts.Add(bottomLeft);
        verts.Add(bottomRight);

        // The triangles 0,1,2 and 3,2,1 give both halves of the quad the same winding.
        tris.Add(arrayEndInitial);
        tris.Add(arrayEndInitial + 1);
        tris.Add(arrayEndInitial + 2);

        tris.Add(arrayEndInitial + 3);
        tris.Add(arrayEndInitial + 2);
        tris.Add(arrayEndInitial + 1);

        // First throws if uvs has no entry for this side, so every BookshelfSide used here needs
        // one.
        BookshelfUv sideUv = uvs.First(x => x.side == side);
        uv.Add(ModUv(sideUv.TopLeft, coverNumber));
        uv.Add(ModUv(sideUv.TopRight, coverNumber));
        uv.Add(ModUv(sideUv.BottomLeft, coverNumber));
        uv.Add(ModUv(sideUv.BottomRight, coverNumber));
    }

    private Vector2 ModUv (Vector2 oldUv, Vector2Int bookTexture) {
        // E.g. counts of (2,2), cover (1,0) and UV (1,1) give (0.5,0.5) plus (0.5,0), so (1,0.5).
        Vector2 newUv = new Vector2(oldUv.x / bookTextureCount.x, oldUv.y / bookTextureCount.y);

        newUv.x += (float)bookTexture.x / bookTextureCount.x;
        newUv.y += (float)bookTexture.y / bookTextureCount.y;

        return newUv;
    }
}

/// <summary>
/// Corner UVs for one side, given within a single atlas cell and scaled by ModUv.
/// </summary>
[System.Serializable]
public class BookshelfUv {
    public BookshelfSide side;

    public Vector2 TopLeft;
    public Vector2 TopRight;
    public Vector2 BottomLeft;
    public Vector2 BottomRight;
}
