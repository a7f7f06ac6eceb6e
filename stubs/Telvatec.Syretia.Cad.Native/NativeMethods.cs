// Stand-in for the native helper functions of the CAD kernel that the CAD layer's wrappers call (kernel, document,
// renderer, document tree). It keeps the objects, settings and files it is handed, with the entities of each
// document (CadEntityStore), and calls the registered callbacks where the kernel would; it reads no drawing and
// draws nothing.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Telvatec.Syretia.Cad
{
    public static unsafe class NativeMethods
    {
        public static char[] OdStringToChars(OdString* value)
        {
            return OdString.ToChars(value);
        }

        public static void AssignOdString(OdString* target, string value)
        {
            OdString.Assign(target, value);
        }

        public static CCadKernel* CreateKernel()
        {
            var kernel = Allocate<CCadKernel>();
            return kernel;
        }

        public static void SetKernelCallbacks(CCadKernel* kernel, IntPtr warning, IntPtr getLocalizedString)
        {
            kernel->m_pfnWarning = warning;
            kernel->m_pfnGetLocalizedString = getLocalizedString;
        }

        /// <summary>
        /// Frees the kernel, or, while documents of it are left (finalizers run in no set order),
        /// marks it to be freed with the last of them.
        /// </summary>
        public static void DeleteKernel(CCadKernel* kernel)
        {
            kernel->m_bDeleted = 1;
            if (kernel->m_nDocuments == 0)
            {
                Marshal.FreeHGlobal((IntPtr)kernel);
            }
        }

        public static CCadDocument* CreateDocument(CCadKernel* kernel)
        {
            var document = Allocate<CCadDocument>();
            document->m_pKernel = kernel;
            document->m_pDatabase = Allocate<CCadDatabase>();
            kernel->m_nDocuments++;
            return document;
        }

        public static void SetDocumentCallbacks(CCadDocument* document, IntPtr progressStart, IntPtr progressIncrement,
            IntPtr progressFinished, IntPtr warning, IntPtr fileOpened, IntPtr fileClosed, IntPtr modified,
            IntPtr getShxFontFileName, IntPtr fontReplaced)
        {
            document->m_pfnProgressStart = progressStart;
            document->m_pfnProgressIncrement = progressIncrement;
            document->m_pfnProgressFinished = progressFinished;
            document->m_pfnWarning = warning;
            document->m_pfnFileOpened = fileOpened;
            document->m_pfnFileClosed = fileClosed;
            document->m_pfnModified = modified;
            document->m_pfnGetShxFontFileName = getShxFontFileName;
            document->m_pfnFontReplaced = fontReplaced;
        }

        public static IntPtr GetDatabase(CCadDocument* document)
        {
            return (IntPtr)document->m_pDatabase;
        }

        /// <summary>
        /// Frees the document; the wrapper is being released, so no callback is made.
        /// </summary>
        public static void DeleteDocument(CCadDocument* document)
        {
            OdString.Delete(document->m_pDatabase->m_pFileName);
            FreeContent(document->m_pDatabase);
            CadEntityStore.Forget(document->m_pDatabase);
            if (--document->m_pKernel->m_nDocuments == 0 && document->m_pKernel->m_bDeleted != 0)
            {
                Marshal.FreeHGlobal((IntPtr)document->m_pKernel);
            }

            Marshal.FreeHGlobal((IntPtr)document->m_pDatabase);
            Marshal.FreeHGlobal((IntPtr)document);
        }

        /// <summary>
        /// Reads a file into the document: the stand-in keeps its name and reports the steps a
        /// kernel reports while reading.
        /// </summary>
        internal static void OpenFile(CCadDocument* document, string path)
        {
            var content = CadEntityStore.Of(document->m_pDatabase).Read(File.ReadAllBytes(path));
            CloseFile(document);

            var message = OdString.Create(path);
            if (document->m_pfnProgressStart != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<OdString*, void>)document->m_pfnProgressStart)(message);
            }

            document->m_pDatabase->m_pFileName = OdString.Create(path);
            document->m_pDatabase->m_pContent = (byte*)Marshal.AllocHGlobal(Math.Max(1, content.Length));
            Marshal.Copy(content, 0, (IntPtr)document->m_pDatabase->m_pContent, content.Length);
            document->m_pDatabase->m_nContentLength = content.Length;
            document->m_pDatabase->m_bModified = 0;

            if (document->m_pfnProgressIncrement != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<double, void>)document->m_pfnProgressIncrement)(100.0);
            }

            if (document->m_pfnProgressFinished != IntPtr.Zero)
            {
                var messages = OdStringArray.Create(new string[0]);
                ((delegate* unmanaged[Cdecl]<byte, byte, OdStringArray*, void>)document->m_pfnProgressFinished)(0, 0, messages);
                OdStringArray.Delete(messages);
            }

            OdString.Delete(message);

            if (document->m_pfnFileOpened != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<void>)document->m_pfnFileOpened)();
            }
        }

        /// <summary>
        /// Writes the document to a file. With no drawing of its own, the stand-in writes the bytes
        /// of the file it was handed, or none for a document that was never read, and behind them
        /// the entities it keeps.
        /// </summary>
        internal static void WriteFile(CCadDocument* document, string path)
        {
            var content = new byte[document->m_pDatabase->m_nContentLength];
            if (content.Length > 0)
            {
                Marshal.Copy((IntPtr)document->m_pDatabase->m_pContent, content, 0, content.Length);
            }

            File.WriteAllBytes(path, CadEntityStore.Of(document->m_pDatabase).Write(content));
            document->m_pDatabase->m_bModified = 0;
        }

        /// <summary>
        /// Marks the drawing changed by a command and tells the document.
        /// </summary>
        internal static void SetModified(CCadDocument* document)
        {
            document->m_pDatabase->m_bModified = 1;
            if (document->m_pfnModified != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<void>)document->m_pfnModified)();
            }
        }

        private static void CloseFile(CCadDocument* document)
        {
            if (document->m_pDatabase->m_pFileName == null)
            {
                return;
            }

            OdString.Delete(document->m_pDatabase->m_pFileName);
            document->m_pDatabase->m_pFileName = null;
            FreeContent(document->m_pDatabase);
            if (document->m_pfnFileClosed != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<void>)document->m_pfnFileClosed)();
            }
        }

        private static void FreeContent(CCadDatabase* database)
        {
            if (database->m_pContent != null)
            {
                Marshal.FreeHGlobal((IntPtr)database->m_pContent);
                database->m_pContent = null;
            }

            database->m_nContentLength = 0;
        }

        public static CCadDocumentRenderer* CreateRenderer(CCadDocument* document)
        {
            var renderer = Allocate<CCadDocumentRenderer>();
            renderer->m_pDocument = document;
            return renderer;
        }

        public static void SetRendererCallbacks(CCadDocumentRenderer* renderer, IntPtr newSceneAvailable, IntPtr initialized, IntPtr uninitialized)
        {
            renderer->m_pfnNewSceneAvailable = newSceneAvailable;
            renderer->m_pfnInitialized = initialized;
            renderer->m_pfnUninitialized = uninitialized;
        }

        public static void DeleteRenderer(CCadDocumentRenderer* renderer)
        {
            OdString.Delete(renderer->m_pRenderModule);
            Marshal.FreeHGlobal((IntPtr)renderer);
        }

        public static IntPtr GetWindowHandle(CCadDocumentRenderer* renderer)
        {
            return renderer->m_hWnd;
        }

        public static void SetWindowHandle(CCadDocumentRenderer* renderer, IntPtr hWnd)
        {
            renderer->m_hWnd = hWnd;
        }

        public static void SetRenderModule(CCadDocumentRenderer* renderer, string moduleName)
        {
            OdString.Delete(renderer->m_pRenderModule);
            renderer->m_pRenderModule = OdString.Create(moduleName);
        }

        public static void SetMonochromeMode(CCadDocumentRenderer* renderer, bool monochromeMode)
        {
            renderer->m_bMonochromeMode = monochromeMode ? (byte)1 : (byte)0;
        }

        public static void SetBackgroundColor(CCadDocumentRenderer* renderer, int argb)
        {
            renderer->m_nBackgroundColor = argb;
        }

        public static void SetMultisamplingLevel(CCadDocumentRenderer* renderer, int level)
        {
            renderer->m_nMultisamplingLevel = level;
        }

        public static void SetUseMipmappingForPaletteImages(CCadDocumentRenderer* renderer, bool useMipmapping)
        {
            renderer->m_bUseMipmapping = useMipmapping ? (byte)1 : (byte)0;
        }

        public static bool IsInitialized(CCadDocumentRenderer* renderer)
        {
            return renderer->m_bInitialized != 0;
        }

        public static void Initialize(CCadDocumentRenderer* renderer, int width, int height)
        {
            renderer->m_nWidth = width;
            renderer->m_nHeight = height;
            renderer->m_bInitialized = 1;
            if (renderer->m_pfnInitialized != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<void>)renderer->m_pfnInitialized)();
            }

            if (renderer->m_pfnNewSceneAvailable != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<void>)renderer->m_pfnNewSceneAvailable)();
            }
        }

        public static void Uninitialize(CCadDocumentRenderer* renderer)
        {
            if (renderer->m_bInitialized == 0)
            {
                return;
            }

            renderer->m_bInitialized = 0;
            if (renderer->m_pfnUninitialized != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<void>)renderer->m_pfnUninitialized)();
            }
        }

        public static void UpdateSize(CCadDocumentRenderer* renderer, int width, int height)
        {
            renderer->m_nWidth = width;
            renderer->m_nHeight = height;
        }

        /// <summary>
        /// Presents the scene. The stand-in computes no drawing, so it only answers whether there
        /// is a view to present.
        /// </summary>
        public static bool Update(CCadDocumentRenderer* renderer)
        {
            return renderer->m_bInitialized != 0;
        }

        /// <summary>
        /// The stand-in renders no scene, so there is no D3D surface.
        /// </summary>
        public static IntPtr GetD3DSurface(CCadDocumentRenderer* renderer)
        {
            return IntPtr.Zero;
        }

        public static int GetRenderWidth(CCadDocumentRenderer* renderer)
        {
            return renderer->m_nWidth;
        }

        public static int GetRenderHeight(CCadDocumentRenderer* renderer)
        {
            return renderer->m_nHeight;
        }

        public static void SetCompareSource(CCadDocumentRenderer* renderer, CCadDocumentRenderer* reference)
        {
            renderer->m_pCompareSource = reference;
        }

        public static void SetCompareColors(CCadDocumentRenderer* renderer, int[] argbColors)
        {
            renderer->m_nCompareColorAdded = argbColors.Length > 0 ? argbColors[0] : 0;
            renderer->m_nCompareColorRemoved = argbColors.Length > 1 ? argbColors[1] : 0;
        }

        /// <summary>
        /// Gets the label of a node of the document tree; the empty handle is the database.
        /// </summary>
        public static string GetTreeNodeLabel(IntPtr database, string handle)
        {
            var db = (CCadDatabase*)database;
            if (string.IsNullOrEmpty(handle) && db->m_pFileName != null)
            {
                return Path.GetFileName(new string(OdString.ToChars(db->m_pFileName)));
            }

            return handle;
        }

        /// <summary>
        /// Gets the handles of the children of a node. The stand-in holds no entities, so no node
        /// has children.
        /// </summary>
        public static string[] GetTreeNodeChildren(IntPtr database, string handle)
        {
            return new string[0];
        }

        /// <summary>
        /// Gets the properties of a node as name and value, one after the other. The stand-in
        /// knows only the file of the database.
        /// </summary>
        public static string[] GetTreeNodeDetails(IntPtr database, string handle, bool dwgFormat)
        {
            var db = (CCadDatabase*)database;
            if (string.IsNullOrEmpty(handle) && db->m_pFileName != null)
            {
                return new[] { dwgFormat ? "FILENAME" : "File name", new string(OdString.ToChars(db->m_pFileName)) };
            }

            return new string[0];
        }

        internal static T* Allocate<T>() where T : unmanaged
        {
            var result = (T*)Marshal.AllocHGlobal(sizeof(T));
            *result = default;
            return result;
        }
    }
}
