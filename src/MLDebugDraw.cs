/*
 * Static debug drawing helpers for lines, rays, circles, spheres and a sound cone. When gizmoDraw
 * is set they draw through Unity's Gizmos; otherwise they draw immediate GL lines with a colored
 * material that is built on first use. The GL path needs the static transform. It pushes that
 * transform's local-to-world matrix and maps each world point back through world-to-local, so
 * points land where they were given. Without the transform, an error is logged and nothing is
 * drawn.
 */
using UnityEngine;

namespace MelreNix.Soundfield
{
    public class MLDebugDraw
    {
        const int N_CIRCLES = 10;
        const int N_CIRCLE_STEPS = 20;
        const int N_RAYS = 36;
        const float CONE_EPSILON = 0.001f;

        static Material lineMaterial = null;

        private MLDebugDraw()
        {
        }

        static void CreateLineMaterial()
        {
            if (!lineMaterial)
            {
                // Unity has a built-in shader that is useful for drawing
                // simple colored things.
                var shader = Shader.Find("Hidden/Internal-Colored");
                lineMaterial = new Material(shader);
                lineMaterial.hideFlags = HideFlags.HideAndDontSave;
                // Turn on alpha blending
                lineMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                lineMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                // Turn off backface culling, depth writes, depth test
                lineMaterial.SetInt("_Cull", (int)UnityEngine.Rendering.CullMode.Off);
                lineMaterial.SetInt("_ZWrite", 0);
            }
        }

        // This is only used for rendering. To avoid confusion with Unity's own DrawLine function, internal functions are used
        public static void DrawLine(Vector3 from, Vector3 to, Color color)
        {
            // Gizmos only draw inside Unity's gizmo callbacks, so gizmoDraw must match where the
            // caller draws from; the previous Gizmos color is restored afterwards.
            if (gizmoDraw)
            {
                var oldColor = Gizmos.color;
                Gizmos.color = color;
                Gizmos.DrawLine(from, to);
                Gizmos.color = oldColor;
            }
            else
            {
                DrawGLLine(from, to, color);
            }
        }

        public static void DrawRay(Vector3 from, Vector3 dir, Color color)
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
                DrawGLLine(from, from + dir, color);
            }
        }

        static void DrawGLLine(Vector3 from, Vector3 to, Color color)
        {
            CreateLineMaterial();
            // set the current material
            lineMaterial.SetPass(0);

            if (transform == null)
            {
                MLDebugLog.LogError("MLDebugDraw transform is not set!!!");
                return;
            }

            GL.PushMatrix();
            // This is the matrix that the following coordinates are based on.
            GL.MultMatrix(transform.localToWorldMatrix);
            GL.Begin(GL.LINES);

            GL.Color(color);
            GL.Vertex(transform.worldToLocalMatrix.MultiplyPoint(from));
            GL.Vertex(transform.worldToLocalMatrix.MultiplyPoint(to));

            GL.End();
            GL.PopMatrix();
        }

        public static void Circle(Vector3 center, float radius, Vector3 normal, Color color)
        {
            CreateLineMaterial();
            // set the current material
            lineMaterial.SetPass(0);

            if (transform == null)
            {
                MLDebugLog.LogError("MLDebugDraw transform is not set!!!");
                return;
            }

            GL.PushMatrix();
            // This is the matrix that the following coordinates are based on.
            GL.MultMatrix(transform.localToWorldMatrix);
            GL.Begin(GL.LINES);

            GL.Color(color);
            normal = normal.normalized;
            // Two axes spanning the circle's plane; projecting up onto a plane whose normal is up
            // would give zero, so forward is projected instead.
            Vector3 n = normal == Vector3.up ? Vector3.ProjectOnPlane(Vector3.forward, normal).normalized : Vector3.ProjectOnPlane(Vector3.up, normal);
            Vector3 p = Vector3.Cross(normal, n);

            const float gap = 0.01f;
            // Steps of 0.01 radians give about 629 points; each point after the first is emitted
            // twice, so GL.LINES pairs them q0-q1, q1-q2 and so on into a chain.
            for (float theta = 0; theta < (Mathf.PI * 2); theta += gap)
            {
                Vector3 q = center + (n * Mathf.Cos(theta) * radius) + (p * Mathf.Sin(theta) * radius);
                GL.Vertex(transform.worldToLocalMatrix.MultiplyPoint(q));
                if (theta != 0)
                {
                    GL.Vertex(transform.worldToLocalMatrix.MultiplyPoint(q));
                }
            }

            GL.End();
            GL.PopMatrix();
        }

        public static void DrawSphere(Vector3 position, Color color, float radius)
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
                Circle(position, radius, Vector3.forward, color);
                Circle(position, radius, Vector3.right, color);
                Circle(position, radius, Vector3.up, color);
            }
        }

        // Displays soundcone from the source node position along the rotation vector
        // The color parameter determines the color of the soundcone
        public static float obstructionSaturation = 0.7f;
        public static float obstructionBrightness = 0.3f;

        /// <summary>
        /// Chooses Gizmos over GL for every drawing call in this class.
        /// </summary>
        public static bool gizmoDraw = false;
        /// <summary>
        /// Supplies the matrices for the GL path; GL drawing returns early with an error while it
        /// is null.
        /// </summary>
        public static Transform transform = null;

        public static void DrawCone(Vector3 position, Vector3 direction, Color color, float angle, float scale)
        {
            // Angles are in degrees, with 90 meaning a flat disc; above 90 the cone is mirrored,
            // so 120 becomes 60 around the reversed direction.
            if (angle > 90)
            {
                // cone angle:           |dir| <-------(a)------------------------->|
                // obstruction angle:    |<n>|<--(n)-->|    |<--(180-n)-->|<-(90-n)-->|
                //                         |             |          |    |<(90-n)>|
                //                         |             |          |         
                //                         |  position   \          /
                //                        -|---------X---+--O--X----+-------X-------
                //                         |               /     \     <90-[90-n]>
                //                         |              /       \
                direction = -direction;
                angle = 90 - (angle - 90);
            }

            if (Mathf.Abs(angle) < CONE_EPSILON)
            {
                return;
            }

            int i;
            // Starts as the unnormalized direction; its length times scale times 10 sets how far
            // along the axis the cone reaches.
            var distance = direction;
            float obstructionAlpha = 1.0f;

            // f serves as the sideways axis: rays and rings are built by rotating it around the
            // cone axis.
            var f = Vector3.Slerp(distance, -distance, 0.5f);
            direction        = direction.normalized;

            // Tilts from the axis toward f by angle/90 of the way, for example halfway at 45
            // degrees, giving the cone's edge direction.
            var a            = Vector3.Slerp(distance, f, angle / 90);
            distance         = distance * scale * 10;
            // The axis shrinks as the cone widens: 0 degrees gives 1, 45 gives 0.5, 90 gives 0.
            obstructionAlpha = (90 - angle) / 90;

            float t;
            const float betweenRaysAngle = 10f;

            // At exactly 90 degrees the rays get a fixed length and the axis is scaled to nearly
            // zero, so every ring sits at the position.
            if (obstructionAlpha == 0)
            {
                t = 1.5708f;
                distance *= Mathf.Epsilon;
            }
            else
            {
                // t is the length along edge a to a back-facing plane at the shortened axis end; a
                // unit direction, scale 1 and 45 degrees put the plane 5 units out, so t is about
                // 7.07.
                var outer = new Plane(-direction, position + (distance * obstructionAlpha));
                var ray   = new Ray(position, a);
                outer.Raycast(ray, out t);
                distance *= obstructionAlpha;
            }
            if (obstructionAlpha == 0)
            {
                // The disc's rays spin in the plane perpendicular to direction.
                var radius = Vector3.Cross(direction, Vector3.up);
                // An up or down direction has no cross product with up, so forward is used instead.
                if (radius == Vector3.zero)
                {
                    radius = Vector3.Cross(direction, Vector3.forward);
                }
                for (i = 0; i < N_RAYS; i++)
                {
                    DrawRay(position, (Quaternion.AngleAxis(i * betweenRaysAngle, direction) * radius).normalized * t, color);
                }
            }
            else
            {
                for (i = 0; i < N_RAYS; i++)
                {
                    // Each of the 36 rays rotates f by a further 10 degrees around the axis, tilts
                    // it by the cone angle and is cut to length t.
                    DrawRay(position, Vector3.Slerp(distance, Quaternion.AngleAxis(i * betweenRaysAngle, distance) * f, angle / 90).normalized * t, color);
                }
            }

            // Ten rings at 0.1 to 1.0 of the axis; each radius is the gap between the axis point
            // and the edge point at the same fraction, so the 45 degree example ends with radius
            // 5.
            var s = 0.1f;
            for (i = 0; i < N_CIRCLES; i++)
            {
                var centerAdvance = distance * ((i + 1) * s);
                var centerRadius = ((distance * ((i + 1) * s)) - (a.normalized * (t * ((i + 1) * s)))).magnitude;

                // Each ring is 20 segments, turning the radius 18 degrees around the direction per
                // step.
                var advances = Quaternion.AngleAxis(360f / N_CIRCLE_STEPS, direction);
                var center = position + centerAdvance;

                var radius = f * centerRadius;
                var edge = center + radius;
                for (int j = 0; j < N_CIRCLE_STEPS; j++)
                {
                    radius = advances * radius;
                    var edge2 = center + radius;
                    DrawLine(edge, edge2, color);
                    edge = edge2;
                }
            }
        }
    }
}
