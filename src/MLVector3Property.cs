/*
 * A serializable Vector3 property built with a starting value and the name that verbose update
 * logs print.
 */
namespace MelreNix.Soundfield
{
    [System.Serializable]
    internal class MLVector3Property : Property<UnityEngine.Vector3>
    {
        internal MLVector3Property(UnityEngine.Vector3 value, string propertyName)
        {
            Value = value;
            _propertyName = propertyName;
        }
    }
}
