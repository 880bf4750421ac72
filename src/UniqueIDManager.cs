/*
 * Tracks which UniqueID component owns each ID string.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelreNix.Soundfield
{
    public class UniqueIDManager
    {
        private Dictionary<string, UniqueID> activeIDs = new Dictionary<string, UniqueID>();

        public void RegisterID(UniqueID id)
        {
            // A key held by another component forces the newcomer onto a fresh GUID before adding
            // it; registering the same component again changes nothing.
            if (activeIDs.ContainsKey(id.UniqueIDString))
            {
                if (id != activeIDs[id.UniqueIDString])
                {
                    id.ConfirmUniqueIDGenerated(true);
                    activeIDs.Add(id.UniqueIDString, id);
                }
            }else
            {
                activeIDs.Add(id.UniqueIDString, id);
            }
        }


        public void UnregisterID(string id)
        {
            // An absent ID is ignored, since Dictionary.Remove then returns false.
            activeIDs.Remove(id);
        }
    }
}
