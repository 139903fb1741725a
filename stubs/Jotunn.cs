// Stand-in for Jotunn: the configs, CustomPiece and the managers that CyvoNex and its host call.
using System;
using System.Collections.Generic;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Configs
{
    public sealed class PieceConfig
    {
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Sprite Icon { get; set; }
        public RequirementConfig[] Requirements { get; set; }
    }

    public sealed class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; }
    }
}

namespace Jotunn.Entities
{
    public sealed class CustomPiece
    {
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            PiecePrefab = piecePrefab;
            PieceConfig = pieceConfig;
        }

        public GameObject PiecePrefab { get; }
        public PieceConfig PieceConfig { get; }
    }
}

namespace Jotunn.Managers
{
    public sealed class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        // The host calls this once the game's prefabs are loaded.
        public static void InvokeOnVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        // Kept out of the scene in Jotunn; the stand-in has no scene.
        public GameObject CreateClonedPrefab(string name, GameObject prefab)
        {
            GameObject clone = prefab.Copy(null);
            clone.name = name;
            return clone;
        }

        public static class Cache
        {
            // The host fills this with the game's prefabs by name.
            public static Dictionary<string, UnityEngine.Object> Prefabs { get; } = new Dictionary<string, UnityEngine.Object>();

            public static T GetPrefab<T>(string name) where T : UnityEngine.Object =>
                Prefabs.TryGetValue(name, out UnityEngine.Object prefab) ? prefab as T : null;
        }
    }

    public sealed class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        public List<CustomPiece> Pieces { get; } = new List<CustomPiece>();

        public void AddPiece(CustomPiece customPiece) => Pieces.Add(customPiece);
    }
}
