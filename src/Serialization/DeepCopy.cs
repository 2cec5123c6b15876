/*
 * Clones an object by round-tripping it through JsonUtility JSON, so only fields JsonUtility
 * serializes carry over.
 */
using UnityEngine;

namespace Branevia.Serialization {
    public static class DeepCopy
    {
        public static T Copy<T>(T original)
        {
            string data = JsonUtility.ToJson(original);
            return JsonUtility.FromJson<T>(data);
        }
    }
}
