// Working replacement of the Windows API Code Pack shell objects: a file-system path and
// whether it is a folder. Only the members MoviePoster calls.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject
    {
        internal ShellObject(string parsingName)
        {
            ParsingName = parsingName;
        }

        public string ParsingName { get; private set; }
    }

    public class ShellContainer : ShellObject
    {
        internal ShellContainer(string parsingName) : base(parsingName)
        {
        }
    }
}
