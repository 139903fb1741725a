/*
 * Adds placeable tent pieces to the Hammer by cloning a vanilla floor prefab and parenting a tent
 * model from an embedded asset bundle under it. Register finds the clone source, loads the bundle
 * into a shared static field, then registers each entry of the tent table. A missing source or
 * bundle stops all tents, while a missing model or icon skips only that tent. The clone keeps the
 * floor's components but has its own renderers disabled, so only the bundle model shows.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace CyvoNex
{
    internal static class TentPiece
    {
        /// <summary>
        /// Matched case-insensitively as a suffix of the manifest resource names, so the namespace
        /// prefix of the resource name does not matter; the first match wins.
        /// </summary>
        private const string BundleResourceSuffix = ".Assets.AssetBundles.cyvonex";
        /// <summary>
        /// Each entry gives the piece prefab name, the bundle prefab holding its model (and, by
        /// suffix, its icon), and the shown name.
        /// </summary>
        private static readonly TentDefinition[] Tents =
        {
            new TentDefinition("catostent_market_01", "ZenvovikTent_Market_01_Visual", "Market Tent 01"),
            new TentDefinition("catostent_market_02", "ZenvovikTent_Market_02_Visual", "Market Tent 02"),
            new TentDefinition("catostent_market_props_01", "ZenvovikTent_Market_Props_01_Visual", "Market Tent Props 01"),
            new TentDefinition("catostent_market_props_02", "ZenvovikTent_Market_Props_02_Visual", "Market Tent Props 02")
        };
        /// <summary>
        /// Set before any work is done, so a failed attempt is not retried when the event fires
        /// again.
        /// </summary>
        private static bool _registered;
        private static AssetBundle _bundle;

        public static void Register()
        {
            if (_registered) return;
            _registered = true;

            GameObject buildSource = FindBuildPiecePrefab();
            // Short-circuit order means the bundle is never loaded when no clone source exists.
            if (buildSource == null || !LoadBundle()) return;
            foreach (TentDefinition tent in Tents) RegisterTent(buildSource, tent);
        }

        private static void RegisterTent(GameObject buildSource, TentDefinition tent)
        {
            GameObject visual = _bundle.LoadAsset<GameObject>(tent.VisualPrefabName);
            // The icon is found by naming rule, e.g. "ZenvovikTent_Market_01_Visual_Icon".
            Sprite icon = _bundle.LoadAsset<Sprite>(tent.VisualPrefabName + "_Icon");
            if (visual == null || icon == null)
            {
                Plugin.Log.LogError("CyvoNex: missing visual or icon for " + tent.PieceId + ".");
                return;
            }

            // Clones the floor prefab under the piece id, so it keeps the floor's Piece and other
            // components; the tent model is then added as a child.
            GameObject functionalPrefab = PrefabManager.Instance.CreateClonedPrefab(tent.PieceId, buildSource);
            functionalPrefab.name = tent.PieceId;
            AttachVisual(functionalPrefab, visual);
            // Every tent shares the same CyvoNex category and recipe: 20 Wood, 6 DeerHide and 4
            // FineWood.
            CustomPiece customPiece = new CustomPiece(functionalPrefab, fixReference: true, new PieceConfig
            {
                PieceTable = "Hammer",
                Category = "CyvoNex",
                Name = tent.DisplayName,
                Description = "A sturdy placeable tent for camps and market scenes.",
                Icon = icon,
                Requirements = new RequirementConfig[]
                {
                    new RequirementConfig { Item = "Wood", Amount = 20 },
                    new RequirementConfig { Item = "DeerHide", Amount = 6 },
                    new RequirementConfig { Item = "FineWood", Amount = 4 }
                }
            });
            // Assumes the cloned floor carries a Piece component.
            customPiece.PiecePrefab.GetComponent<Piece>().m_canBeRemoved = true;
            PieceManager.Instance.AddPiece(customPiece);
            Plugin.Log.LogInfo("Registered functional tent bed piece '" + tent.PieceId + "'");
        }

        private static GameObject FindBuildPiecePrefab()
        {
            string[] candidates =
            {
                "piece_wood_floor",
                "wood_floor",
                "piece_stone_floor",
                "stone_floor"
            };

            // Candidates are tried in order, and the first one found in Jotunn's prefab cache is
            // used; for example, a stone floor is used only when both wood names are missing.
            GameObject source = candidates
                .Select(PrefabManager.Cache.GetPrefab<GameObject>)
                .FirstOrDefault(prefab => prefab != null);

            if (source == null)
                Plugin.Log.LogError("CyvoNex: none of the neutral build-piece candidates were found: " + string.Join(", ", candidates));
            else
                Plugin.Log.LogInfo("CyvoNex: using neutral vanilla build-piece prefab '" + source.name + "'");

            return source;
        }

        private static void AttachVisual(GameObject functionalPrefab, GameObject source)
        {
            // Keeps the bundle prefab's name, dropping the "(Clone)" suffix that Unity adds.
            GameObject visual = UnityEngine.Object.Instantiate(source);
            visual.name = source.name;
            // Passing false keeps the model's local pose relative to the piece root rather than
            // its world pose.
            visual.transform.SetParent(functionalPrefab.transform, false);

            // The copied build-source renderers must not remain visible; the
            // asset-bundle prefab carries every rendering component for the tent.
            foreach (Renderer renderer in functionalPrefab.GetComponentsInChildren<Renderer>(true))
            {
                // Renderers under the model are left as they are; every other renderer, including
                // those on inactive children, is hidden.
                if (!renderer.transform.IsChildOf(visual.transform))
                    renderer.enabled = false;
            }
        }

        private static bool LoadBundle()
        {
            // The bundle stays loaded after the first success, so later calls reuse it.
            if (_bundle != null) return true;
            Assembly currentAssembly = typeof(TentPiece).Assembly;
            string resourceName = currentAssembly.GetManifestResourceNames()
                .FirstOrDefault(name => name.EndsWith(BundleResourceSuffix, StringComparison.OrdinalIgnoreCase));
            if (resourceName == null)
            {
                Plugin.Log.LogError("CyvoNex: embedded resource ending with '" +
                                    BundleResourceSuffix + "' was not found.");
                return false;
            }

            using Stream stream = currentAssembly.GetManifestResourceStream(resourceName);
            using MemoryStream buffer = new MemoryStream();
            // The null check comes after both using declarations, which accept a null value.
            if (stream == null)
            {
                Plugin.Log.LogError("CyvoNex: embedded bundle stream '" + resourceName + "' was empty.");
                return false;
            }
            // The whole resource is copied into memory because LoadFromMemory takes a byte array.
            stream.CopyTo(buffer);
            _bundle = AssetBundle.LoadFromMemory(buffer.ToArray());
            if (_bundle == null)
            {
                Plugin.Log.LogError("CyvoNex: AssetBundle.LoadFromMemory returned null.");
                return false;
            }
            return true;
        }

        private sealed class TentDefinition
        {
            public TentDefinition(string pieceId, string visualPrefabName, string displayName)
            {
                PieceId = pieceId;
                VisualPrefabName = visualPrefabName;
                DisplayName = displayName;
            }

            public string PieceId { get; }
            public string VisualPrefabName { get; }
            public string DisplayName { get; }
        }
    }
}
