/*
 * After the network scene wakes up, clones the first hoe piece that has a TerrainOp into two
 * leveling pieces, one round and one square, set to level only. Both are added to the scene's
 * prefab list and the hoe's piece table. Each clone gets a ghost visual. The square one keeps the
 * source mesh and records its measured radius. The round one gets a generated cylinder of radius 1
 * on a new child. The visual data goes into Mod.GhostVisuals for GhostHeightPatch to scale.
 * ModLoc.Register then writes the names.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace ExampleCallMethodMod;

/// <summary>
/// Holds the path of the visual under the ghost, its local scale and the radius it shows at that
/// scale. GhostHeightPatch multiplies X and Z by CurrentRadius divided by BaseRadius.
/// </summary>
public class GhostVisualInfo
{
    public string VisualPath;

    public Vector3 BaseScale;

    public float BaseRadius;
}

[HarmonyPatch(typeof(ZNetScene), "Awake")]
public static class ZNetScenePatch
{
    /// <summary>
    /// Number of segments around the cylinder. Each ring holds one extra vertex, 33 in all, so the
    /// seam at a full turn has its own copy.
    /// </summary>
    private const int CylinderSegments = 32;

    /// <summary>
    /// Built on first use and then shared by every later call.
    /// </summary>
    private static Mesh cylinderMesh;

    private static void Postfix(ZNetScene __instance)
    {
        var hoe = ObjectDB.instance.GetItemPrefab("Hoe")?.GetComponent<ItemDrop>();
        var hoePieces = hoe?.m_itemData.m_shared.m_buildPieces;

        if (hoePieces == null || __instance == null)
        {
            Mod.Log.LogWarning("Не найдена таблица пьесов мотыги, режимы не добавлены");
            return;
        }

        // Null or destroyed entries are removed first, so the name check below never touches them.
        var removed = hoePieces.m_pieces.RemoveAll(piece => piece == null);

        if (removed > 0)
        {
            Mod.Log.LogInfo($"Убрано {removed} уничтоженных пьесов из таблицы мотыги");
        }

        // Уже добавляли — повторно не нужно.
        if (hoePieces.m_pieces.Any(piece => piece.name == Mod.LevelPieceName))
        {
            return;
        }

        GameObject source = null;

        // The first piece with a TerrainOp anywhere in its hierarchy becomes the template for
        // settings and visuals.
        foreach (var piece in hoePieces.m_pieces)
        {
            if (piece?.GetComponentInChildren<TerrainOp>() != null)
            {
                source = piece;
                break;
            }
        }

        if (source == null)
        {
            Mod.Log.LogWarning("В таблице мотыги не найдено ни одного пьеса с TerrainOp, режимы не добавлены");
            return;
        }

        RegisterClone(__instance, hoePieces, source, Mod.LevelPieceName, ModLoc.RoundPieceToken, false);
        RegisterClone(__instance, hoePieces, source, Mod.LevelPieceSquareName, ModLoc.SquarePieceToken, true);

        ModLoc.Register();
    }

    private static void RegisterClone(ZNetScene scene, PieceTable table, GameObject source, string cloneName, string nameToken, bool square)
    {
        // The global TerrainOp switch is set only for the duration of Instantiate and is cleared
        // right after.
        TerrainOp.m_forceDisableTerrainOps = true;
        var clone = UnityEngine.Object.Instantiate(source, scene.transform);
        TerrainOp.m_forceDisableTerrainOps = false;
        clone.name = cloneName;

        var op = clone.GetComponentInChildren<TerrainOp>();
        // Makes the copy a pure level operation with no offset, raising or smoothing. The paint
        // radius is never smaller than the configured radius.
        op.m_settings.m_level = true;
        op.m_settings.m_levelOffset = 0f;
        op.m_settings.m_raise = false;
        op.m_settings.m_smooth = false;
        op.m_settings.m_square = square;
        op.m_settings.m_levelRadius = Mod.Radius.Value;
        op.m_settings.m_paintRadius = Mathf.Max(op.m_settings.m_paintRadius, Mod.Radius.Value);

        var piece = clone.GetComponent<Piece>();
        piece.m_name = nameToken;
        piece.m_description = ModLoc.DescToken;
        piece.m_canRotate = true;

        var visual = SetupGhostVisual(clone, square);

        if (visual != null)
        {
            Mod.GhostVisuals[cloneName] = visual;
        }

        // The Contains checks keep the clone from being listed twice.
        if (!scene.m_prefabs.Contains(clone))
        {
            scene.m_prefabs.Add(clone);
        }

        if (!table.m_pieces.Contains(clone))
        {
            table.m_pieces.Add(clone);
        }

        Mod.Log.LogInfo($"Режим '{nameToken}' добавлен в таблицу мотыги (на основе {source.name}, радиус {Mod.Radius.Value}" + (visual != null ? $", визуал {visual.BaseRadius:F2} м" : ", визуал не найден") + ")");
    }

    private static GhostVisualInfo SetupGhostVisual(GameObject clone, bool square)
    {
        // Includes inactive children, so a hidden mesh can still be found.
        var filter = clone.GetComponentInChildren<MeshFilter>(true);

        if (filter == null)
        {
            return null;
        }

        // The square piece reuses the source mesh where it is; its base radius is measured from
        // the meshes below it.
        if (square)
        {
            var visual = filter.transform;

            return new GhostVisualInfo
            {
                VisualPath = GetRelativePath(clone.transform, visual),
                BaseScale = visual.localScale,
                BaseRadius = MeasureSubtreeRadius(visual)
            };
        }

        var sourceRenderer = filter.GetComponent<MeshRenderer>();
        var carrier = new GameObject("TerrainerVisual");
        carrier.transform.SetParent(clone.transform, false);
        // The cylinder spans y from -0.5 to 0.5, so lowering it by 0.5 puts its top at the
        // carrier's origin.
        carrier.transform.localPosition = new Vector3(0f, -0.5f, 0f);
        carrier.transform.localRotation = Quaternion.identity;
        carrier.transform.localScale = Vector3.one;
        carrier.AddComponent<MeshFilter>().sharedMesh = GetCylinderMesh();
        var renderer = carrier.AddComponent<MeshRenderer>();

        if (sourceRenderer != null)
        {
            renderer.sharedMaterials = sourceRenderer.sharedMaterials;
        }

        // The source mesh is hidden only when it sits on a child. If it were on the root,
        // deactivating it would deactivate the whole clone.
        if (filter.transform != clone.transform)
        {
            filter.gameObject.SetActive(false);
        }

        // A base radius of 1 matches the unit cylinder, so radius 4 scales X and Z by 4.
        return new GhostVisualInfo
        {
            VisualPath = carrier.name,
            BaseScale = carrier.transform.localScale,
            BaseRadius = 1f
        };
    }

    /// <summary>
    /// Returns the largest world-scale half-width in X or Z over all meshes below root. For
    /// example, extents.x 0.5 with a lossy X scale of 4 gives 2.
    /// </summary>
    private static float MeasureSubtreeRadius(Transform root)
    {
        var radius = 0f;

        foreach (var meshFilter in root.GetComponentsInChildren<MeshFilter>(true))
        {
            var mesh = meshFilter.sharedMesh;

            if (mesh == null)
            {
                continue;
            }

            var bounds = mesh.bounds;
            var lossy = meshFilter.transform.lossyScale;
            radius = Mathf.Max(radius, bounds.extents.x * Mathf.Abs(lossy.x), bounds.extents.z * Mathf.Abs(lossy.z));
        }

        return radius;
    }

    /// <summary>
    /// Builds a slash-separated path from just below root down to node, the form Transform.Find
    /// takes. For example, root, then A, then B gives "A/B".
    /// </summary>
    private static string GetRelativePath(Transform root, Transform node)
    {
        var path = node.name;

        while (node.parent != null && node.parent != root)
        {
            node = node.parent;
            path = node.name + "/" + path;
        }

        return path;
    }

    /// <summary>
    /// Builds a unit cylinder once: radius 1, height 1, centred on the origin, with a top cap and
    /// no bottom cap.
    /// </summary>
    private static Mesh GetCylinderMesh()
    {
        if (cylinderMesh != null)
        {
            return cylinderMesh;
        }

        var vertices = new List<Vector3>();
        var normals = new List<Vector3>();
        var triangles = new List<int>();

        var topCenter = vertices.Count;
        vertices.Add(new Vector3(0f, 0.5f, 0f));
        normals.Add(Vector3.up);

        var topRing = vertices.Count;

        for (var i = 0; i <= CylinderSegments; i++)
        {
            var angle = i * Mathf.PI * 2f / CylinderSegments;
            var ringPoint = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            vertices.Add(ringPoint + new Vector3(0f, 0.5f, 0f));
            normals.Add(Vector3.up);
        }

        // The side ring repeats the cap rim positions as separate vertices, so the side can have
        // outward normals while the cap keeps up normals.
        var sideTopRing = vertices.Count;

        for (var i = 0; i <= CylinderSegments; i++)
        {
            var angle = i * Mathf.PI * 2f / CylinderSegments;
            var ringPoint = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            vertices.Add(ringPoint + new Vector3(0f, 0.5f, 0f));
            normals.Add(ringPoint);
        }

        var sideBottomRing = vertices.Count;

        for (var i = 0; i <= CylinderSegments; i++)
        {
            var angle = i * Mathf.PI * 2f / CylinderSegments;
            var ringPoint = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            vertices.Add(ringPoint - new Vector3(0f, 0.5f, 0f));
            normals.Add(ringPoint);
        }

        for (var i = 0; i < CylinderSegments; i++)
        {
            var currentRim = topRing + i;
            var nextRim = topRing + i + 1;
            // Every cap and side triangle is added in both windings, so the faces show from either
            // side.
            triangles.Add(topCenter);
            triangles.Add(nextRim);
            triangles.Add(currentRim);
            triangles.Add(topCenter);
            triangles.Add(currentRim);
            triangles.Add(nextRim);

            var sideTop = sideTopRing + i;
            var nextSideTop = sideTopRing + i + 1;
            var bottom = sideBottomRing + i;
            var nextBottom = sideBottomRing + i + 1;
            triangles.Add(sideTop);
            triangles.Add(bottom);
            triangles.Add(nextBottom);
            triangles.Add(sideTop);
            triangles.Add(nextBottom);
            triangles.Add(nextSideTop);
            triangles.Add(sideTop);
            triangles.Add(nextBottom);
            triangles.Add(bottom);
            triangles.Add(sideTop);
            triangles.Add(nextSideTop);
            triangles.Add(nextBottom);
        }

        cylinderMesh = new Mesh
        {
            vertices = vertices.ToArray(),
            normals = normals.ToArray(),
            triangles = triangles.ToArray()
        };
        cylinderMesh.RecalculateBounds();
        cylinderMesh.name = "TerrainerCylinder";
        return cylinderMesh;
    }
}
