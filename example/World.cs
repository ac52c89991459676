// The host's part, as BepInEx and Valheim would play it: the plug-in on a GameObject, the hoe and
// its terrain piece, the terrain, the local player, and the frames with their input. Built once,
// for the example and the tests alike.
using ExampleCallMethodMod;
using UnityEngine;

namespace Example;

/// <summary>
/// The caller builds this in order: the constructor, then WakeScene, then Enter, then any number of
/// Frame and DrawOverlay calls. Frame and Ground need Enter first, since they use Player and
/// ZoneSystem.instance.
/// </summary>
public class World
{
    public const float GroundHeight = 30f;

    public World()
    {
        // The plug-in is added first, so its Awake runs while no ObjectDB, hoe or network scene
        // exists yet.
        Mod = new GameObject("BepInEx_Manager").AddComponent<Mod>();
        Localization.instance.SetLanguage("English");

        Source = new GameObject("mud_road");
        Source.AddComponent<Piece>().m_name = "$piece_mud_road";
        var settings = Source.AddComponent<TerrainOp>().m_settings;
        settings.m_level = true;
        settings.m_levelOffset = 0.5f;
        settings.m_smooth = true;
        // A level radius of 2 matches the visual: the mesh's corners at ±1 give bounds extents of
        // 1, and the child's scale of 2 makes that 2 m.
        settings.m_levelRadius = 2f;
        settings.m_paintRadius = 2.5f;
        var visual = new GameObject("Visual");
        visual.transform.SetParent(Source.transform, false);
        visual.transform.localScale = new Vector3(2f, 1f, 2f);
        var mesh = new Mesh { vertices = new[] { new Vector3(-1f, 0f, -1f), new Vector3(1f, 0f, 1f) } };
        mesh.RecalculateBounds();
        visual.AddComponent<MeshFilter>().sharedMesh = mesh;
        visual.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material() };

        var hoe = new GameObject("Hoe");
        Hoe = hoe.AddComponent<ItemDrop>().m_itemData;
        Hoe.m_shared.m_name = "$item_hoe";
        Hoe.m_shared.m_buildPieces = new PieceTable { m_pieces = { Source } };
        // Adding ObjectDB runs its Awake, which sets ObjectDB.instance. GetItemPrefab then finds
        // the hoe there by its GameObject name.
        new GameObject("_ObjectDB").AddComponent<ObjectDB>().m_items.Add(hoe);
    }

    public Mod Mod { get; }

    public GameObject Source { get; }

    public ItemDrop.ItemData Hoe { get; }

    public PieceTable Table => Hoe.m_shared.m_buildPieces;

    public ZNetScene Scene { get; private set; }

    public TerrainComp Terrain { get; private set; }

    public Player Player { get; private set; }

    public void WakeScene()
    {
        Scene = new GameObject("_NetScene").AddComponent<ZNetScene>();
    }

    public void Enter(int stones = 20)
    {
        var zone = new GameObject("Zone");
        // ZoneSystem and TerrainComp share one GameObject because GetGroundHeight looks for
        // TerrainComp on its own object. Without that, every point would read GroundHeight.
        zone.AddComponent<ZoneSystem>().m_groundHeight = GroundHeight;
        zone.AddComponent<ZNetView>();
        Terrain = zone.AddComponent<TerrainComp>();

        Player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = Player;
        Player.GetInventory().m_inventory.Add(Hoe);
        // The stone stack starts at the stones argument, 20 by default, under the name that
        // CountItems and RemoveItem match.
        Player.GetInventory().m_inventory.Add(new ItemDrop.ItemData { m_shared = { m_name = "$item_stone" }, m_stack = stones });
        // Setting m_buildPieces puts the player in place mode and lets Update place the selected
        // piece.
        Player.m_buildPieces = Table;
        Select(Mod.LevelPieceName);
    }

    public void Select(string pieceName)
    {
        // An unknown name makes Find return null, which clears the selection; on the next frame
        // the ghost is cleared too.
        Table.m_selected = Table.m_pieces.Find(piece => piece.name == pieceName);
    }

    // One frame of the game: the input of the frame, then the player's Update.
    public void Frame(string button = null, float scroll = 0f, params KeyCode[] keys)
    {
        // A fixed step of 0.05 s, so n frames stand for n × 0.05 s.
        Time.deltaTime = 0.05f;
        // Keys and buttons are replaced each frame, not added to. A key held over several frames
        // must be passed to each one, and a button counts as down for one frame only.
        ZInput.m_keys.Clear();
        ZInput.m_keys.UnionWith(keys);
        ZInput.m_buttonsDown.Clear();

        if (button != null)
        {
            ZInput.m_buttonsDown.Add(button);
        }

        ZInput.m_scroll = scroll;
        Player.gameObject.SendMessage("Update");
    }

    public void DrawOverlay()
    {
        // OnGUI runs on every component of the plug-in's GameObject; GUI.Label prints each label
        // it draws.
        Mod.gameObject.SendMessage("OnGUI");
    }

    public static float Ground(Vector3 point) => ZoneSystem.instance.GetGroundHeight(point);
}
