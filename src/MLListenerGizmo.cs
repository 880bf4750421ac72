/*
 * Debug gizmo for an MLListener that draws one source's rays from a batch of native raycast
 * results. Create reuses a gizmo already among the listener's children, or builds a hidden,
 * unsaved child at the listener's pose. DrawGizmo discards the previous lines and redraws them.
 */
using UnityEngine;

namespace MelreNix.Soundfield
{
    [AddComponentMenu("")]
    internal class MLListenerGizmo : MLGizmoBase
    {
        MLListener parent;

        public static MLListenerGizmo Create(MLListener parent)
        {
            MLListenerGizmo component = parent.GetComponentInChildren<MLListenerGizmo>();
            if (component == null)
            {
                var go = new GameObject("MLListenerGizmo") { hideFlags = HideFlags.DontSave | HideFlags.HideInHierarchy };
                component            = go.AddComponent<MLListenerGizmo>();
                component.parent     = parent;
                component.transform.parent   = parent.gameObject.transform;
                component.transform.position = parent.transform.position;
                component.transform.rotation = parent.transform.rotation;
                component.transform.localPosition = Vector3.zero;
            }
            return component;
        }

        /// <summary>
        /// Draws the raycasts of one source; past an obstruction's hit point the line is dimmed.
        /// </summary>
        internal void DrawGizmo(ulong sourceID, Importer.MLAudioRaycastResult[] raycastResults)
        {
            Clear();
            // Restarting the index makes child names count from Line_0 again.
            index = 0;

            foreach (var result in raycastResults)
            {
                if (result.source_id != sourceID)
                {
                    continue;
                }

                Importer.MLVectorToUnityVector(result.ray.eye_point, out Vector3 eyePoint);
                Importer.MLVectorToUnityVector(result.ray.end_point, out Vector3 endPoint);
                Importer.MLVectorToUnityVector(result.obstruction.hit_point, out Vector3 hitPoint);
                // Green runs from the eye point to the hit point, then dimmed to the end point;
                // with no hit, one green line runs from eye to end.
                DrawLineFromEar(eyePoint, endPoint, hitPoint, Color.green);
            }
        }
    }
}
