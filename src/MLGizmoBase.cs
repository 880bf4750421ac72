/*
 * Base component for debug drawings. When the static gizmoDraw is set it issues Gizmos calls;
 * otherwise it spawns a child GameObject with a LineRenderer for every line and circle. Spawned
 * renderers are tracked in lineRenderers, named with a running index, and removed together by
 * Clear. A redraw therefore clears, resets index and draws again, as MLListenerGizmo does. Awake
 * empties the list and then calls the OnCreate hook.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelreNix.Soundfield
{
    [AddComponentMenu("")]
    internal class MLGizmoBase : MonoBehaviour
    {
        private static Material   lineMaterial = null;
        public static float       obstructionSaturation = 0.7f;
        public static float       obstructionBrightness = 0.3f;
        public static bool        gizmoDraw             = false;

        public List<LineRenderer> lineRenderers = new List<LineRenderer>();

        protected int     index;

        protected bool    prevOmnidirectional;
        protected Vector3 prevPosition;
        protected Quaternion prevRotation;
        protected Vector3 prevListenerPosition;
        protected Quaternion prevListenerRotation;

        protected virtual void OnCreate()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        public void Awake()
        {
            lineRenderers.Clear();
            OnCreate();
        }

        protected void Clear()
        {
            foreach (var renderer in lineRenderers)
            {
                // Destroys the whole child object, since each renderer has its own;
                // DestroyImmediate also works in edit mode.
                DestroyImmediate(renderer.gameObject);
            }
            lineRenderers.Clear();
        }

        protected void DrawRay(Vector3 from, Vector3 dir, Color color)
        {
            if (gizmoDraw)
            {
                var oldColor = Gizmos.color;
                Gizmos.color = color;
                Gizmos.DrawRay(from, dir);
                Gizmos.color = oldColor;
            }
            else
            {
                DrawLine(from, from + dir, color);
            }
        }

        /// <summary>
        /// Positions are read in the child's local space; the child starts at the world origin and
        /// parenting keeps its world pose, so points match world coordinates when drawn and then
        /// follow this object.
        /// </summary>
        LineRenderer AddLineRenderer(string name, Color color)
        {
            CreateLineMaterial();
            var go = new GameObject(name);
            LineRenderer lineRenderer = go.AddComponent<LineRenderer>();
            go.transform.parent = transform;
            go.hideFlags = HideFlags.DontSave; // For some reason HideAndDontSave doesn't work as well as it should.
            lineRenderer.startWidth = 0.006f;
            lineRenderer.endWidth = 0.006f;
            lineRenderer.startColor = color;
            lineRenderer.endColor = color;
            lineRenderer.material = lineMaterial;
            lineRenderer.useWorldSpace = false;
            lineRenderers.Add(lineRenderer);
            return lineRenderer;
        }

        protected void DrawLine(Vector3 from, Vector3 to, Color color)
        {
            if (gizmoDraw)
            {
                var oldColor = Gizmos.color;
                Gizmos.color = color;
                Gizmos.DrawLine(from, to);
                Gizmos.color = oldColor;
            }
            else
            {
                LineRenderer lineRenderer = AddLineRenderer("Line_" + index++, color);
                lineRenderer.SetPosition(0, from);
                lineRenderer.SetPosition(1, to);
            }
        }

        protected void DrawLineFromEar(Vector3 from, Vector3 earPosition, Vector3 hitPoint, Color color)
        {
            // A zero hit point means no obstruction, so one full-color line is drawn.
            if (hitPoint.sqrMagnitude > 0.0f)
            {
                // From the start, such as the geometry source, to the hit point.
                DrawLine(from, hitPoint, color);

                // from the hit point to the ear
                float h, s, v;
                Color.RGBToHSV(color, out h, out s, out v);
                // The part past the hit is dimmed: pure green with saturation 1 and value 1
                // becomes saturation 0.7 and value 0.3.
                Color colorLess = Color.HSVToRGB(h, s * MLGizmoBase.obstructionSaturation, v * MLGizmoBase.obstructionBrightness);
                DrawLine(hitPoint, earPosition, colorLess);
            }
            else
            {
                DrawLine(from, earPosition, color);
            }
        }

        protected void DrawCircle(Vector3 center, float radius, Vector3 normal, Color color)
        {
            normal = normal.normalized;
            Vector3 n = normal == Vector3.up ? Vector3.ProjectOnPlane(Vector3.forward, normal).normalized : Vector3.ProjectOnPlane(Vector3.up, normal);
            Vector3 p = Vector3.Cross(normal, n);

            const int steps = 360;

            LineRenderer lineRenderer = AddLineRenderer("Circle_" + index++, color);
            // 361 vertices at 1 degree steps; the last repeats the first, so the loop closes.
            int          vCount       = steps + 1;
            Vector3[]    Vertices     = new Vector3[vCount];
            for (int i = 0; i < vCount; i++)
            {
                float theta = Mathf.Deg2Rad * ((i * 360f) / steps);
                Vertices[i] = center + (n * Mathf.Cos(theta) * radius) + (p * Mathf.Sin(theta) * radius);
            }
            lineRenderer.positionCount = vCount;
            lineRenderer.SetPositions(Vertices);
        }

        protected void DrawSphere(Vector3 position, Color color, float radius)
        {
            if (gizmoDraw)
            {
                var oldColor = Gizmos.color;
                Gizmos.color = color;
                Gizmos.DrawWireSphere(position, radius);
                Gizmos.color = oldColor;
            }
            else
            {
                DrawCircle(position, radius, Vector3.forward, color);
                DrawCircle(position, radius, Vector3.right, color);
                DrawCircle(position, radius, Vector3.up, color);
            }
        }

        /// <summary>
        /// One material shared by every instance, built on first use.
        /// </summary>
        protected static void CreateLineMaterial()
        {
            if (!lineMaterial)
            {
                var shader = Shader.Find("Hidden/Internal-Colored");
                lineMaterial = new Material(shader);
            }
        }
    }
}
