// Stand-in for the native string type of the CAD kernel (OdString): a UTF-16 buffer in unmanaged memory.
using System;
using System.Runtime.InteropServices;

namespace Telvatec.Syretia.Cad
{
    /// <summary>
    /// Keeps a copy of a managed string as a UTF-16 buffer in unmanaged memory; Assign replaces
    /// that buffer, null reads and writes as empty, and Delete frees buffer and struct.
    /// </summary>
    public unsafe struct OdString
    {
        internal char* m_pBuffer;
        internal int m_nLength;

        internal static OdString* Create(string value)
        {
            var result = (OdString*)Marshal.AllocHGlobal(sizeof(OdString));
            result->m_pBuffer = null;
            result->m_nLength = 0;
            Assign(result, value);
            return result;
        }

        internal static void Assign(OdString* target, string value)
        {
            if (target->m_pBuffer != null)
            {
                Marshal.FreeHGlobal((IntPtr)target->m_pBuffer);
            }

            value = value ?? string.Empty;
            target->m_pBuffer = (char*)Marshal.StringToHGlobalUni(value);
            target->m_nLength = value.Length;
        }

        internal static char[] ToChars(OdString* value)
        {
            if (value == null || value->m_pBuffer == null)
            {
                return new char[0];
            }

            return new string(value->m_pBuffer, 0, value->m_nLength).ToCharArray();
        }

        internal static void Delete(OdString* value)
        {
            if (value == null)
            {
                return;
            }

            if (value->m_pBuffer != null)
            {
                Marshal.FreeHGlobal((IntPtr)value->m_pBuffer);
            }

            Marshal.FreeHGlobal((IntPtr)value);
        }
    }
}
