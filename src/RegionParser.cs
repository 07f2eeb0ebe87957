namespace RegionsAddIn
{
	using System;
	using System.Text;
	using System.Text.RegularExpressions;

	/// <summary>
	/// Manage region hierarchy
	/// </summary>
	public sealed class RegionParser
	{
		#region Class data

		private static readonly string ARGUMENTS_REGEX_CSHARP =
			@"\s*(?<modifier>ref |out )?\s*(?<type>(\w+\.)*\w+(\s*\[\s*\])?)\s+(?<name>\w+)\s*";

		private static readonly string ARGUMENTS_REGEX_VB =
			@"\s*(?<modifier>(Optional\s+)?(ByVal |ByRef ))?\s*(ParamArray\s+)?" +
			@"\s*(?<name>\w+)\s*(As\s+(?<type>(\w+\.)*(\w+)(\s*\(\s*\))?)?\s*)?\s*";

		private static Regex _arglistRegExCSharp = new Regex(ARGUMENTS_REGEX_CSHARP, RegexOptions.IgnoreCase);
		private static Regex _arglistRegExVB = new Regex(ARGUMENTS_REGEX_VB, RegexOptions.IgnoreCase);

		private static readonly string NAME_REGEX_CSHARP = 
			@"\s*(new\s+)?(public|protected|internal|protected internal|private)(\s+static)?" +
			@"\s+(abstract|virtual|override)?(\s+sealed)?(\s*(\w+\.)*\w+(\[\s*\])?)?\s+(?<name>\w+)" +
			@"(\s*\(\s*(?<arglist>.*?)\s*\))?\s*[;\{]";

		private static readonly string NAME_REGEX_VB =
			@"\s+(Sub|Function|Property)\s+(?<name>\w+)" +
			@"(\s*\(\s*(?<arglist>.*?(\(\s*\)\s*)*\s*\)))?\s+";

		private static Regex _nameRegExCSharp = new Regex(NAME_REGEX_CSHARP, RegexOptions.IgnoreCase);
		private static Regex _nameRegExVB = new Regex(NAME_REGEX_VB, RegexOptions.IgnoreCase);

		private const string REGION_NAME_REGEX = @"^\s*#\s*region\s+""?(?<name>.+?)""?$";
		private const string REGION_START_REGEX = @"^\s*#\s*region";
		private const string REGION_END_REGEX = @"^\s*#\s*end[\s]*region";

		private static Regex _regionNameRegEx = new Regex(REGION_NAME_REGEX, RegexOptions.IgnoreCase);
		private static Regex _startRegEx = new Regex(REGION_START_REGEX, RegexOptions.IgnoreCase);
		private static Regex _endRegEx = new Regex(REGION_END_REGEX, RegexOptions.IgnoreCase);
		#endregion

		#region Class methods

		/// <summary>
		/// Class constructor
		/// </summary>
		private RegionParser()
		{
		}
		
		/// <summary>
		/// Return the matched region name
		/// </summary>
		/// <param name="line">Region start line</param>
		/// <returns>Region name</returns>
		public static string GetRegionName(string line)
		{
			string regionName = string.Empty;

			Match match = _regionNameRegEx.Match(line);
			if (match.Success)
				regionName = match.Groups["name"].Value;

			return regionName;
		}

		/// <summary>
		/// Check if a line defines the end of a region
		/// </summary>
		/// <param name="line">Input line</param>
		/// <returns>True if region end found</returns>
		public static bool IsRegionEnd(string line)
		{
			return _endRegEx.Match(line).Success;
		}

		/// <summary>
		/// Check if a line defines the start of a region
		/// </summary>
		/// <param name="line">Input line</param>
		/// <returns>True if region start found</returns>
		public static bool IsRegionStart(string line)
		{
			return _startRegEx.Match(line).Success;
		}

		/// <summary>
		/// Make an expanded name from the input text
		/// </summary>
		/// <param name="language">Current document language</param>
		/// <param name="text">Full text to look in</param>
		/// <param name="addArgumentTypes">
		/// true = add argument types, false = don't</param>
		/// <returns>
		/// Expanded name </returns>
		public static string MakeName(ProgrammingLanguage language, string text, bool addArgumentTypes)
		{
			string result = string.Empty;
			if (0 < text.Length)
			{
				// Find a matching name
				Match nameMatch = FindName(language, text);
				if ((null != nameMatch) && (nameMatch.Success))
				{
					// Start with the name
					string name = nameMatch.Groups["name"].Value;
					StringBuilder builder = new StringBuilder(name);

					// Add types if specified
					if (addArgumentTypes)
					{
						string arguments = nameMatch.Groups["arglist"].Value;
						if (0 < arguments.Length)
							builder.AppendFormat("( {0} )", MakeTypeList(language, arguments));
					}

					result = builder.ToString();
				}
			}

			return result;
		}

		/// <summary>
		/// Find argument type information in the given text
		/// </summary>
		/// <param name="language">Programmimg language</param>
		/// <param name="text">Argument string</param>
		/// <returns>Regex match object</returns>
		private static Match FindArgInfo(ProgrammingLanguage language, string text)
		{
			Match result = null;
			if (ProgrammingLanguage.CSharp == language)
				result = _arglistRegExCSharp.Match(text);
			else if (ProgrammingLanguage.VisualBasic == language)
				result = _arglistRegExVB.Match(text);

			return result;
		}

		/// <summary>
		/// Find name information in the given text
		/// </summary>
		/// <param name="language">Programmimg language</param>
		/// <param name="text">Target string</param>
		/// <returns>Regex match object</returns>
		private static Match FindName(ProgrammingLanguage language, string text)
		{
			Match result = null;
			if (ProgrammingLanguage.CSharp == language)
				result = _nameRegExCSharp.Match(text);
			else if (ProgrammingLanguage.VisualBasic == language)
				result = _nameRegExVB.Match(text);

			return result;
		}

		/// <summary>
		/// Make a type list from the input argument list
		/// </summary>
		/// <param name="language">Programmimg language</param>
		/// <param name="argumentList">Argument list</param>
		/// <returns>Modified string containing name and type</returns>
		private static string MakeTypeList(ProgrammingLanguage language, string argumentList)
		{
			StringBuilder result = new StringBuilder();

			string[] arguments = argumentList.Split(',');
			for (int index = 0; index <arguments.Length; ++index)
			{
				// Comma separate arguments
				if (0 != index)
					result.Append(", ");

				// Name and type
				Match match = FindArgInfo(language, arguments[index]);
				if (match.Success)
				{
					result.Append(match.Groups["modifier"].Value);
					if (ProgrammingLanguage.VisualBasic == language)
					{
						string type = match.Groups["type"].Value;
						if (0 == type.Length)
							result.Append("Object");
						else
							result.Append(match.Groups["type"].Value);
					}
					else
                    {
						result.Append(match.Groups["type"].Value);
                    }
				}
			}

			return result.ToString();
		}
		#endregion
	}
}
