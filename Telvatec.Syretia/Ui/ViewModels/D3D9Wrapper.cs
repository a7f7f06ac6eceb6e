/*
 * Lists the display adapters by creating a Direct3D 9 object through d3d9.dll and calling its COM
 * methods through raw function pointers instead of interop interface types. GetMethod reads the
 * object's interface table and turns the function pointer in one slot into a delegate. GetAdapters
 * uses it for the adapter count, the identifier of each adapter and finally Release. The object is
 * released in a finally block, so it is freed even when one of the calls throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Telvatec.Syretia.Ui.ViewModels
{
    /// <summary>
    /// Asks Direct3D 9 (d3d9.dll of the system) for the graphics adapters.
    /// </summary>
    public static class D3D9Wrapper
    {
        /// <summary>
        /// Passed to Direct3DCreate9, which returns IntPtr.Zero when it cannot create the object;
        /// GetAdapters then returns an empty array.
        /// </summary>
        private const uint D3DSdkVersion = 32;

        // Slots of the IDirect3D9 interface table: QueryInterface, AddRef, Release,
        // RegisterSoftwareDevice, GetAdapterCount, GetAdapterIdentifier.
        private const int ReleaseSlot = 2;
        private const int GetAdapterCountSlot = 4;
        private const int GetAdapterIdentifierSlot = 5;

        /// <summary>
        /// Field order and sizes follow the native D3DADAPTER_IDENTIFIER9; the fixed ANSI buffers
        /// of 512, 512 and 32 characters are read as strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct D3DAdapterIdentifier9
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string Driver;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string Description;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string DeviceName;
            public long DriverVersion;
            public uint VendorId;
            public uint DeviceId;
            public uint SubSysId;
            public uint Revision;
            public Guid DeviceIdentifier;
            public uint WhqlLevel;
        }

        /// <summary>
        /// Every delegate takes the object pointer as an explicit first argument, because COM
        /// methods receive their this pointer that way.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint ReleaseDelegate(IntPtr self);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint GetAdapterCountDelegate(IntPtr self);

        /// <summary>
        /// Returns an HRESULT, where a negative value means failure.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetAdapterIdentifierDelegate(IntPtr self, uint adapter, uint flags, out D3DAdapterIdentifier9 identifier);

        [DllImport("d3d9.dll")]
        private static extern IntPtr Direct3DCreate9(uint sdkVersion);

        /// <summary>
        /// The descriptions of all adapters, in the order of their Direct3D numbers; empty when
        /// Direct3D 9 is not available.
        /// </summary>
        public static string[] GetAdapters()
        {
            var adapters = new List<string>();
            var direct3D = Direct3DCreate9(D3DSdkVersion);
            if (direct3D == IntPtr.Zero)
            {
                return adapters.ToArray();
            }

            try
            {
                // The count is read first, and identifiers are then asked for adapters 0 through
                // count - 1.
                var count = GetMethod<GetAdapterCountDelegate>(direct3D, GetAdapterCountSlot)(direct3D);
                var getIdentifier = GetMethod<GetAdapterIdentifierDelegate>(direct3D, GetAdapterIdentifierSlot);
                for (uint adapter = 0; adapter < count; adapter++)
                {
                    // Flags are 0. An adapter whose call fails is left out, so the result can be
                    // shorter than the count, while the order of the rest stays the same.
                    if (getIdentifier(direct3D, adapter, 0, out var identifier) >= 0)
                    {
                        adapters.Add(identifier.Description);
                    }
                }
            }
            finally
            {
                // Drops the reference that Direct3DCreate9 handed out.
                GetMethod<ReleaseDelegate>(direct3D, ReleaseSlot)(direct3D);
            }

            return adapters.ToArray();
        }

        /// <summary>
        /// The first pointer-sized field of a COM object is its interface table, and each method
        /// entry is one pointer wide. For example, slot 5 on a 64-bit process is read at byte
        /// offset 5 * 8 = 40 of the table.
        /// </summary>
        private static T GetMethod<T>(IntPtr comObject, int slot) where T : Delegate
        {
            var table = Marshal.ReadIntPtr(comObject);
            return Marshal.GetDelegateForFunctionPointer<T>(Marshal.ReadIntPtr(table, slot * IntPtr.Size));
        }
    }
}
