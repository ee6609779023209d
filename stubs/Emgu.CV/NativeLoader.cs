// Part of the Emgu.CV stand-in: loads OpenCvSharp's native library so that it does not take the place of the JPEG
// library System.Drawing (libgdiplus) uses. libOpenCvSharpExtern.so carries its own libjpeg (version 8 ABI) and
// exports its jpeg_* functions; Mono loads native libraries into the global scope, so once OpenCV is loaded
// libgdiplus would call OpenCV's libjpeg ("Wrong JPEG library version: library is 70, caller expects 62") and
// every JPEG read or written through System.Drawing fails. Loading libgdiplus's libjpeg first (global) and OpenCV
// with its own symbols first (deep binding) keeps each on its own libjpeg.
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System.Runtime.CompilerServices
{
    /// <summary>Marks a method the compiler runs when the module is loaded (C# 9; not defined by net48).</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Emgu.CV
{
    internal static class NativeLoader
    {
        private const int RTLD_NOW = 2;
        private const int RTLD_DEEPBIND = 8;
        private const int RTLD_GLOBAL = 0x100;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [ModuleInitializer]
        internal static void Load()
        {
            if (Environment.OSVersion.Platform != PlatformID.Unix)
            {
                return;
            }

            try
            {
                dlopen("libjpeg.so.62", RTLD_NOW | RTLD_GLOBAL);
                string dir = Path.GetDirectoryName(typeof(NativeLoader).Assembly.Location);
                string path = Path.Combine(dir ?? ".", "libOpenCvSharpExtern.so");
                if (File.Exists(path))
                {
                    dlopen(path, RTLD_NOW | RTLD_DEEPBIND);
                }
            }
            catch (Exception)
            {
                // Without libdl (not Linux) OpenCvSharp loads its library the usual way.
            }
        }
    }
}
