/*
 * Reads a named embedded resource from the assembly that defines App as text, returning an empty
 * string when no such resource exists.
 */
using System.IO;
using System.Reflection;

namespace ElraVo.Utils
{
    public static class ResourceUtils
    {
        public static string LoadString(string resourceName)
        {
            var stream = typeof(App).GetTypeInfo()
                                    .Assembly
                                    .GetManifestResourceStream(resourceName);

            return stream == null ? "" : new StreamReader(stream).ReadToEnd();
        }
    }
}
