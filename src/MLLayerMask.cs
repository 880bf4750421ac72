/*
 * Finds and caches the obstruction layer: the first user layer from 8 through 31 whose name
 * contains MLAudioObstruct, in any case. GetIndex and GetMask scan once and then return the cached
 * values; Update drops the cache and rescans. With no match, the result stays layer 0 with mask 1.
 */
using UnityEngine;

namespace MelreNix.Soundfield
{
    internal static class MLLayerMask
    {
        private static bool layerNameIsChecked = false;
        private static int  layerIndex         = 0;
        private static int  layerMask          = 1 << layerIndex;

        internal static void Update()
        {
            // Forces a rescan from layer 0, so renamed layers are picked up.
            layerNameIsChecked = false;
            layerIndex = 0;
            layerMask = 1 << layerIndex;
            CheckLayerName();
        }

        private static void CheckLayerName()
        {
            if (!layerNameIsChecked)
            {
                for (int i = 8; i <= 31; ++i)
                {
                    var layerName = UnityEngine.LayerMask.LayerToName(i);
                    if (layerName.Length > 0 && layerName.IndexOf("MLAudioObstruct", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        layerIndex     = i;
                        // Layer 12 gives mask 1 << 12 = 4096.
                        layerMask      = 1 << layerIndex;
                        break;
                    }
                }
                layerNameIsChecked = true;
            }
        }

        internal static int GetIndex()
        {
            CheckLayerName();
            return layerIndex;
        }

        internal static int GetMask()
        {
            CheckLayerName();
            return layerMask;
        }
    }
}
