/*
 * Empty serializable abstract component base that disallows a second copy on one GameObject.
 */
using UnityEngine;

namespace MelreNix.Soundfield
{
    [System.Serializable]
    [DisallowMultipleComponent]
    public abstract class MLAcousticComponentClass : MonoBehaviour
    {
    }
}
