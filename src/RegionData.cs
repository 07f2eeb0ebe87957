/*
 * Plain value type holding a name together with its start and end line numbers.
 */
using System.Windows.Forms;
using Extensibility;
using EnvDTE;
using Office = Microsoft.VisualStudio.CommandBars;

namespace RegionsAddIn
{
    public struct RegionData
    {
        public string Name;
        public int StartLine;
        public int EndLine;
    }
}
