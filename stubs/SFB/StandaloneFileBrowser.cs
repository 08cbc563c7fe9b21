// Stand-in for SFB (Standalone File Browser): file dialogs answered by the player's `files` command.
using System.Collections.Generic;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        // Host side: each dialog takes the next answer; with none queued the dialog counts as cancelled.
        public static Queue<string[]> Answers { get; } = new Queue<string[]>();

        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
        {
            return Open(multiselect);
        }

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            return Open(multiselect);
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            string[] answer = Next();
            return answer.Length > 0 ? answer[0] : "";
        }

        private static string[] Open(bool multiselect)
        {
            string[] answer = Next();
            return multiselect || answer.Length <= 1 ? answer : new[] { answer[0] };
        }

        private static string[] Next()
        {
            return Answers.Count > 0 ? Answers.Dequeue() ?? new string[0] : new string[0];
        }
    }
}
