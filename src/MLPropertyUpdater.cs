/*
 * Pushes changed property values onward. MLPropertyUpdaterBase is the no-op interface the manager
 * calls, and MLPropertyUpdater<T> wraps one Property<T> and acts only while it is dirty.
 */
namespace MelreNix.Soundfield
{
    internal class MLPropertyUpdaterBase
    {
        internal virtual void Reset(string path)
        {
        }

        internal virtual void ResetDirtyFlag()
        {
        }

        internal virtual void Update(int index, int id, bool debugEnable)
        {
        }
    }

    internal class MLPropertyUpdater<T> : MLPropertyUpdaterBase
    {
        internal delegate void PropertyChanged(int index, Property<T> value);

        PropertyChanged _propertyChangedDelegate;

        // This is to attach change the getter/setter methods which will allow the user to change properties
        Property<T> _value;

        //Constructor for value type
        internal MLPropertyUpdater(Property<T> value, PropertyChanged propertyChangedDelegate = null)
        {
            _propertyChangedDelegate = propertyChangedDelegate;
            _value = value;
        }

        internal override void ResetDirtyFlag()
        {
            _value.ResetDirtyFlag();
        }

        internal override void Reset(string path)
        {
            _value.Reset(path);
        }

        internal override void Update(int index, int id, bool debugEnable)
        {
            if (_value.IsDirty)
            {
                // Runs before the delegate, so the delegate sees the limited value.
                _value.Limit();

                if (_propertyChangedDelegate != null)
                {
                    _propertyChangedDelegate(index, _value);
                }

                if (_value.PostEditChangeProperty != null)
                {
                    // The returned property replaces the wrapped one, so the log and the dirty
                    // reset act on it.
                    _value = _value.PostEditChangeProperty(_value);
                }

                if (debugEnable && _value._propertyName.Length > 0)
                {
                    MLDebugLog.LogVerbose(id + "/" + _value._propertyName + "/" + _value.Value);
                }

                // Cleared last: if an earlier step throws, the property stays dirty and is handled
                // again on the next Update.
                _value.IsDirty = false;
            }
        }
    }
}
