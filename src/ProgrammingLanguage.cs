/*
 * Lists the languages distinguished, with Unknown as the enum's default value.
 */
using EnvDTE;

namespace RegionsAddIn
{
    public enum ProgrammingLanguage{ Unknown, CSharp, VisualBasic}
}
