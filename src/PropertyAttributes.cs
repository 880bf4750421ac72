/*
 * Marker attributes for serialized fields, used by inspector drawers: the slider, decibel, float,
 * bool and int kinds share a label, a tooltip and the name of a method to call after an edit,
 * while the others carry a target to watch, a method to notify or a lower bound. Most kinds offer
 * a constructor with all-optional text arguments plus an overload taking only the method name.
 */
using System;
using UnityEngine;

namespace MelreNix.Soundfield
{
    /// <summary>
    /// postEditChangeProperty holds a method's name as text, such as one given through nameof, not
    /// a delegate.
    /// </summary>
    public class PropertyBaseAttribute : PropertyAttribute
    {
        public string postEditChangeProperty;
        public string label;
        public string tooltip;
    }

    /// <summary>
    /// Drawer for displaying a property as a slider.
    /// </summary>
    public class DecibelsSliderAttribute : PropertyBaseAttribute
    {
        /// <summary>
        /// No constructor sets min and max, so they stay 0 unless given by name in the attribute,
        /// as in [DecibelsSlider(min = x, max = y)].
        /// </summary>
        public float min;
        public float max;

        /// <summary>
        /// With one positional string both constructors fit, and C# prefers the one needing no
        /// default arguments, so [DecibelsSlider("x")] names the post-edit method rather than
        /// setting a tooltip; the same holds for the float, bool and int kinds.
        /// </summary>
        public DecibelsSliderAttribute(string tooltip = null, string postEditChangeProperty = null, string label = null)
        {
            this.tooltip = tooltip;
            this.postEditChangeProperty = postEditChangeProperty;
            this.label = label;
        }

        public DecibelsSliderAttribute(string postEditChangeProperty)
        {
            this.postEditChangeProperty = postEditChangeProperty;
        }
    }

    public class SliderAttribute : PropertyBaseAttribute
    {
        public SliderAttributeType type;
        public float min;
        public float max;

        /// <summary>
        /// type defaults to Linear, so [Slider] with no arguments gives a linear slider with no
        /// tooltip, label or post-edit method.
        /// </summary>
        public SliderAttribute(SliderAttributeType type = SliderAttributeType.Linear, string tooltip = null, string postEditChangeProperty = null, string label = null)
        {
            this.type = type;
            this.tooltip = tooltip;
            this.postEditChangeProperty = postEditChangeProperty;
            this.label = label;
        }

        public SliderAttribute(SliderAttributeType type, string postEditChangeProperty)
        {
            this.type = type;
            this.postEditChangeProperty = postEditChangeProperty;
        }
    }

    public class FloatAttribute : PropertyBaseAttribute
    {
        public float min;
        public float max;

        public FloatAttribute(string tooltip = null, string postEditChangeProperty = null, string label = null)
        {
            this.tooltip = tooltip;
            this.postEditChangeProperty = postEditChangeProperty;
            this.label = label;
        }

        public FloatAttribute(string postEditChangeProperty)
        {
            this.postEditChangeProperty = postEditChangeProperty;
        }
    }

    public class BoolAttribute : PropertyBaseAttribute
    {
        public BoolAttribute(string tooltip = null, string postEditChangeProperty = null, string label = null)
        {
            this.tooltip = tooltip;
            this.postEditChangeProperty = postEditChangeProperty;
            this.label = label;
        }

        public BoolAttribute(string postEditChangeProperty)
        {
            this.postEditChangeProperty = postEditChangeProperty;
        }
    }

    public class IntAttribute : PropertyBaseAttribute
    {
        /// <summary>
        /// Whole-number bounds, left at 0 unless set by name in the attribute.
        /// </summary>
        public int min;
        public int max;

        public IntAttribute(string tooltip = null, string postEditChangeProperty = null, string label = null)
        {
            this.tooltip = tooltip;
            this.postEditChangeProperty = postEditChangeProperty;
            this.label = label;
        }

        public IntAttribute(string postEditChangeProperty)
        {
            this.postEditChangeProperty = postEditChangeProperty;
        }
    }

    /// <summary>
    /// Drawer for displaying a property as disabled (grayed out) if another one is considered active.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisableIfPropertyIsActive : PropertyAttribute
    {
        /// <summary>
        /// Variable used to store target.
        /// </summary>
        public string target;

        /// <summary>
        /// Variable representing if target is active or not.
        /// </summary>
        public bool active;

        /// <summary>
        /// Stores the watched property's name and the active flag exactly as given; nothing here
        /// checks that the target exists.
        /// </summary>
        public DisableIfPropertyIsActive(string targetName, bool active)
        {
            target = targetName;
            this.active = active;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class NotifyIfPropertyIsChanged : PropertyAttribute
    {
        public string postEditChangeProperty;

        /// <summary>
        /// Without an argument no method name is stored and the field stays null.
        /// </summary>
        public NotifyIfPropertyIsChanged(string postEditChangeProperty = null)
        {
            this.postEditChangeProperty = postEditChangeProperty;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MinFloat : PropertyAttribute
    {
        public float min = 0.0f;

        /// <summary>
        /// The bound comes from the attribute argument, as in [MinFloat(0.0f)]; the 0 initializer
        /// is always replaced here.
        /// </summary>
        public MinFloat(float min)
        {
            this.min = min;
        }
    }
}
