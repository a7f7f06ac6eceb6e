// Stand-in for the native helper functions of the CAD kernel that the CAD layer's command context calls. The stamps,
// stamp templates, characteristics and annotations the commands create, modify and delete are kept in the document
// (CadEntityStore) and the stamp, template and characteristic queries answer with them. Every other command line is
// answered as executed, with an empty result in the form its caller parses ("[]" where a list comes back, else
// nothing); an answer is also written to the command line; files are read into and written from the document, and
// no drawing is computed.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Telvatec.Syretia.Cad
{
    public static unsafe class Module1
    {
        /// <summary>
        /// Commands whose answer is a list.
        /// </summary>
        private static readonly string[] ListCommands =
        {
            "ANALYZESELECTION", "ANALYZESELECTIONASONE", "BSYSTEMLABELGETALLNAMES", "CHARACTERISTICSELECT",
            "DRAGANNOTATION", "EXPORTCHARACTERISTICQUADRANT", "EXPORTFEATUREPOS", "EXPORTRASTERIMAGE",
            "FINDEQUALCHARACTERISTICS", "GETIMGREFS", "GETLAYERS", "GETLAYOUTS",
            "ICPREPAIRSUBSTITUTEREFERENCEDCADELEMENTS", "ISOLDSTYLERASTERIMPORT", "RESOLVEIMGREFS", "SELECT",
            "SELECTANNOTATION", "SELECTIONSELECTALLVISIBLEENTITIES", "SELECTIONSELECTBYHANDLE",
            "SELECTIONSELECTLASTVISIBLEENTITY", "SELECTIONSELECTPREVIOUS", "SELECTIONSELECTVISUAL",
            "SELECTIONSETGET", "SORTANNOTATIONS", "STAMPGETVISIBLE", "STAMPSELECT", "STAMPSORTBYPOSITION"
        };

        /// <summary>
        /// Commands that read a file into the document; the file is their argument.
        /// </summary>
        private static readonly string[] ImportCommands =
        {
            "IMPORTDWG", "IMPORTDXF", "IMPORTIGES", "IMPORTTIFF", "IMPORTJPEG", "IMPORTBMP", "IMPORTPNG", "IMPORTGIF",
            "IMPORTPDF", "IMPORTPDFCONVERT"
        };

        public static char[] gsString(OdString* value)
        {
            return OdString.ToChars(value);
        }

        public static void ssString(OdString* target, string value)
        {
            OdString.Assign(target, value);
        }

        public static CCadCommandContext* svCreateCommandContext(CCadDocument* document, CCadDocumentRenderer* renderer)
        {
            var context = NativeMethods.Allocate<CCadCommandContext>();
            context->m_pDocument = document;
            context->m_pActiveView = renderer;
            return context;
        }

        public static void svSetCallbacks(CCadCommandContext* context, IntPtr requestString, IntPtr requestPoint,
            IntPtr commandCancelled, IntPtr commandFailed, IntPtr commandFinished, IntPtr commandOutput,
            IntPtr commandStarted, IntPtr viewChanged, IntPtr viewInvalidateRequired, IntPtr viewUpdateRequired)
        {
            context->m_pfnRequestString = requestString;
            context->m_pfnRequestPoint = requestPoint;
            context->m_pfnCommandCancelled = commandCancelled;
            context->m_pfnCommandFailed = commandFailed;
            context->m_pfnCommandFinished = commandFinished;
            context->m_pfnCommandOutput = commandOutput;
            context->m_pfnCommandStarted = commandStarted;
            context->m_pfnViewChanged = viewChanged;
            context->m_pfnViewInvalidateRequired = viewInvalidateRequired;
            context->m_pfnViewUpdateRequired = viewUpdateRequired;
        }

        /// <summary>
        /// Sets the view that view commands and coordinate conversions act on.
        /// </summary>
        public static void svSetActiveView(CCadCommandContext* context, CCadDocumentRenderer* renderer)
        {
            context->m_pActiveView = renderer;
        }

        public static void svDeleteCommandContext(CCadCommandContext* context)
        {
            Marshal.FreeHGlobal((IntPtr)context);
        }

        public static CCommandResponse* svCreateCommandResponse()
        {
            return NativeMethods.Allocate<CCommandResponse>();
        }

        public static void svDeleteCommandResponse(CCommandResponse* response)
        {
            OdString.Delete(response->m_pMessage);
            OdString.Delete(response->m_pJsonResult);
            Marshal.FreeHGlobal((IntPtr)response);
        }

        public static int giResult(CCommandResponse* response)
        {
            return response->m_nResult;
        }

        public static OdString* gsMessage(CCommandResponse* response)
        {
            return response->m_pMessage;
        }

        public static OdString* gsJsonResult(CCommandResponse* response)
        {
            return response->m_pJsonResult;
        }

        /// <summary>
        /// Runs one command line and writes the answer into the response: 0 for done, 1 for an
        /// error with its message.
        /// </summary>
        public static void svExecuteCommand(CCadCommandContext* context, string command, CCommandResponse* response)
        {
            var line = (command ?? string.Empty).Trim();
            var separator = line.IndexOf(' ');
            var verb = (separator < 0 ? line : line.Substring(0, separator)).ToUpperInvariant();
            var arguments = separator < 0 ? string.Empty : line.Substring(separator + 1).Trim();

            var name = OdString.Create(verb);
            var completeCommand = OdString.Create(line);
            CallCommandEvent(context->m_pfnCommandStarted, name, completeCommand);

            var result = 0;
            var message = string.Empty;
            var json = string.Empty;
            try
            {
                if (verb.Length == 0)
                {
                    throw new ArgumentException("No command given.");
                }

                if (ImportCommands.Contains(verb))
                {
                    NativeMethods.OpenFile(context->m_pDocument, Unquote(arguments));
                    CallViewEvent(context->m_pfnViewInvalidateRequired, false);
                }
                else if (verb == "EXPORTDWG")
                {
                    // The last argument says whether only the stamps are written.
                    var lastSeparator = arguments.LastIndexOf(' ');
                    NativeMethods.WriteFile(context->m_pDocument, Unquote(lastSeparator < 0 ? arguments : arguments.Substring(0, lastSeparator)));
                }
                else if (verb == "MODELEXTENTS")
                {
                    json = CadEntityStore.Of(context->m_pDocument->m_pDatabase).Extents();
                }
                else if (CadEntityStore.Of(context->m_pDocument->m_pDatabase).TryExecute(verb, arguments, out json))
                {
                    if (!verb.EndsWith("TOJSON"))
                    {
                        NativeMethods.SetModified(context->m_pDocument);
                    }
                }
                else if (verb.Contains("CREATE") || verb.Contains("MODIFY") || verb.Contains("DELETE"))
                {
                    NativeMethods.SetModified(context->m_pDocument);
                }

                // Other "…TOJSON ALL" and "…FROMJSON [..]" answer with a list, as the list commands do.
                if (json.Length == 0 && (ListCommands.Contains(verb)
                    || (verb.EndsWith("TOJSON") && arguments.Equals("ALL", StringComparison.OrdinalIgnoreCase))
                    || (verb.EndsWith("FROMJSON") && arguments.StartsWith("["))))
                {
                    json = "[]";
                }
            }
            catch (Exception exception)
            {
                result = 1;
                message = exception.Message;
            }

            OdString.Delete(response->m_pMessage);
            OdString.Delete(response->m_pJsonResult);
            response->m_nResult = result;
            response->m_pMessage = OdString.Create(message);
            response->m_pJsonResult = OdString.Create(json);

            if (result == 0 && json.Length > 0 && context->m_pfnCommandOutput != IntPtr.Zero)
            {
                // The answer is written to the command line too.
                ((delegate* unmanaged[Cdecl]<OdString*, byte, void>)context->m_pfnCommandOutput)(response->m_pJsonResult, 0);
            }

            if (result == 0)
            {
                CallCommandEvent(context->m_pfnCommandFinished, name, completeCommand);
            }
            else if (context->m_pfnCommandFailed != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<OdString*, OdString*, OdString*, void>)context->m_pfnCommandFailed)(name, completeCommand, response->m_pMessage);
            }

            OdString.Delete(name);
            OdString.Delete(completeCommand);
        }

        public static void svTrackCoordinates(CCadCommandContext* context, int x, int y)
        {
            context->m_nTrackX = x;
            context->m_nTrackY = y;
        }

        /// <summary>
        /// The stand-in's view shows world units 1:1 with the y axis pointing up.
        /// </summary>
        public static void svScreenToWorld(CCadCommandContext* context, int x, int y, double* worldX, double* worldY, double* worldZ)
        {
            var height = context->m_pActiveView == null ? 0 : context->m_pActiveView->m_nHeight;
            *worldX = x;
            *worldY = height - y;
            *worldZ = 0.0;
        }

        public static void svWorldToScreen(CCadCommandContext* context, double worldX, double worldY, double worldZ, double* x, double* y)
        {
            var height = context->m_pActiveView == null ? 0 : context->m_pActiveView->m_nHeight;
            *x = worldX;
            *y = height - worldY;
        }

        private static string Unquote(string value)
        {
            return value.Trim().Trim('"');
        }

        private static void CallCommandEvent(IntPtr callback, OdString* name, OdString* completeCommand)
        {
            if (callback != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<OdString*, OdString*, void>)callback)(name, completeCommand);
            }
        }

        private static void CallViewEvent(IntPtr callback, bool syncedView)
        {
            if (callback != IntPtr.Zero)
            {
                ((delegate* unmanaged[Cdecl]<byte, void>)callback)(syncedView ? (byte)1 : (byte)0);
            }
        }
    }
}
