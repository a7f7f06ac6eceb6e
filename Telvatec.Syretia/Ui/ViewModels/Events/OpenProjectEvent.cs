/*
 * Event payload with a project file name and a ClearSourcePath flag that defaults to false;
 * neither is validated.
 */
namespace Telvatec.Syretia.Ui.ViewModels.Events
{
    public class OpenProjectEvent
    {
        public OpenProjectEvent(string filename, bool clearSourcePath=false)
        {
            ProjectFilename = filename;
            ClearSourcePath = clearSourcePath;
        }

        public string ProjectFilename { get; set; }

        public bool ClearSourcePath { get; set; }
    }

}
