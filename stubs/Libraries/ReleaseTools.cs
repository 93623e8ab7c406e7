// Stand-in for the outside library ReleaseTools: the build time of the add-in, read from its assembly file.
using System;
using System.IO;
using System.Reflection;

namespace ReleaseTools.Helpers
{
    public static class BuildInfo
    {
        public static DateTime BuildDateTime =>
            File.GetLastWriteTime((Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).Location);
    }
}
