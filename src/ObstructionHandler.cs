/*
 * Computes per-ear obstruction for a sound source by casting a line from each ear to the source in
 * Unity physics. Ear positions come from the native plugin relative to the head, are converted to
 * Unity vectors, and are placed in world space using the listener transform.
 */
using UnityEngine;
using UInt64 = System.UInt64;

namespace MelreNix.Soundfield
{
    class ObstructionHandler
    {
        internal void CheckRay(Vector3 startPoint, Vector3 endPoint,
            ref Importer.MLAudioObstruction obstruction, Transform transform, Collider sourceCol)
        {
            RaycastHit hit;

            // Only the first collider hit on the segment within the layer mask is examined.
            if (Physics.Linecast(startPoint, endPoint, out hit, MLLayerMask.GetMask()))
            {
                // A hit on the source's own collider counts as clear and falls through to the
                // unobstructed result.
                if (hit.collider != sourceCol)
                {
                    Importer.UnityVectorToMLVector(hit.point, out obstruction.hit_point);
                    obstruction.factor = 1;
                    return;
                }
            }

            Importer.UnityVectorToMLVector(Vector3.zero, out obstruction.hit_point);
            obstruction.factor = 0;
        }

        internal void Process(Transform transform, ref Importer.MLAudioObstruction left_ear_obstruction,
            ref Importer.MLAudioObstruction right_ear_obstruction, Collider sourceCollider)
        {
            // A failed status is only logged; conversion proceeds with whatever the out vectors
            // hold.
            MLDebugLog.LogBadResult(Importer.GetHeadposeRelativeEarPositions(out Importer.MLVec3f left_ear_mlvec,
                                                     out Importer.MLVec3f right_ear_mlvec));
            Importer.MLVectorToUnityVector(left_ear_mlvec, out Vector3 leftEar);
            Importer.MLVectorToUnityVector(right_ear_mlvec, out Vector3 rightEar);

            // With no listener instance, both obstruction values keep whatever the caller passed
            // in.
            if (MLListener.Instance)
            {
                var eyes = MLListener.Instance.transform;
                // Each ear position is relative to the listener, so TransformPoint moves it into
                // world space before the linecast to the source.
                CheckRay(eyes.TransformPoint(leftEar),
                    transform.position,
                    ref left_ear_obstruction,
                    transform,
                    sourceCollider);
                CheckRay(eyes.TransformPoint(rightEar),
                    transform.position,
                    ref right_ear_obstruction,
                    transform,
                    sourceCollider);
            }
        }
    }
}
