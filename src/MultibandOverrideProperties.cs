/*
 * The same four float properties, main, lf, mf and hf, edited with a plain slider;
 * reflection-based resets reach them as group fields.
 */
using UnityEngine;

namespace MelreNix.Soundfield
{
    [System.Serializable]
    public class MultibandOverrideProperties : PropertyGroup
    {
        [Slider]
        public FloatProperty main = new FloatProperty();

        [Slider]
        public FloatProperty lf = new FloatProperty();
        [Slider]
        public FloatProperty mf = new FloatProperty();
        [Slider]
        public FloatProperty hf = new FloatProperty();
    }
}
