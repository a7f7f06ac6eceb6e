// Stand-in for the native string array type of the CAD kernel (OdStringArray).
using System;
using System.Runtime.InteropServices;

namespace Telvatec.Syretia.Cad
{
    /// <summary>
    /// Holds one OdString created per value; Delete frees each item, the pointer block and the
    /// array.
    /// </summary>
    public unsafe struct OdStringArray
    {
        internal OdString** m_pItems;
        internal int m_nLength;

        internal static OdStringArray* Create(string[] values)
        {
            var result = (OdStringArray*)Marshal.AllocHGlobal(sizeof(OdStringArray));
            result->m_nLength = values.Length;
            result->m_pItems = (OdString**)Marshal.AllocHGlobal(IntPtr.Size * Math.Max(1, values.Length));
            for (var i = 0; i < values.Length; i++)
            {
                result->m_pItems[i] = OdString.Create(values[i]);
            }

            return result;
        }

        internal static void Delete(OdStringArray* value)
        {
            for (var i = 0; i < value->m_nLength; i++)
            {
                OdString.Delete(value->m_pItems[i]);
            }

            Marshal.FreeHGlobal((IntPtr)value->m_pItems);
            Marshal.FreeHGlobal((IntPtr)value);
        }
    }
}
