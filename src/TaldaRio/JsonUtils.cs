using System.Collections;

namespace TaldaRio
{
    public static class JsonUtils
    {
        /// <summary>
        /// Merges patch into target: nested objects are merged key by key, other values replace the target's.
        /// </summary>
        public static void Patch(Hashtable target, Hashtable patch)
        {
            foreach (DictionaryEntry entry in patch)
            {
                var targetChild = target[entry.Key] as Hashtable;
                var patchChild = entry.Value as Hashtable;
                if (targetChild != null && patchChild != null)
                    Patch(targetChild, patchChild);
                else
                    target[entry.Key] = entry.Value;
            }
        }
    }
}
