/*
 * Shows the Windows shell file open dialog in folder-picking mode through COM interop and returns
 * the chosen folder in ResultPath. ShowDialog creates the dialog object and applies the start
 * folder, options, title and label. It then shows the dialog modal to the owner's window handle
 * and turns the selected shell item into a string. The HRESULT returned by Show separates cancel
 * from other failures. finally blocks free the name buffer and release the dialog object whether
 * the method returns or throws. The private COM declarations must keep the slot order of the
 * native interfaces.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Telvatec.Syretia.Ui.Interactivity.DefaultPopupWindows
{
    /// <summary>
    /// The folder dialog of the Windows shell (the COM file open dialog in folder mode).
    /// </summary>
    public class FolderBrowser
    {
        /// <summary>
        /// Compared before any other nonzero result, so a cancel is never thrown, even when
        /// throwOnError is set.
        /// </summary>
        private const int ErrorCancelled = unchecked((int)0x800704C7);

        /// <summary>
        /// These flags are added to the dialog's current options; the two Sigdn values choose which
        /// kind of name GetDisplayName returns.
        /// </summary>
        private const uint FosPickFolders = 0x00000020;
        private const uint FosForceFileSystem = 0x00000040;
        private const uint SigdnFileSysPath = 0x80058000;
        private const uint SigdnDesktopAbsoluteParsing = 0x80028000;

        /// <summary>
        /// The title of the dialog window.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Only folders of the file system can be chosen.
        /// </summary>
        public bool ForceFileSystem { get; set; }

        /// <summary>
        /// The folder the dialog starts in.
        /// </summary>
        public string InputPath { get; set; }

        /// <summary>
        /// The label of the name box.
        /// </summary>
        public string FileNameLabel { get; set; }

        /// <summary>
        /// The chosen folder after the dialog was closed with OK.
        /// </summary>
        public string ResultPath { get; private set; }

        /// <summary>
        /// Shows the dialog above the owner. True when a folder was chosen, false on cancel; other
        /// errors are thrown when throwOnError is set, else they give false as well.
        /// </summary>
        public bool? ShowDialog(Window owner, bool throwOnError)
        {
            // Creating a ComImport class activates the COM object named by its Guid attribute, and
            // the cast queries it for IFileOpenDialog.
            var dialog = (IFileOpenDialog)new FileOpenDialogRcw();
            try
            {
                int hr;

                if (!string.IsNullOrEmpty(InputPath))
                {
                    // A path that cannot be parsed only leaves the dialog at its own start folder;
                    // the failure is not reported.
                    hr = SHCreateItemFromParsingName(InputPath, IntPtr.Zero, typeof(IShellItem).GUID, out IShellItem folder);
                    if (hr == 0)
                    {
                        dialog.SetFolder(folder);
                    }
                }

                // The existing options are read first so the dialog's defaults are kept and only
                // flags are added.
                dialog.GetOptions(out uint options);
                options |= FosPickFolders;
                if (ForceFileSystem)
                {
                    options |= FosForceFileSystem;
                }

                dialog.SetOptions(options);

                if (Title != null)
                {
                    dialog.SetTitle(Title);
                }

                if (FileNameLabel != null)
                {
                    dialog.SetFileNameLabel(FileNameLabel);
                }

                // With no owner, or with an owner whose window has not been created yet, the
                // handle is zero and the dialog is tied to no window.
                IntPtr ownerHandle = owner != null ? new WindowInteropHelper(owner).Handle : IntPtr.Zero;
                hr = dialog.Show(ownerHandle);
                // Every path returns true or false; null is never returned.
                if (hr == ErrorCancelled)
                {
                    return false;
                }

                if (hr != 0)
                {
                    if (throwOnError)
                    {
                        // A nonzero success code does not throw here and also ends in false.
                        Marshal.ThrowExceptionForHR(hr);
                    }

                    return false;
                }

                dialog.GetResult(out IShellItem result);
                // With ForceFileSystem the result is a file system path; otherwise it is the
                // desktop-absolute parsing name, which can also name items outside the file
                // system.
                result.GetDisplayName(ForceFileSystem ? SigdnFileSysPath : SigdnDesktopAbsoluteParsing, out IntPtr namePointer);
                try
                {
                    // The shell allocates the name buffer with the COM task allocator, so it is
                    // freed with FreeCoTaskMem even if copying the string fails.
                    ResultPath = Marshal.PtrToStringUni(namePointer);
                }
                finally
                {
                    Marshal.FreeCoTaskMem(namePointer);
                }

                return true;
            }
            finally
            {
                Marshal.ReleaseComObject(dialog);
            }
        }

        /// <summary>
        /// PreserveSig hands back the HRESULT instead of throwing, which lets a bad InputPath be
        /// checked by value; LPStruct passes riid as a pointer to the GUID.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        private static extern int SHCreateItemFromParsingName(string pszPath, IntPtr pbc, [MarshalAs(UnmanagedType.LPStruct)] Guid riid, out IShellItem ppv);

        [ComImport]
        [Guid("DC1C5A9C-E88A-4dde-A5A1-60F82A20AEF7")]
        private class FileOpenDialogRcw
        {
        }

        /// <summary>
        /// Methods bind to native vtable slots by their position, so none may be removed or
        /// reordered, even the ones never called; all except Show throw on a failure HRESULT.
        /// </summary>
        [ComImport]
        [Guid("d57c7288-d4ad-4768-be02-9d969532d960")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOpenDialog
        {
            /// <summary>
            /// Keeps its HRESULT so that a cancel can be told apart from an error without an
            /// exception.
            /// </summary>
            [PreserveSig]
            int Show(IntPtr parent);

            void SetFileTypes(uint cFileTypes, IntPtr rgFilterSpec);

            void SetFileTypeIndex(uint iFileType);

            void GetFileTypeIndex(out uint piFileType);

            void Advise(IntPtr pfde, out uint pdwCookie);

            void Unadvise(uint dwCookie);

            void SetOptions(uint fos);

            void GetOptions(out uint pfos);

            void SetDefaultFolder(IShellItem psi);

            void SetFolder(IShellItem psi);

            void GetFolder(out IShellItem ppsi);

            void GetCurrentSelection(out IShellItem ppsi);

            void SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);

            void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);

            void SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);

            void SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);

            void SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);

            void GetResult(out IShellItem ppsi);

            void AddPlace(IShellItem psi, int fdap);

            void SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);

            void Close(int hr);

            void SetClientGuid(ref Guid guid);

            void ClearClientData();

            void SetFilter(IntPtr pFilter);

            void GetResults(out IntPtr ppenum);

            void GetSelectedItems(out IntPtr ppsai);
        }

        /// <summary>
        /// The same slot-order rule applies here; only GetDisplayName is called.
        /// </summary>
        [ComImport]
        [Guid("43826D1E-E718-42EE-BC55-A1E261C37BFE")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IShellItem
        {
            void BindToHandler(IntPtr pbc, ref Guid bhid, ref Guid riid, out IntPtr ppv);

            void GetParent(out IShellItem ppsi);

            void GetDisplayName(uint sigdnName, out IntPtr ppszName);

            void GetAttributes(uint sfgaoMask, out uint psfgaoAttribs);

            void Compare(IShellItem psi, uint hint, out int piOrder);
        }
    }
}
