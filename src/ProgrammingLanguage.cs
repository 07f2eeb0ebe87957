/*
 * Lists the languages distinguished, with Unknown as the enum's default value.
 */
using EnvDTE;
using areas = System.Collections.Generic;

namespace RegionsAddIn
{
    public enum ProgrammingLanguage{ Unknown, CSharp, VisualBasic}
}
