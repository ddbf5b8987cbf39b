using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TORLATIX.app_code;

namespace OpticalBox.Tests
{
    /// <summary>
    /// Points the program's DllImport name (lib\x64\OpticalBox_API.dll) at the stand-in from
    /// stubs/, which the test build puts beside the tests.
    /// </summary>
    static class OpticalBoxApiStub
    {
        [ModuleInitializer]
        internal static void Load()
        {
            NativeLibrary.SetDllImportResolver(typeof(Wrapper).Assembly, (name, assembly, path) =>
                NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "libOpticalBox_API.so")));
        }
    }
}
