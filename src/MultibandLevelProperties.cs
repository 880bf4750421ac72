/*
 * Group of four float properties, main, lf, mf and hf, each edited with a decibels slider; as a
 * PropertyGroup, its fields are reached by MLPropertiesManager's reflection reset.
 */
using UnityEngine;

namespace MelreNix.Soundfield
{
    [System.Serializable]
    public class MultibandLevelProperties : PropertyGroup
    {
        [DecibelsSlider]
        public FloatProperty main = new FloatProperty();

        [DecibelsSlider]
        public FloatProperty lf = new FloatProperty();

        [DecibelsSlider]
        public FloatProperty mf = new FloatProperty();

        [DecibelsSlider]
        public FloatProperty hf = new FloatProperty();
    }
}
