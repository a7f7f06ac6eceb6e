using System;
using System.Collections.Generic;
using Telvatec.Syretia.CrossCutting.DataClasses;

namespace Telvatec.Syretia.Cad.Contract
{
    /// <summary>
    /// Runs commands on one document; holds the document and its renderer.
    /// </summary>
    public interface ICadCommandContext : IDisposable
    {
        IntPtr NativePtr { get; }

        ICadDocument CadDocument { get; }

        ICadDocumentRenderer CadDocumentRenderer { get; }

        /// <summary>
        /// Gets what the running command waits for.
        /// </summary>
        CommandModeFlags CommandMode { get; }

        /// <summary>
        /// Runs one command line, for example "ZOOMEXTENTS".
        /// </summary>
        CommandResult ExecuteCommand(string command);

        /// <summary>
        /// Answers a running command that waits for text.
        /// </summary>
        void InputString(string input);

        /// <summary>
        /// Answers a running command that waits for a point, given in screen coordinates.
        /// </summary>
        void SetPoint(int x, int y);

        void CancelCommand();

        void TrackCoordinates(int x, int y);

        Point3D ScreenToWorldCoordinates(int x, int y);

        System.Windows.Point WorldToScreenCoordinates(Point3D worldPoint);

        List<Tuple<string, int, string>> GetReplacedFonts();
    }
}
