namespace MelreNix.Soundfield
{
    [System.Serializable]
    internal class MLVector3Property : Property<UnityEngine.Vector3>
    {
        /// <summary>
        /// Only the property name is stored here; the value argument is not assigned by this
        /// constructor.
        /// </summary>
        internal MLVector3Property(UnityEngine.Vector3 value, string propertyName)
        {
            _propertyName = propertyName;
        }
    }
}
