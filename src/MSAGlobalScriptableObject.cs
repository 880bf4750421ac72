/*
 * Settings asset with two values hidden from the Inspector and one visible flag,
 * autoCreateMLListener, which starts true.
 */
using UnityEngine;

namespace MelreNix.Soundfield
{
    public class MSAGlobalScriptableObject : ScriptableObject
    {
        [HideInInspector]
        public string MSAPackageVersionFromSO;
        [HideInInspector]
        public bool IsMLSDKPresent;
        public bool autoCreateMLListener = true;
    }
}
