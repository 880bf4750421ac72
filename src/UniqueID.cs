/*
 * Gives a component a lasting identity: a GUID string and a float taken from the GUID's hash, both
 * serialized but hidden. Either getter creates them on first read. RegisterUniqueID hands the
 * component to the listener's UniqueIDManager.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

namespace MelreNix.Soundfield
{
    public class UniqueID : MonoBehaviour
    {
        [SerializeField, HideInInspector]
        protected string uniqueIDString = "";

        [SerializeField, HideInInspector]
        protected float uniqueIDFloat;

        public string UniqueIDString
        {
            get
            {
                ConfirmUniqueIDGenerated();
                return uniqueIDString;
            }
        }

        public float UniqueIDFloat
        {
            get
            {
                ConfirmUniqueIDGenerated();
                return uniqueIDFloat;
            }
        }

        public void ConfirmUniqueIDGenerated(bool regenerate = false)
        {
            // Both values are replaced together when either is missing, so they always come from
            // one GUID.
            if ((string.IsNullOrEmpty(uniqueIDString) || uniqueIDFloat == 0) || regenerate)
            {
                var newGuid = Guid.NewGuid();
                uniqueIDString = newGuid.ToString();
                int hash = newGuid.GetHashCode();
                // Large values round in float, so a hash of 123456789 becomes 123456792f.
                uniqueIDFloat = Convert.ToSingle(Math.Abs(hash));
            }
        }

        public void RegisterUniqueID()
        {
            ConfirmUniqueIDGenerated();
            // Without a valid listener, nothing is registered.
            if (MLListener.IsInstanceValid())
            {
                MLListener.Instance.uniqueIDManager.RegisterID(this);
            }
        }

        protected void UnregisterUniqueID()
        {
            if (MLListener.IsInstanceValid())
            {
                // Reads the field directly, so unregistering never generates an ID.
                MLListener.Instance.uniqueIDManager.UnregisterID(uniqueIDString);
            }
        }
    }
}
