/*
 * Helpers for a GameObject's hierarchy path and clamped linear-to-decibel conversions.
 */
using UnityEngine;

namespace MelreNix.Soundfield
{
    public class Utils
    {
        public static string GetGameObjectPath(GameObject obj)
        {
            string path = "/" + obj.name;
            // Leaf under Child under Root gives "/Root/Child/Leaf".
            while (obj.transform.parent != null)
            {
                obj = obj.transform.parent.gameObject;
                path = "/" + obj.name + path;
            }
            return path;
        }

        static void Limit(ref float value, float min, float max)
        {
            if (value < min)
            {
                value = min;
            }
            if (value > max)
            {
                value = max;
            }
        }

        public static float LinearToDB(float linear)
        {
            // Keeps Log10 finite: 0 becomes 0.00001, which gives -100 dB and is clamped to -96,
            // while 0.5 gives about -6.02.
            Limit(ref linear, 0.00001f, 100000);
            float db = 20.0f * Mathf.Log10(linear);
            Limit(ref db, -96f, +96f);
            return db;
        }

        public static float DBToLinear(float db)
        {
            Limit(ref db, -96f, +96f);
            // 120 dB is clamped to 96 and returns about 63096.
            return Mathf.Pow(10.0f, db / 20.0f);
        }

    }
}
