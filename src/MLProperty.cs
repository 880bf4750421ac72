/*
 * Wraps each tunable value in a Property<T> that carries a name, a definition of default, min,
 * max, tooltip and label, an optional post-edit delegate and a dirty flag. Writing Value marks the
 * property dirty only when the default equality comparer sees a different value. The bool, float
 * and int subclasses fill their definition in Reset(path) by looking up "path/name" through
 * Importer.GetPropertyDefinition, converting its numbers to their own type and restoring the
 * default; a failed lookup only logs a warning. Float and int values can be clamped into the
 * definition's range through Limit.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Importer = MelreNix.Soundfield.Importer;
using UnityEngine;

namespace MelreNix.Soundfield
{
    /// <summary>
    /// Common base that stores the lookup name; its Reset does nothing, so subclasses without an
    /// override never load a definition.
    /// </summary>
    [Serializable]
    public class PropertyBase
    {
        [SerializeField]
        internal string _propertyName;

        internal virtual void Reset(string path)
        {
        }
    }

    [Serializable]
    public class PropertyGroup
    {
    }

    [Serializable]
    public class Property<T> : PropertyBase
    {
        /// <summary>
        /// Receives the edited property and returns it, possibly with an adjusted Value, so a
        /// callback can pull an edit back into a valid range.
        /// </summary>
        internal delegate Property<T> PostEditChangePropertyDelegate(Property<T> value);

        internal PostEditChangePropertyDelegate _postEditChangePropertyDelegate;

        /// <summary>
        /// Not serialized and true at construction, so a new property counts as changed until
        /// something clears the flag.
        /// </summary>
        [NonSerialized] bool _isDirty = true;

        [SerializeField] protected T _value;

        [SerializeField] public PropertyDefinition<T> _propertyDefinition;

        public T Value
        {
            get => _value;
            set
            {
                // Equal values leave the flag alone: writing 0.5 over 0.5 does not mark the
                // property dirty, while 0.5 over 0.4 does.
                if (!EqualityComparer<T>.Default.Equals(_value, value))
                {
                    _value = value;
                    _isDirty = true;
                }
            }
        }

        /// <summary>
        /// Determines if the property has been updated and its updater has been called.
        /// </summary>
        internal bool IsDirty
        {
            get => _isDirty;
            set => _isDirty = value;
        }

        /// <summary>
        /// Sets the flag to true, so the property is treated as changed again rather than clean.
        /// </summary>
        internal void ResetDirtyFlag()
        {
            _isDirty = true;
        }

        public static implicit operator T(Property<T> value)
        {
            return value.Value;
        }

        /// <summary>
        /// Builds a plain Property&lt;T&gt;, not a subclass, with no name, definition or delegate,
        /// so Reset has nothing to look up for it.
        /// </summary>
        public static implicit operator Property<T>(T value)
        {
            return new Property<T>{Value = value};
        }

        /// <summary>
        /// Delegate to modify the value upon change in the editor.
        /// </summary>
        internal PostEditChangePropertyDelegate PostEditChangeProperty
        {
            get => _postEditChangePropertyDelegate;
            set => _postEditChangePropertyDelegate = value;
        }

        internal virtual void Limit()
        {
        }
    }

    [Serializable]
    public class BoolProperty : Property<bool>
    {
        /// <summary>
        /// Represents a boolean value, which can be true or false.
        /// </summary>
        /// <param name="value"> Value of the boolean. </param>
        /// <param name="propertyName"> Name of the property. </param>
        public BoolProperty(bool value, string propertyName)
        {
            Value = value;
            _propertyName = propertyName;
        }

        public BoolProperty(string propertyName)
        {
            _propertyName = propertyName;
        }

        /// <summary>
        /// Represents a boolean value, which can be true or false.
        /// </summary>
        public BoolProperty()
        {
        }

        internal override void Reset(string path)
        {
            // The key is the path, a slash, then the property name: path P and name N look up
            // "P/N".
            var isValid = (MLAudioResult)Importer.GetPropertyDefinition(path + "/" + _propertyName, out var prop_def);
            if (isValid == MLAudioResult.MLResult_Ok)
            {
                // The definition arrives as numbers, so each is read as true only when above zero:
                // 1 gives true, 0 or -1 give false.
                _propertyDefinition.defaultValue = prop_def.defaultValue > 0;
                _propertyDefinition.min = prop_def.min > 0;
                _propertyDefinition.max = prop_def.max > 0;
                _propertyDefinition.tooltip = prop_def.tooltip;
                _propertyDefinition.label = prop_def.label;
                // _value is written directly rather than through Value, so loading the default
                // does not touch the dirty flag.
                _value = _propertyDefinition.defaultValue;
            }
            else
            {
                MLDebugLog.LogWarning("Property definition [ " + path + " / " + _propertyName + " ] not found!!! - " + isValid);
            }
        }
    }

    [Serializable]
    public class FloatProperty : Property<float>
    {
        /// <summary>
        /// Represents a float value.
        /// </summary>
        /// <param name="value"> Value of the float. </param>
        /// <param name="propertyName"> Name of the attribute. </param>
        public FloatProperty(float value, string propertyName)
        {
            Value = value;
            _propertyName = propertyName;
        }

        public FloatProperty(string propertyName)
        {
            _propertyName = propertyName;
        }

        /// <summary>
        /// Represents a float value.
        /// </summary>
        public FloatProperty()
        {
        }

        /// <summary>
        /// Exposes the stored linear value in decibels through the Utils conversions; setting it
        /// goes through Value, so a real change marks the property dirty.
        /// </summary>
        public float ValuedB
        {
            get => Utils.LinearToDB(Value);
            set => Value = Utils.DBToLinear(value);
        }

        internal override void Reset(string path)
        {
            var isValid = (MLAudioResult)Importer.GetPropertyDefinition(path + "/" + _propertyName, out var prop_def);
            if (isValid == MLAudioResult.MLResult_Ok)
            {
                _propertyDefinition.defaultValue = prop_def.defaultValue;
                _propertyDefinition.min = prop_def.min;
                _propertyDefinition.max = prop_def.max;
                _propertyDefinition.tooltip = prop_def.tooltip;
                _propertyDefinition.label = prop_def.label;
                _value = _propertyDefinition.defaultValue;
            }
            else
            {
                MLDebugLog.LogWarning("Property definition [ " + path + " / " + _propertyName + " ] not found!!! - " + isValid);
            }
        }

        /// <summary>
        /// Clamps into the definition's range with a direct write, so the dirty flag stays as it
        /// was even when the value moves.
        /// </summary>
        internal override void Limit()
        {
            _value = Mathf.Clamp(_value, _propertyDefinition.min, _propertyDefinition.max);
        }
    }

    [Serializable]
    public class IntProperty : Property<int>
    {
        public IntProperty(int value, string propertyName)
        {
            Value = value;
            _propertyName = propertyName;
        }

        public IntProperty(string propertyName)
        {
            _propertyName = propertyName;
        }

        public IntProperty()
        {
        }

        internal override void Reset(string path)
        {
            var isValid = (MLAudioResult)Importer.GetPropertyDefinition(path + "/" + _propertyName, out var prop_def);
            if (isValid == MLAudioResult.MLResult_Ok)
            {
                // Numbers are rounded before the cast, so 2.7 becomes 3; Mathf.Round sends halves
                // to the even neighbour, so 2.5 becomes 2.
                _propertyDefinition.defaultValue = (int)Mathf.Round(prop_def.defaultValue);
                _propertyDefinition.min = (int)Mathf.Round(prop_def.min);
                _propertyDefinition.max = (int)Mathf.Round(prop_def.max);
                _propertyDefinition.tooltip = prop_def.tooltip;
                _propertyDefinition.label = prop_def.label;
                _value = _propertyDefinition.defaultValue;
            }
            else
            {
                MLDebugLog.LogWarning("Property definition [ " + path + " / " + _propertyName + " ] not found!!! - " + isValid);
            }
        }

        internal override void Limit()
        {
            _value = Mathf.Clamp(_value, _propertyDefinition.min, _propertyDefinition.max);
        }
    }

    /// <summary>
    /// Sets only a value and a name; with no Reset or Limit override, no definition is loaded and
    /// no range is applied.
    /// </summary>
    [Serializable]
    public class StringProperty : Property<string>
    {
        public StringProperty(string value, string propertyName)
        {
            Value = value;
            _propertyName = propertyName;
        }
    }

    public class EnumProperty<T> : Property<T>
    {
        public EnumProperty(T value, string propertyName)
        {
            Value = value;
            _propertyName = propertyName;
        }
    }
}
