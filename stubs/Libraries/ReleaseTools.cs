// Stand-in for the outside library ReleaseTools: the build time of the add-in that asks, read from its assembly file.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ReleaseTools.Helpers
{
    public static class BuildInfo
    {
        public static DateTime BuildDateTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => File.GetLastWriteTime(Assembly.GetCallingAssembly().Location);
        }
    }
}
