// Stand-in for Valheim's assembly (assembly_valheim), in the global namespace as the mod names it:
// only the members that the mod calls or patches, and those the host's part needs. Not the game:
// a plain world, so that the mod's code can run and its results can be read.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class Player : MonoBehaviour
{
    private const float PlaceDistance = 5f;

    public static Player m_localPlayer;

    public GameObject m_placementGhost;

    public PieceTable m_buildPieces;

    public HashSet<string> m_knownRecipes = new();

    private readonly Inventory m_inventory = new();

    public Inventory GetInventory() => m_inventory;

    public bool InPlaceMode() => m_buildPieces != null;

    public void Message(MessageHud.MessageType type, string msg)
    {
        Console.WriteLine($"[Message {type}] {msg}");
    }

    private void AddKnownPiece(Piece piece)
    {
        m_knownRecipes.Add(piece.m_name);
    }

    private void UpdateAvailablePiecesList()
    {
        Console.WriteLine($"Known pieces: {string.Join(", ", m_knownRecipes)}");
    }

    private void Update()
    {
        UpdatePlacementGhost(false);

        if (ZInput.GetButtonDown("Attack") && m_buildPieces != null)
        {
            TryPlacePiece(m_buildPieces.GetSelectedPiece());
        }
    }

    // The ghost is an instance of the selected piece, named as its prefab, on the ground at the aimed point.
    private void UpdatePlacementGhost(bool flashGuardStone)
    {
        var selected = m_buildPieces?.GetSelectedPiece();

        if (selected == null)
        {
            m_placementGhost = null;
            return;
        }

        if (m_placementGhost == null || m_placementGhost.name != selected.name)
        {
            m_placementGhost = Object.Instantiate(selected.gameObject);
            m_placementGhost.name = selected.name;
        }

        // The ghost sits a fixed 5 m ahead along the player's forward, at the ground height there.
        // The game instead finds the spot with a raycast from the camera.
        var point = transform.position + transform.forward * PlaceDistance;
        point.y = ZoneSystem.instance.GetGroundHeight(point);
        m_placementGhost.transform.position = point;
    }

    private bool TryPlacePiece(Piece piece)
    {
        if (piece == null || m_placementGhost == null)
        {
            return false;
        }

        PlacePiece(piece, m_placementGhost.transform.position, m_placementGhost.transform.localRotation, true);
        return true;
    }

    // A placed piece with a TerrainOp is applied by the terrain.
    private void PlacePiece(Piece piece, Vector3 pos, Quaternion rot, bool doAttack)
    {
        var placed = Object.Instantiate(piece.gameObject);
        placed.transform.position = pos;
        placed.transform.localRotation = rot;
        Console.WriteLine($"Placed {piece.name} at {pos}");
        var op = placed.GetComponent<TerrainOp>();

        if (op != null)
        {
            ZoneSystem.instance.GetComponent<TerrainComp>().ApplyOperation(op);
        }
    }
}

public class PieceTable
{
    public List<GameObject> m_pieces = new();

    public GameObject m_selected;

    public Piece GetSelectedPiece() => m_selected?.GetComponent<Piece>();
}

public class Piece : MonoBehaviour
{
    public string m_name;

    public string m_description;

    public bool m_canRotate;
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    [Serializable]
    public class ItemData
    {
        public SharedData m_shared = new();

        public int m_stack = 1;
    }

    [Serializable]
    public class SharedData
    {
        public string m_name;

        public PieceTable m_buildPieces;
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name) => m_items.Find(item => item.name == name);
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new();

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        // The quality and world-level arguments are ignored, so every stack with the name counts.
        // The game can filter by quality instead.
        return m_inventory.Where(item => item.m_shared.m_name == name).Sum(item => item.m_stack);
    }

    public void RemoveItem(string name, int amount, int itemQuality = -1, bool worldLevelBased = true)
    {
        foreach (var item in m_inventory.Where(item => item.m_shared.m_name == name))
        {
            var taken = Math.Min(amount, item.m_stack);
            item.m_stack -= taken;
            amount -= taken;
        }

        m_inventory.RemoveAll(item => item.m_stack <= 0);
    }

    public void GetAllPieceTables(List<PieceTable> tables)
    {
        tables.AddRange(m_inventory.Select(item => item.m_shared.m_buildPieces).Where(table => table != null));
    }
}

public class Localization
{
    private static Localization m_instance;

    private readonly Dictionary<string, string> m_words = new();

    private string m_language = "English";

    public static Localization instance => m_instance ??= new Localization();

    public string GetSelectedLanguage() => m_language;

    public void SetStartupLanguage()
    {
        m_language = "English";
    }

    public void SetLanguageFromLocale()
    {
        m_language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName == "ru" ? "Russian" : "English";
    }

    public void SetLanguage(string language)
    {
        // Only the name is stored and no words are loaded, unlike the game, which reads that
        // language's translations.
        m_language = language;
    }

    private void AddWord(string key, string value)
    {
        m_words[key] = value;
    }

    // "$key" becomes its word.
    public string Localize(string text)
    {
        return text.StartsWith("$") && m_words.TryGetValue(text.Substring(1), out var word) ? word : text;
    }
}

public class TerrainOp : MonoBehaviour
{
    public static bool m_forceDisableTerrainOps;

    public Settings m_settings = new();

    [Serializable]
    public class Settings
    {
        public bool m_level;

        public float m_levelOffset;

        public float m_levelRadius;

        public bool m_raise;

        public bool m_smooth;

        public bool m_square;

        public float m_paintRadius;

        public bool m_rotation;
    }
}

// The terrain's heights that operations set, on a 0.5 m grid; the rest is the zone's ground.
public class TerrainComp : MonoBehaviour
{
    private Dictionary<(int, int), float> m_levels;

    public void ApplyOperation(TerrainOp modifier)
    {
        CheckLoad();
        DoOperation(modifier.transform.position, modifier.transform.forward, modifier.m_settings);
    }

    internal bool TryGetHeight(Vector3 point, out float height)
    {
        height = 0f;
        return m_levels != null && m_levels.TryGetValue(((int)Math.Round(point.x * 2f), (int)Math.Round(point.z * 2f)), out height);
    }

    private void CheckLoad()
    {
        m_levels ??= new Dictionary<(int, int), float>();
    }

    private void DoOperation(Vector3 pos, Vector3 forward, TerrainOp.Settings modifier)
    {
        if (!modifier.m_level)
        {
            return;
        }

        var radius = modifier.m_levelRadius;

        // Only levelling is done here; the smooth, raise, paint and rotation settings are ignored,
        // unlike the game, which also smooths and paints. For example, with pos.x 10 and radius 2,
        // x runs over 16 to 24, which are grid points 8 m to 12 m.
        for (var x = (int)Math.Ceiling((pos.x - radius) * 2f); x <= (pos.x + radius) * 2f; x++)
        {
            for (var z = (int)Math.Ceiling((pos.z - radius) * 2f); z <= (pos.z + radius) * 2f; z++)
            {
                var dx = x / 2f - pos.x;
                var dz = z / 2f - pos.z;

                if (modifier.m_square || dx * dx + dz * dz <= radius * radius)
                {
                    m_levels[(x, z)] = pos.y + modifier.m_levelOffset;
                }
            }
        }
    }
}

public class ZNetView : MonoBehaviour
{
    private bool m_owner;

    // Valid while the network scene is up.
    public bool IsValid() => ZNetScene.instance != null;

    public void ClaimOwnership()
    {
        m_owner = true;
    }

    public bool IsOwner() => m_owner;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new();

    private void Awake()
    {
        instance = this;
    }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    public float m_groundHeight;

    private void Awake()
    {
        instance = this;
    }

    public float GetGroundHeight(Vector3 p)
    {
        var terrain = GetComponent<TerrainComp>();
        return terrain != null && terrain.TryGetHeight(p, out var height) ? height : m_groundHeight;
    }
}

// Set by the host: whether the build menu is open, the keys and buttons held, the wheel.
public static class Hud
{
    public static bool m_pieceSelectionVisible;

    public static bool IsPieceSelectionVisible() => m_pieceSelectionVisible;
}

public static class ZInput
{
    public static readonly HashSet<KeyCode> m_keys = new();

    public static readonly HashSet<string> m_buttonsDown = new();

    public static float m_scroll;

    public static bool GetKey(KeyCode key) => m_keys.Contains(key);

    public static bool GetButtonDown(string name) => m_buttonsDown.Contains(name);

    public static float GetMouseScrollWheel() => m_scroll;
}

public class MessageHud
{
    public enum MessageType
    {
        TopLeft,
        Center
    }
}

public static class Utils
{
    public static string GetPrefabName(string name)
    {
        var clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone < 0 ? name : name.Substring(0, clone);
    }
}
