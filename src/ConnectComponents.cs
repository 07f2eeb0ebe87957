/*
 * Registers four named commands on the code window, View and Tools bars. Creates a tool window
 * that hosts ExplorerControl and gives it the preferences and the application object. Hooks window
 * activation, command execution and line change events, and builds a 300 ms timer.
 * RemoveRegionAddInComponents reverses each step. Both methods work on the same class fields, so
 * the add method must run before the remove method, which dereferences all of them.
 */
using System;
using System.Reflection;
using Microsoft.VisualStudio.CommandBars;
using EnvDTE;

namespace RegionsAddIn
{
	/// <summary>Adds to Visual Studio, and removes again, what the add-in offers.</summary>
	public partial class Connect
	{
		private const string EXPLORER_CAPTION = "Region Explorer";
		private const string EXPLORER_GUID = "{5B0F4E53-3C1D-4C52-9E0B-7A2D8E4C6F11}";
		private const string HOST_CONTROL_PROGID = "VSUserControlHost.VSUserControlHostCtl";

		/// <summary>
		/// Loads the preferences, adds the four commands to their menus, creates the hidden Region
		/// Explorer window and hooks the events that refresh it.
		/// </summary>
		private void AddRegionAddInComponents()
		{
			userPreferences = new UserPreferences();

			object[] contextGUIDs = new object[] { };
			// The two flags are distinct bits, so their sum equals their OR, and the commands are
			// reported as supported and enabled.
			int disabledFlags = (int)vsCommandStatus.vsCommandStatusSupported + (int)vsCommandStatus.vsCommandStatusEnabled;
			Commands commands = applicationObject.Commands;
			addNewCommand = commands.AddNamedCommand(addInInstance, ADD_NEW_COMMAND_SHORT_NAME, "Add To New Region",
				"Adds the selection to a new region", true, 0, ref contextGUIDs, disabledFlags);
			addExistingCommand = commands.AddNamedCommand(addInInstance, ADD_EXISTING_COMMAND_SHORT_NAME, "Add To Existing Region",
				"Moves the selection into an existing region", true, 0, ref contextGUIDs, disabledFlags);
			viewCommand = commands.AddNamedCommand(addInInstance, VIEW_COMMAND_SHORT_NAME, "View Region Explorer",
				"Shows the regions of the active document", true, 0, ref contextGUIDs, disabledFlags);
			setupCommand = commands.AddNamedCommand(addInInstance, SETUP_COMMAND_SHORT_NAME, "Setup",
				"Sets the Regions AddIn preferences", true, 0, ref contextGUIDs, disabledFlags);

			CommandBars commandBars = (CommandBars)applicationObject.CommandBars;
			// Positions are 1-based, so Add To New Region comes first on the code window menu and
			// Add To Existing Region second.
			addNewCommand.AddControl(commandBars["Code Window"], 1);
			addExistingCommand.AddControl(commandBars["Code Window"], 2);
			viewCommand.AddControl(commandBars["View"], 1);
			setupCommand.AddControl(commandBars["Tools"], 1);

			object obj = null;
			windowExplorer = applicationObject.Windows.CreateToolWindow(addInInstance, HOST_CONTROL_PROGID, EXPLORER_CAPTION, EXPLORER_GUID, ref obj);
			objControl = (VSUserControlHostLib.IVSUserControlHostCtl)obj;
			// Creates RegionsAddIn.ExplorerControl from the assembly file this code runs from; the
			// cast holds only if that class is or derives from ExplorerControl.
			regionExplorer = (ExplorerControl)objControl.HostUserControl(Assembly.GetExecutingAssembly().Location, "RegionsAddIn.ExplorerControl");
			regionExplorer.UserPreferences = userPreferences;
			regionExplorer.RegionTree.ApplicationObject = applicationObject;

			// The event objects are kept in fields because an EnvDTE event object held only by a
			// local can be collected and then stops calling its handlers. The null filters mean
			// all windows, all commands and all documents.
			windowEvents = applicationObject.Events.get_WindowEvents(null);
			windowEvents.WindowActivated += new _dispWindowEvents_WindowActivatedEventHandler(windowEvents_WindowActivated);
			commandEvents = applicationObject.Events.get_CommandEvents(null, 0);
			commandEvents.AfterExecute += new _dispCommandEvents_AfterExecuteEventHandler(commandEvents_AfterExecute);
			textEditorEvents = applicationObject.Events.get_TextEditorEvents(null);
			textEditorEvents.LineChanged += new _dispTextEditorEvents_LineChangedEventHandler(textEditorEvents_LineChanged);

			// A Windows Forms timer is created stopped; Tick fires every 300 ms on the UI thread
			// only after Start or Enabled.
			explorerUpdateTimer = new System.Windows.Forms.Timer();
			explorerUpdateTimer.Interval = 300;
			explorerUpdateTimer.Tick += new EventHandler(explorerUpdateTimer_Tick);
		}

		/// <summary>
		/// Undoes AddRegionAddInComponents: unhooks the events, drops the timer, deletes the commands
		/// and closes the Region Explorer window.
		/// </summary>
		private void RemoveRegionAddInComponents()
		{
			// A new delegate for the same method and target compares equal, so -= removes the
			// handler added earlier.
			windowEvents.WindowActivated -= new _dispWindowEvents_WindowActivatedEventHandler(windowEvents_WindowActivated);
			commandEvents.AfterExecute -= new _dispCommandEvents_AfterExecuteEventHandler(commandEvents_AfterExecute);
			textEditorEvents.LineChanged -= new _dispTextEditorEvents_LineChangedEventHandler(textEditorEvents_LineChanged);

			explorerUpdateTimer.Stop();
			explorerUpdateTimer.Dispose();

			addNewCommand.Delete();
			addExistingCommand.Delete();
			viewCommand.Delete();
			setupCommand.Delete();

			windowExplorer.Close(vsSaveChanges.vsSaveChangesNo);
		}
	}
}
