// Stand-in for the Windows Script Host COM library (IWshRuntimeLibrary), which this machine does not
// have. Only the members the installer calls: Save writes the shortcut as a text file of its fields.
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        int WindowStyle { get; set; }
        string IconLocation { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    class WshShortcut : IWshShortcut
    {
        private readonly string fullName;

        public WshShortcut(string fullName)
        {
            this.fullName = fullName;
            WindowStyle = 1;
        }

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string WorkingDirectory { get; set; }
        public int WindowStyle { get; set; }
        public string IconLocation { get; set; }

        public void Save()
        {
            File.WriteAllLines(fullName, new[]
            {
                "TargetPath=" + TargetPath,
                "Arguments=" + Arguments,
                "WorkingDirectory=" + WorkingDirectory,
                "WindowStyle=" + WindowStyle,
                "IconLocation=" + IconLocation
            });
        }
    }
}
