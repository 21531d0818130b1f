// Stand-in for StandaloneFileBrowser's native dialog, not the library itself: prints the title and
// folder and reads one path from standard input; an empty line is a cancel.
using System;

namespace SFB
{
    public class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            Console.WriteLine($"{title} in {directory} (*.{extension}): type a path, or an empty line to cancel");
            string path = Console.ReadLine();
            return string.IsNullOrEmpty(path) ? new string[0] : new[] { path };
        }
    }
}
