/*
 * A Visual Studio add-in that adds region commands for C# and Visual Basic documents and keeps a
 * region explorer tool window current. The host calls OnConnection, which sets up the add-in's
 * components, and OnDisconnection, which removes them. QueryStatus reports when each command is
 * available, and Exec dispatches by full command name. The commands wrap the selection in a new
 * region, move it into an existing region chosen in a dialog, show the explorer, or open the setup
 * dialog. Window activation, finished commands and line edits all start one timer, whose tick
 * refreshes or clears the explorer once per burst of events. Exec records the document language in
 * a field that the region text builders read later.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

using Extensibility;
using EnvDTE;

namespace RegionsAddIn
{
	/// <summary>The object for implementing an Add-in.</summary>
    /// <seealso class='IDTExtensibility2' />
    [GuidAttribute("2E5041E5-C88A-47f0-89BD-AA718759ED4B"), ProgId("RegionsAddIn.Connect")]
	public partial class Connect : Extensibility.IDTExtensibility2, EnvDTE.IDTCommandTarget
	{
        private const string REGION_CSHARP_START = "#region";
		private const string REGION_CSHARP_END = "#endregion";
		private const string REGION_VB_START = "#Region";
		private const string REGION_VB_END = "#End Region";
		/// <summary>
		/// With "#region" and a name "Helpers" this yields "#region Helpers\r\n". With an empty
		/// name it yields "#endregion \r\n", including the trailing space.
		/// </summary>
		private const string FORMAT_REGION_CSHARP = "{0} {1}\r\n";
		/// <summary>
		/// The VB form puts spaces inside the quotes: "#Region" and "Helpers" give #Region "
		/// Helpers " followed by CRLF.
		/// </summary>
		private const string FORMAT_REGION_VB = "{0} \" {1} \"\r\n";
		private const string NAMESPACE_NAME = "RegionsAddIn";

		private const string VIEW_COMMAND_SHORT_NAME = "ViewExplorer";
		/// <summary>
		/// Full names such as "RegionsAddIn.Connect.ViewExplorer" are what QueryStatus and Exec
		/// compare commandName against.
		/// </summary>
		private const string VIEW_COMMAND_NAME = NAMESPACE_NAME + ".Connect." + VIEW_COMMAND_SHORT_NAME;

		private const string SETUP_COMMAND_SHORT_NAME = "SetupRegionsAddIn";
		private const string SETUP_COMMAND_NAME = NAMESPACE_NAME + ".Connect." + SETUP_COMMAND_SHORT_NAME;

		private const string ADD_NEW_COMMAND_SHORT_NAME = "AddToNew";
		private const string ADD_NEW_COMMAND_NAME = NAMESPACE_NAME + ".Connect." + ADD_NEW_COMMAND_SHORT_NAME;

		private const string ADD_EXISTING_COMMAND_SHORT_NAME = "AddToExisting";
		private const string ADD_EXISTING_COMMAND_NAME = NAMESPACE_NAME + ".Connect." + ADD_EXISTING_COMMAND_SHORT_NAME;
                
        /// <summary>
        /// Host automation root, set in OnConnection. Every document, selection and undo access
        /// goes through it.
        /// </summary>
        private EnvDTE._DTE applicationObject;
        private AddIn addInInstance;
		
        //our tool window and its datastore                   
        private Window windowExplorer = null;
        /// <summary>
        /// Host control for the explorer tool window.
        /// </summary>
        private VSUserControlHostLib.IVSUserControlHostCtl objControl;
                                                 
        /// <summary>
        /// The explorer control that the refresh and clear calls act on.
        /// </summary>
        private ExplorerControl regionExplorer = null;		

		//commands we implement
		private Command viewCommand;
		private Command setupCommand;
		private Command addNewCommand;
		private Command addExistingCommand;
		
		//event handling
		private WindowEvents windowEvents;
		private CommandEvents commandEvents;
		private TextEditorEvents textEditorEvents;
		/// <summary>
		/// Used as a debounce: event handlers only start it, and its tick handler does the actual
		/// explorer update.
		/// </summary>
		private System.Windows.Forms.Timer explorerUpdateTimer;

		//user preferences and state
		private UserPreferences userPreferences = null;
		/// <summary>
		/// Set by Exec only when the active document is C# or Basic. Otherwise it keeps its
		/// previous value, which is Unknown until the first such document.
		/// </summary>
		private ProgrammingLanguage language = ProgrammingLanguage.Unknown;

		#region Constructor
		public Connect()
		{
		}
		#endregion

		#region IDTExtensibility2 Members

		/// <summary>Implements the OnConnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being loaded.</summary>
		/// <param term='application'>Root object of the host application.</param>
		/// <param term='connectMode'>Describes how the Add-in is being loaded.</param>
		/// <param term='addInInst'>Object representing this Add-in.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
		{
            // The host and add-in references are stored on every connection, but components are
            // added only when loading at or after startup.
            applicationObject = (EnvDTE._DTE)application;
            addInInstance = (EnvDTE.AddIn)addInInst;
			if(connectMode == Extensibility.ext_ConnectMode.ext_cm_Startup ||
				connectMode == Extensibility.ext_ConnectMode.ext_cm_AfterStartup)
			{
				AddRegionAddInComponents();
			}
		}

		/// <summary>Implements the OnDisconnection method of the IDTExtensibility2 interface. Receives notification that the Add-in is being unloaded.</summary>
		/// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
		{
			// Components are removed only on host shutdown or when the user unloads the add-in.
			// Other disconnect modes leave them in place.
			if(disconnectMode == Extensibility.ext_DisconnectMode.ext_dm_HostShutdown ||
				disconnectMode == Extensibility.ext_DisconnectMode.ext_dm_UserClosed)
			{
				RemoveRegionAddInComponents();
			}
		}
		
		/// <summary>Implements the OnAddInsUpdate method of the IDTExtensibility2 interface. Receives notification when the collection of Add-ins has changed.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />		
		public void OnAddInsUpdate(ref System.Array custom)
		{
		}

		/// <summary>Implements the OnStartupComplete method of the IDTExtensibility2 interface. Receives notification that the host application has completed loading.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnStartupComplete(ref System.Array custom)
		{
		}

		/// <summary>Implements the OnBeginShutdown method of the IDTExtensibility2 interface. Receives notification that the host application is being unloaded.</summary>
		/// <param term='custom'>Array of parameters that are host application specific.</param>
		/// <seealso class='IDTExtensibility2' />
		public void OnBeginShutdown(ref System.Array custom)
		{
		}
		#endregion

		#region Command Methods		
		/// <summary>Implements the QueryStatus method of the IDTCommandTarget interface. This is called when the command's availability is updated.</summary>
		/// <param term='commandName'>The command to update.</param>
		/// <param term='neededText'>Text that is needed for the command.</param>
		/// <param term='status'>The state of the command in the user interface.</param>
		/// <param term='commandText'>Text requested by the neededText parameter.</param>
		/// <seealso class='Exec' />
		public void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText)
		{
			// Only plain status queries are answered. Queries asking for text leave status
			// unchanged, as do command names not listed here.
			if(neededText == vsCommandStatusTextWanted.vsCommandStatusTextWantedNone)
			{
				if(commandName == ADD_NEW_COMMAND_NAME || commandName == ADD_EXISTING_COMMAND_NAME)
				{
					// With no open document both add commands are hidden, which also keeps the
					// ActiveDocument calls below from running on null.
					if(this.applicationObject.ActiveDocument == null)
					{
						status = vsCommandStatus.vsCommandStatusUnsupported;
						return;
					}

					TextSelection selection = this.applicationObject.ActiveDocument.Selection as TextSelection; 
					string docLanguage;
					docLanguage = this.applicationObject.ActiveDocument.Language;

					// Adding to a region requires a non-empty text selection in a C# or VB
					// document.
					if(selection != null && selection.Text.Length > 0 && (docLanguage.Equals("CSharp") || docLanguage.Equals("Basic")) )
					{
						status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
					}
					else
					{
						status = vsCommandStatus.vsCommandStatusUnsupported;
					}
				}
				else if(commandName == VIEW_COMMAND_NAME)
				{
					status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
				}   
				else if(commandName == SETUP_COMMAND_NAME)
				{
					status = vsCommandStatus.vsCommandStatusEnabled | vsCommandStatus.vsCommandStatusSupported;
				}			
			}
		}

		/// <summary>Implements the Exec method of the IDTCommandTarget interface. This is called when the command is invoked.</summary>
		/// <param term='commandName'>The command to execute.</param>
		/// <param term='executeOption'>Describes how the command should be run.</param>
		/// <param term='varIn'>Parameters passed from the caller to the command handler.</param>
		/// <param term='varOut'>Parameters passed from the command handler to the caller.</param>
		/// <param term='handled'>Informs the caller if the command was handled or not.</param>
		/// <seealso class='Exec' />
		public void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled) 
		{
			// Starts false so any unrecognised name or execute option tells the host the command
			// was not handled.
			handled = false;
			if(executeOption == vsCommandExecOption.vsCommandExecOptionDoDefault)
			{
                if (applicationObject.ActiveDocument != null)
                {
                    // This check runs before the switch, so while a read-only document is active
                    // every command, including view and setup, stops here after the error box.
                    if (applicationObject.ActiveDocument.ReadOnly == true)
                    {
                        MessageBox.Show("Document is ReadOnly", NAMESPACE_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        handled = true;
                        return;
                    }
                    
                    // The language is refreshed before dispatch so the region text builders used
                    // by the add commands format for the current document.
                    if(applicationObject.ActiveDocument.Language.Equals("CSharp"))
					{
						language = ProgrammingLanguage.CSharp;
					}
					else if(applicationObject.ActiveDocument.Language.Equals("Basic"))
					{
						language = ProgrammingLanguage.VisualBasic;
					}
				}

				switch(commandName)
				{
					case ADD_NEW_COMMAND_NAME:
						// Formatting runs only when text was inserted, that is when the dialog
						// returned OK, and re-indents whatever the selection covers after the
						// inserts.
						bool reformat = AddToNew();
						handled = true;
						if(reformat)
						{                             
                            TextDocument textDoc = applicationObject.ActiveDocument.Object("TextDocument") as TextDocument; 
                            textDoc.Selection.SmartFormat();
                        }
						return;

					case ADD_EXISTING_COMMAND_NAME:
						bool reformatEx = AddToExisting();
						handled = true;
						if(reformatEx)
						{
							TextDocument textDoc = applicationObject.ActiveDocument.Object("TextDocument") as TextDocument;
							textDoc.Selection.SmartFormat();
                        }
						return;
					case VIEW_COMMAND_NAME:
						//ensure visible
						windowExplorer.Visible = true;

						if(applicationObject.ActiveDocument != null &&
							(applicationObject.ActiveDocument.Language.Equals("CSharp") ||
							applicationObject.ActiveDocument.Language.Equals("Basic")))
						{
							regionExplorer.Refresh(applicationObject.ActiveDocument);
						}

						handled = true;
						return;
					case SETUP_COMMAND_NAME:
						AddinSetup setupForm;
						// The dialog receives this add-in's preferences instance and saves into it
						// directly, so later commands use the new settings without reloading.
						setupForm = new AddinSetup(userPreferences);

						setupForm.ShowDialog();
						setupForm.Dispose();

						handled = true;
						return;
				}
			}
		}
		#endregion

		/// <summary>
		/// Like the other two event handlers, this only starts the debounce timer, and only while
		/// the explorer window is visible.
		/// </summary>
		private void windowEvents_WindowActivated(EnvDTE.Window gotFocus, EnvDTE.Window lostFocus)
		{
			//handle double activation on explorer window
			if(gotFocus.Caption == EXPLORER_CAPTION && gotFocus.Kind == "Tool")
			{
				return;
			}

			if(windowExplorer != null && windowExplorer.Visible == true)
			{
                // The first event in a burst starts the timer and later ones leave it running. The
                // tick handler then stops it and runs a single update.
                if (explorerUpdateTimer.Enabled == false)
                {
                    explorerUpdateTimer.Start();
                }
			}
		}

		private void commandEvents_AfterExecute(string Guid, int ID, object CustomIn, object CustomOut)
		{
		    if(windowExplorer != null && windowExplorer.Visible == true)
			{
                if (explorerUpdateTimer.Enabled == false)
                {
                    explorerUpdateTimer.Start();
                }
			}
		}

		private void textEditorEvents_LineChanged(EnvDTE.TextPoint StartPoint, EnvDTE.TextPoint EndPoint, int Hint)
		{
			if(windowExplorer != null && windowExplorer.Visible == true)
			{
                if (explorerUpdateTimer.Enabled == false)
                {
                    explorerUpdateTimer.Start();
                }
			}
		}

		/// <summary>
		/// Pre-fills the region name from the selection when enabled, asks for the final name, and
		/// performs the insertion only on OK. The return value tells Exec whether to reformat.
		/// </summary>
		private bool AddToNew()
		{
			bool reformat = false;
			string regionName = String.Empty;

			if(userPreferences.ExtractName == true)
			{
				regionName = RegionParser.MakeName(language, GetSelectionText(), userPreferences.ExtractArgs);
			}

			NewRegionDialog newRegionDlg = new NewRegionDialog(regionName);
			if(newRegionDlg.ShowDialog() == DialogResult.OK)
			{				
				bool myUndo = false;
				// An undo context is opened only if none is open already. The whole insertion then
				// undoes as one step, and an enclosing caller's context is left for that caller to
				// close.
				if(!applicationObject.UndoContext.IsOpen)
				{
					myUndo = true;
					applicationObject.UndoContext.Open("AddToNewRegion", false);
				}
				
				AddToNew(newRegionDlg.RegionName);
				reformat = true;

				if(myUndo == true)
				{
					applicationObject.UndoContext.Close();
				}
			}
			newRegionDlg.Dispose();

			return reformat;
		}

        /// <summary>
        /// Wraps the current selection in region start and end lines and pads the blank lines to
        /// match the preferences. The inserts at the start put the blank lines first, outermost,
        /// then the start line, then the blank lines before the text. The inserts at the end mirror
        /// that order below the text. The selection grows with each insert and ends up covering the
        /// whole block.
        /// </summary>
        private void AddToNew(string name)
        {
            TextDocument textDoc = applicationObject.ActiveDocument.Object("TextDocument") as TextDocument;

			//handle cases where lines were already inserted
			int topInsert = 0;
			// Counts how many blank lines above the selection are missing. With LinesBeforeRegion
			// 2, a non-blank line directly above gives topInsert 2. One blank line and then text
			// gives topInsert 1, and two blank lines give 0.
			EditPoint lineUpPoint = textDoc.Selection.TopPoint.CreateEditPoint();
			int i;
            for (i = 0; i < userPreferences.LinesBeforeRegion; i++)
			{
                lineUpPoint.LineUp();
                if (lineUpPoint.GetLines(lineUpPoint.Line, lineUpPoint.Line + 1).Trim().Length > 0)
                {
                    topInsert = userPreferences.LinesBeforeRegion - i;
                    break;
                }
			}

			int bottomInsert = 0;
			// Unlike the upward scan, this checks the current line before moving, so the line
			// holding the selection's bottom point counts first. With LinesAfterRegion 2 and a
			// non-blank line there, bottomInsert is 2.
			EditPoint lineDownPoint = textDoc.Selection.BottomPoint.CreateEditPoint();
            for (int j = 0; j < userPreferences.LinesAfterRegion; j++)
			{
                if (lineDownPoint.GetLines(lineDownPoint.Line, lineDownPoint.Line + 1).Trim().Length > 0)
                {
                    bottomInsert = userPreferences.LinesAfterRegion - j;
                    break;
                }
                lineDownPoint.LineDown();
            }

			//Now insert our new text; each insert grows the selection, so the missing lines are counted once
            int linesBeforeText = userPreferences.LinesBeforeText - crlfsAroundSelection(textDoc.Selection.Text, true);
            // If the selection already starts with more CRLFs than LinesBeforeText, the count is
            // negative and nothing is inserted.
            for (int j = 0; j < linesBeforeText; j++)
            {
                textDoc.Selection.Insert("\r\n", (int)vsInsertFlags.vsInsertFlagsInsertAtStart);
            }

			// A newline is prepended when the selection starts mid-line, so the region keyword
			// begins its own line.
			textDoc.Selection.Insert(MakeRegionStartText(name, !textDoc.Selection.TopPoint.AtStartOfLine), (int)vsInsertFlags.vsInsertFlagsInsertAtStart);

			// Inserted after the start line, these land above it, which separates the region from
			// the preceding code.
			for (i = 0; i < topInsert; i++)
			{
				textDoc.Selection.Insert("\r\n", (int)vsInsertFlags.vsInsertFlagsInsertAtStart);
			}

			// In end mode the count covers only blank lines after the text's final line break, so
			// a selection ending in a single CRLF counts as 0.
			int linesAfterText = userPreferences.LinesAfterText - crlfsAroundSelection(textDoc.Selection.Text, false);
			for (int j = 0; j < linesAfterText; j++)
            {
                textDoc.Selection.Insert("\r\n", (int)vsInsertFlags.vsInsertFlagsInsertAtEnd);
            }

			// A selection that does not end in CRLF gets one first, so the end keyword starts on
			// its own line.
			textDoc.Selection.Insert(MakeRegionEndText(name, !textDoc.Selection.Text.EndsWith("\r\n")), (int)vsInsertFlags.vsInsertFlagsInsertAtEnd);

			for (i = 0; i < bottomInsert; i++)
			{
				textDoc.Selection.Insert("\r\n", (int)vsInsertFlags.vsInsertFlagsInsertAtEnd);
			}
        }

		/// <summary>
		/// Lets the user pick a target region and moves the selection into it. If a region name is
		/// set, the selection is first wrapped in a new named region. The text is then added to the
		/// target through the dialog's region tree and cut from its original place.
		/// </summary>
		private bool AddToExisting()
		{
			bool reformat = false;
            TextSelection selection = applicationObject.ActiveDocument.Selection as TextSelection;
			// Edit points taken before the dialog opens keep the original selection bounds, which
			// are needed after AddToNew has grown the selection.
			EditPoint selectionTopPoint = selection.TopPoint.CreateEditPoint();
			EditPoint selectionBottomPoint = selection.BottomPoint.CreateEditPoint();
			
			RegionsDialog selectedRegion = new RegionsDialog(applicationObject.ActiveDocument, 
				selection.TopPoint.Line, selection.BottomPoint.Line, selection.BottomPoint.AtStartOfLine);
            
            if (userPreferences.ExtractName == true)
            {
                selectedRegion.RegionName = RegionParser.MakeName(language, GetSelectionText(), userPreferences.ExtractArgs);
            }

            selectedRegion.RegionTree.UserPreferences = userPreferences;

            if (selectedRegion.ShowDialog() == DialogResult.OK)
			{
				bool myUndo = false;
				if(!applicationObject.UndoContext.IsOpen)
				{
					myUndo = true;
					applicationObject.UndoContext.Open("AddToExistingRegion", false);
				}
                
                if (selectedRegion.TargetRegion != null)
				{
					int selectionExtraBottom = 0;

					// A non-empty name, whether extracted or entered in the dialog, means the
					// moved text becomes its own nested region.
					if(selectedRegion.RegionName.Length > 0)
					{
						int linesAdded = 0;

						// Set only when the target region ends below the selection. It holds the
						// original selection's line span so the growth caused by wrapping can be
						// measured.
						if(selectedRegion.TargetRegion.EndLine > selectionBottomPoint.Line)
						{
							linesAdded = selectionBottomPoint.Line - selectionTopPoint.Line;
						}

                        AddToNew(selectedRegion.RegionName);

						//explicitly move selection to end and redo tags						
						if(linesAdded > 0)
						{
                            selection = applicationObject.ActiveDocument.Selection as TextSelection;
							if((selection.BottomLine - selection.TopLine) > linesAdded)
							{
								selectionExtraBottom = (selection.BottomLine - selection.TopLine) - linesAdded;
							}
						}
					}

					selectedRegion.RegionTree.AddTextToRegion(selectedRegion.TargetRegion, GetSelectionText(), selectionExtraBottom);

					selection = applicationObject.ActiveDocument.Selection as TextSelection;
                    // Once the text has been added to the target, the cut removes it from its
                    // original place (and puts it on the clipboard).
                    selection.Cut();
				}
				// Set on every OK, even when no target region was chosen, so Exec still reformats
				// the selection.
				reformat = true;

				if(myUndo == true)
				{
					applicationObject.UndoContext.Close();
				}
            }
            
            selectedRegion.Dispose();
            return reformat;
		}

		/// <summary>
		/// Returns an empty string when the active document's selection is not a TextSelection. It
		/// assumes an active document exists.
		/// </summary>
		private string GetSelectionText()
		{
			string selectionText = String.Empty;
            
            TextSelection selection = applicationObject.ActiveDocument.Selection as TextSelection;
			if(selection != null)
			{
				selectionText = selection.Text;
			}

			return selectionText;
		}

        /// <summary>
        /// In start mode it counts every leading CRLF: "\r\n\r\nx" gives 2. In end mode it counts
        /// only CRLFs beyond the last one: "x\r\n\r\n\r\n" gives 2 and "x\r\n" gives 0. An empty
        /// string gives 0 in either mode.
        /// </summary>
        public static int crlfsAroundSelection(string text, bool atStart)
        {
            int count = 0;

            if (atStart)
            {
                while (text.StartsWith("\r\n"))
                {
                    count++;
                    text = text.Substring(2);
                }
            }
            else
            {
                while (text.EndsWith("\r\n\r\n"))
                {
                    count++;
                    text = text.Substring(0, text.Length - 2);
                }
            }

            return count;
        }

		/// <summary>
		/// Example: C# with name "Helpers" and addReturnBefore true gives "\r\n#region
		/// Helpers\r\n". When language is Unknown, only the optional newline is returned.
		/// </summary>
		private string MakeRegionStartText(string name, bool addReturnBefore)
		{
			StringBuilder regionText = new StringBuilder();
			if (addReturnBefore == true)
			{
				regionText.Append("\r\n");
			}
 
			if(language == ProgrammingLanguage.CSharp)
			{                                                                             
                regionText.AppendFormat(FORMAT_REGION_CSHARP, REGION_CSHARP_START, name);
            }
            else if (language == ProgrammingLanguage.VisualBasic)
            {
                regionText.AppendFormat(FORMAT_REGION_VB, REGION_VB_START, name);
            }

			return regionText.ToString();
        }

		/// <summary>
		/// The VB end line never carries the name. The C# one carries it only when
		/// AddNameToEndRegion is set and otherwise gets an empty name, as in "#endregion \r\n".
		/// </summary>
		private string MakeRegionEndText(string name, bool addReturnBefore)
		{
			StringBuilder regionText = new StringBuilder();
            if (addReturnBefore == true)
            {
                regionText.Append("\r\n");
            }

            if (language == ProgrammingLanguage.CSharp)
			{                               
                if (userPreferences.AddNameToEndRegion)
                {
                    regionText.AppendFormat(FORMAT_REGION_CSHARP, REGION_CSHARP_END, name);
                }
                else
                {
                    regionText.AppendFormat(FORMAT_REGION_CSHARP, REGION_CSHARP_END, String.Empty);
                }
            }
            else if (language == ProgrammingLanguage.VisualBasic)
            {
                regionText.AppendFormat("{0}\r\n", REGION_VB_END);
            }

			return regionText.ToString();
        }

        private void UpdateExplorerControl()
        {
            // The explorer is cleared unless the main window caption ends in ".cs" or ".vb",
            // optionally followed by "*".
            if (!System.Text.RegularExpressions.Regex.IsMatch(applicationObject.MainWindow.Caption, @"\.cs\*?$|\.vb\*?$"))
			{
                regionExplorer.Clear();
            }
            else if (applicationObject.ActiveWindow.Object != null && applicationObject.ActiveWindow.Object.GetType().ToString() == "Microsoft.VisualStudio.Designer.Host.DesignerHost")
            {
                regionExplorer.Clear();
            }
            else
            {
                Document selectedDoc = applicationObject.ActiveDocument;
                if (selectedDoc == null)
				{
                    // Returning here leaves the explorer's existing contents untouched instead of
                    // clearing them.
                    return; //drag/drop into a project fires a project change - don't do anything
                }

                // Documents without a code model are cleared. Only C# or Basic documents that have
                // one are parsed into the explorer.
                if (selectedDoc.ProjectItem.FileCodeModel == null)
                {
                    regionExplorer.Clear();
                }
                else if (selectedDoc.Language == "CSharp" || selectedDoc.Language == "Basic")
                {
                    regionExplorer.Refresh(selectedDoc);
                }
                else
                {
                    regionExplorer.Clear();
                }
            }
        }

		private void explorerUpdateTimer_Tick(object sender, System.EventArgs e)
		{
			// Stopping first makes each burst of events produce exactly one update. The next event
			// after this starts the timer again.
			explorerUpdateTimer.Stop();
			UpdateExplorerControl();
		}
	}
}
