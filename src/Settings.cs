/*
 * Keeps an XML document of named values in memory, each at /Settings/section/value with its text
 * as the value and a type attribute on entries it creates. Reads never throw on missing or badly
 * formatted values and fall back to the given default. Writes only change the in-memory document
 * until Save writes it back to the path given at construction.
 */
using System;
using System.Xml;

namespace RegionsAddIn
{
	/// <summary>
	///     Stores and retrieves settings to/from file
	/// </summary>
	public class Settings
	{
		private XmlDocument _document;
		private string _path;

		public Settings(string filePath)
		{
			_document = new XmlDocument();
			// Stops Load from resolving external references such as DTDs.
			_document.XmlResolver = null;

			try
			{
				_document.Load(filePath);
			}
			catch
			{
				// Any load failure, such as a missing file or invalid XML, starts an empty
				// document with a Settings root, so every read returns its default.
				XmlElement root = _document.CreateElement("Settings");
				_document.AppendChild(root);
			}

			_path = filePath;
		}

		public void Save()
		{
			_document.Save(_path);
		}

		/// <summary>
		///     Writes a setting to the settings file
		/// </summary>
		/// <param name="sectionName"></param>
		/// <param name="valueName"></param>
		/// <param name="value"></param>
		public void WriteInt(string sectionName, string valueName, int value)
		{
			Write(sectionName, valueName, value.ToString(), "System.Int32");
		}

		public void WriteString(string sectionName, string valueName, string value)
		{
			Write(sectionName, valueName, value, "System.String");
		}

		public void WriteBool(string sectionName, string valueName, bool value)
		{
			Write(sectionName, valueName, value.ToString(), "System.Boolean");
		}

		/// <summary>
		/// An existing node only gets new text and keeps its type attribute. Otherwise, starting at
		/// the root, each name from index 2 of the split path is looked up as a child of the
		/// current element, reused if present and created if not; only a newly created last element
		/// gets the type and value. Errors, such as names that are not valid XML or XPath, are
		/// reported in a message box rather than thrown.
		/// </summary>
		private void Write(string sectionName, string valueName, string value, string type)
		{
			try
			{
				// Select Value in file
				XmlElement root = _document.DocumentElement;
				string xPath = getXPath(sectionName, valueName);
				XmlNode node = root.SelectSingleNode(xPath);

				if (node != null)
				{
					node.InnerText = value;
				}
				else
				{
					string[] path = xPath.Split('/');
					XmlElement element = root;

					// Create each level of xml element if it doesn't already exist
					for (int i = 2; i < path.Length; i++)
					{
						node = element.SelectSingleNode(path[i]);

						if (node == null)
						{
							XmlElement newElement = _document.CreateElement(path[i]);
							element.AppendChild(newElement);
							element = newElement;

							if (i == path.Length - 1)
							{
								XmlAttribute typeAttribute = _document.CreateAttribute("type");
								typeAttribute.Value = type;
								element.Attributes.SetNamedItem(typeAttribute);

								element.InnerText = value;
							}
						}
						else
						{
							element = (XmlElement)node;
						}
					}
				}
			}
			catch
			{
				System.Windows.Forms.MessageBox.Show("Error saving settings. You should check the validity of the settings file: " + _path);
			}
		}

		/// <summary>
		///     Gets the value of a stored setting
		/// </summary>
		/// <param name="sectionName"></param>
		/// <param name="valueName"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public int ReadInt(string sectionName, string valueName, int defaultValue)
		{
			// Returns the default when the entry is missing or its text is not a whole number
			// within int range, for example "abc" or an empty element; "3" gives 3.
			int value = defaultValue;
			XmlElement root = _document.DocumentElement;
			XmlNode node = root.SelectSingleNode(getXPath(sectionName, valueName));

			if (node != null)
			{
				string text = node.InnerText;

				try
				{
					value = System.Convert.ToInt32(text);
				}
				catch
				{
					;
					// Error parsing integer - just return default
				}
			}

			return value;
		}

		public string ReadString(string sectionName, string valueName, string defaultValue)
		{
			string value = defaultValue;
			XmlElement root = _document.DocumentElement;
			XmlNode node = root.SelectSingleNode(getXPath(sectionName, valueName));

			if (node != null)
			{
				// An empty element returns an empty string, not the default.
				value = node.InnerText;
			}

			return value;
		}

		public bool ReadBool(string sectionName, string valueName, bool defaultValue)
		{
			bool value = defaultValue;
			XmlElement root = _document.DocumentElement;
			XmlNode node = root.SelectSingleNode(getXPath(sectionName, valueName));

			if (node != null)
			{
				try
				{
					// Accepts "True" or "False" in any letter case, which is what WriteBool
					// stores; text such as "1" falls back to the default.
					value = System.Convert.ToBoolean(node.InnerText);
				}
				catch
				{
					;
					// Error parsing boolean - just return default
				}
			}

			return value;
		}

		private string getXPath(string sectionName, string valueName)
		{
			// Example: ("CreateRegion", "LineBeforeRegion") gives
			// "/Settings/CreateRegion/LineBeforeRegion".
			return "/Settings/" + sectionName + "/" + valueName;
		}
	}
}
