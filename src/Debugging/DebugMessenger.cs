/*
 * The one place the project's warnings go through. The type argument names the class that raises
 * the warning; the message is passed on unchanged to Unity's Debug log.
 */
using UnityEngine;

namespace Branevia.Debugging {
    public static class DebugMessenger {
        public static void LogWarning<T>(string message, Object context) {
            Debug.LogWarning(message, context);
        }

        public static void LogWarningFormat<T>(string format, params object[] args) {
            Debug.LogWarningFormat(format, args);
        }
    }
}
