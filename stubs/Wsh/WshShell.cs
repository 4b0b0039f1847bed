// Stand-in for the Windows Script Host's shell object (IWshRuntimeLibrary), which does not
// exist here: CreateShortcut gives a shortcut whose Save writes target, arguments and working
// folder into the file as lines "Name=Value".
using System.IO;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string TargetPath { get; set; }
        string Arguments { get; set; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShell
    {
        public object CreateShortcut(string pathLink)
        {
            return new WshShortcut(pathLink);
        }

        private class WshShortcut : IWshShortcut
        {
            public WshShortcut(string fullName)
            {
                FullName = Path.GetFullPath(fullName);
            }

            public string FullName { get; private set; }
            public string TargetPath { get; set; }
            public string Arguments { get; set; }
            public string WorkingDirectory { get; set; }

            public void Save()
            {
                File.WriteAllLines(FullName, new string[] { "TargetPath=" + TargetPath, "Arguments=" + Arguments, "WorkingDirectory=" + WorkingDirectory });
            }
        }
    }
}
