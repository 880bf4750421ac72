/*
 * Draws the editor gizmo for a point source: a sphere when it is omnidirectional, otherwise an
 * inner and an outer cone, plus lines from each ear toward the obstruction hit points when
 * obstructions are enabled. Create reuses a gizmo already under the source or builds a hidden
 * child object for it. DrawGizmo first has the listener draw its own gizmo, then compares the
 * listener and source poses and radiation settings with cached values. If nothing changed and
 * gizmoDraw is false, it returns and keeps the earlier drawing; otherwise it clears, re-caches the
 * values, resets index and redraws.
 */
using MLResult = System.Int32;
using UnityEngine;

namespace MelreNix.Soundfield
{
    [AddComponentMenu("")]
    internal class MLPointSourceGizmo : MLGizmoBase
    {
        /// <summary>
        /// Only assigned by Create when it builds a new gizmo; a gizmo found under the source keeps
        /// its existing value.
        /// </summary>
        public MLPointSource parent;

        /// <summary>
        /// N_CIRCLES rings along the cone axis, each made of N_CIRCLE_STEPS segments, and N_RAYS
        /// rays spaced 20 degrees apart, which covers 360 degrees.
        /// </summary>
        private const int N_CIRCLES      = 10;
        private const int N_CIRCLE_STEPS = 20;
        private const int N_RAYS         = 18;
        /// <summary>
        /// Half-angles below this draw no cone at all.
        /// </summary>
        private const float CONE_EPSILON = 0.001f;

        /// <summary>
        /// Cached values DrawGizmo compares on the next call to decide whether a redraw is needed.
        /// </summary>
        private float prevInnerAngle = 0f;
        private float prevOuterAngle = 0f;
        private float prevGizmoScale = 0f;
        private float prevGizmoAlpha = 0f;
        private bool prevBillboarding = false;

        public static MLPointSourceGizmo Create(MLPointSource parent)
        {
          // Looking for an existing gizmo first means repeated calls do not stack up duplicate
          // children.
          MLPointSourceGizmo gizmo = parent.GetComponentInChildren<MLPointSourceGizmo>();

          if (gizmo == null)
          {
            // The gizmo object is kept out of the hierarchy view and is not saved with the scene.
            gizmo = (new GameObject("MLPointSourceGizmo")
                    { hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSave })
                    .AddComponent<MLPointSourceGizmo>();

            gizmo.parent = parent;
            gizmo.transform.parent = parent.gameObject.transform;
            gizmo.transform.position = parent.transform.position;
            gizmo.transform.rotation = parent.transform.rotation;
            gizmo.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
          }

          return gizmo;
        }

        public void DrawGizmo(MLPointSource source)
        {
          MLListener.Instance.DrawGizmo(source.ID);

          // Rotations within 0.1 degrees count as unchanged, while the float settings must match
          // exactly.
          if(!gizmoDraw &&
             MLListener.Instance.transform.position     == prevListenerPosition &&
             Quaternion.Angle(MLListener.Instance.transform.rotation,
                              prevListenerRotation) <= 0.1f &&
             transform.position                             == prevPosition &&
             Quaternion.Angle(transform.rotation, prevRotation) <= 0.1f &&
             source.radiationProperties.omnidirectional     == prevOmnidirectional &&
             source.radiationProperties.innerAngle.Value    == prevInnerAngle &&
             source.radiationProperties.outerAngle.Value    == prevOuterAngle &&
             source.sourceRadiationGizmoScale               == prevGizmoScale &&
             source.sourceRadiationGizmoAlpha               == prevGizmoAlpha &&
             source.isBillboarding                          == prevBillboarding)
          {
            return;
          }
          else if(!gizmoDraw)
          {
            // The old drawing is cleared only here, after a change has been detected.
            Clear();

            prevListenerPosition    = MLListener.Instance.transform.position;
            prevListenerRotation    = MLListener.Instance.transform.rotation;
            prevPosition            = transform.position;
            prevRotation            = transform.rotation;
            prevOmnidirectional     = source.radiationProperties.omnidirectional;
            prevInnerAngle          = source.radiationProperties.innerAngle.Value;
            prevOuterAngle          = source.radiationProperties.outerAngle.Value;
            prevGizmoScale          = source.sourceRadiationGizmoScale;
            prevGizmoAlpha          = source.sourceRadiationGizmoAlpha;
            prevBillboarding        = source.isBillboarding;
          }

          // Restarts the base class's drawing index before this pass draws anything.
          index = 0;

          Color abInner = Color.yellow;
          // A billboarding source's outer cone is drawn in gray instead of red.
          Color abOuter = source.isBillboarding ? Color.gray : Color.red;

          // Draw sphere for omnidirectional
          if(source.radiationProperties.omnidirectional)
          {
            DrawSphere(transform.position, new Color(153f / 255f, 172f / 255f, 196f / 255f), 1.0f);
          }
          // Draw directional cone
          else
          {
            // Set cone alpha
            abOuter.a = source.sourceRadiationGizmoAlpha;
            // Alpha applies to the cones only; the omnidirectional sphere uses a fixed colour.
            abInner.a = source.sourceRadiationGizmoAlpha;

            // calculate the start position of the rays
            var startingPosition = this.transform.position;

            // calculate the direction of the rays
            var direction = (source.isBillboarding) ?
              (MLListener.Instance.transform.position - this.transform.position).normalized :
              transform.forward;

            // draw the rays
            DrawCone(startingPosition, direction, abInner,
                     (float)source.radiationProperties.innerAngle / 2,
                     source.sourceRadiationGizmoScale);
            // Cones receive half-angles, so an outer angle of 360 becomes 180, which DrawCone
            // mirrors to 0 and then skips.
            DrawCone(startingPosition, direction, abOuter,
                     (float)source.radiationProperties.outerAngle / 2,
                     source.sourceRadiationGizmoScale);
          }

          // obstructions
          if (source.CheckObstructionsAreEnabled() && MLListener.Instance)
          {
            MLResult result;
            Importer.MLVec3f left_ear;
            Importer.MLVec3f right_ear;

            result = Importer.GetHeadposeRelativeEarPositions(out left_ear, out right_ear);
            // The result is only logged; the ear positions are used whether or not the call
            // succeeded.
            MLDebugLog.LogBadResult(result);

            Vector3 left_hit_point;
            Importer.MLVectorToUnityVector(source.left_ear_obstruction.hit_point, out left_hit_point);

            Vector3 right_hit_point;
            Importer.MLVectorToUnityVector(source.right_ear_obstruction.hit_point, out right_hit_point);

            Vector3 left_ear_tmp;
            Importer.MLVectorToUnityVector(left_ear, out left_ear_tmp);
            // Ear positions are relative to the head, so the listener transform turns them into
            // world points.
            Vector3 head_left_ear = MLListener.Instance.transform.TransformPoint(left_ear_tmp);

            Vector3 right_ear_tmp;
            Importer.MLVectorToUnityVector(right_ear, out right_ear_tmp);
            Vector3 head_right_ear = MLListener.Instance.transform.TransformPoint(right_ear_tmp);

            DrawLineFromEar(this.transform.position, head_left_ear, left_hit_point, Color.cyan);
            DrawLineFromEar(this.transform.position, head_right_ear, right_hit_point, Color.red);
          }
        }

        /// <summary>
        /// angle is a half-angle in degrees, and scale sets the axis length to scale times 10.
        /// </summary>
        private void DrawCone(Vector3 position, Vector3 direction, Color color, float angle, float scale)
        {
          if (angle > 90.0f)
          {
            direction = -direction;
            // A cone wider than 90 degrees is drawn as its mirror, so 120 becomes 60 around the
            // reversed direction.
            angle = 90 - (angle - 90);
          }

          if (Mathf.Abs(angle) < CONE_EPSILON) return;

          Vector3 dir1 = direction;

          // Halfway between dir1 and its opposite, used for slerping
          Vector3 dirB = Vector3.Slerp(dir1, -dir1, 0.5f);

          direction    = direction.normalized;

          float clipAngle = 90f; // obtuse cones just use opposite directions as 2 halves
          // The edge is moved from the axis toward the perpendicular by angle/90, so 45 degrees
          // lands halfway.
          Vector3 coneEdge = Vector3.Slerp(dir1, dirB, angle / clipAngle);

          dir1 *= scale * 10f;

          // The fraction of the axis where the cone is cut: 45 gives 0.5, and 90 gives 0, which is
          // a flat disc.
          float interpolationT = (clipAngle - angle) / clipAngle;

          float t;
          if (interpolationT == 0.0f)
          {
            // For a disc the rays have a fixed length of about pi/2, and dir1 shrinks to almost
            // nothing so every ring centres on position.
            t = 1.5708f;
            dir1 *= Mathf.Epsilon;
          }
          else
          {
            // With scale 1 and angle 45, the plane sits 5 along the axis and the 45-degree edge
            // meets it at t of about 7.07.
            Plane cutPlane = new Plane(-direction, position + dir1 * interpolationT);
            Ray coneRay = new Ray(position, coneEdge);
            cutPlane.Raycast(coneRay, out t);

            dir1 *= interpolationT;
          }

          float starSpacing = 20f;
          int i = 0;

          if (interpolationT == 0.0f)
          {
            // this is a disc
            Vector3 radius = Vector3.Cross(direction, Vector3.up);
            // An up or down direction has no cross product with up, so forward is used instead.
            if (radius == Vector3.zero)
            {
              radius = Vector3.Cross(direction, Vector3.forward);
            }
            for (; i < N_RAYS; ++i)
            {
              DrawRay(position,
                (Quaternion.AngleAxis(i * starSpacing, direction) * radius).normalized * t, color);
            }
          }
          else
          {
            for (; i < N_RAYS; ++i)
            {
              // Each ray turns dirB around the axis by i times 20 degrees, then tilts away from
              // the axis by angle/90.
              DrawRay(position,
                Vector3.Slerp(dir1, Quaternion.AngleAxis(i * starSpacing, dir1) * dirB, angle / clipAngle).normalized * t, color);
            }
          }

          float circleSeparation = 0.1f;
          for (i = 0; i < N_CIRCLES; ++i)
          {
            Vector3 center = position + dir1 * (i + 1) * circleSeparation;
            // Rings sit at 0.1, 0.2 up to 1.0 of the cut axis, and each radius is the gap between
            // that axis point and the matching point on the edge.
            float circleRadius = ((dir1 * (i + 1) * circleSeparation) - (coneEdge.normalized * (t * (i + 1) * circleSeparation))).magnitude;

            Quaternion step = Quaternion.AngleAxis(360f / N_CIRCLE_STEPS, direction);
            Vector3 buildStep = dirB * circleRadius;
            Vector3 lineStart = center + buildStep;
            // 20 steps of 18 degrees each close every ring.
            for (int j = 0; j < N_CIRCLE_STEPS; ++j)
            {
              buildStep = step * buildStep;
              Vector3 lineEnd = center + buildStep;
              DrawLine(lineStart, lineEnd, color);
              lineStart = lineEnd;
            }
          }
        }
    }
}
