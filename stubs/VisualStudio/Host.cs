/*
 * Part of the stand-in for Visual Studio, which cannot run here: the host program that plays
 * Visual Studio's part for the add-in and no more.
 *   RegionsHost FILE COMMAND [FIRST LAST]
 * opens FILE as the active document with lines FIRST to LAST selected, loads the add-in as Visual
 * Studio does, runs the command (AddToNew, AddToExisting, ViewExplorer or SetupRegionsAddIn) while
 * any of its windows is open, then writes the text back to FILE and prints the selection and the
 * status bar.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EnvDTE;
using Extensibility;

namespace RegionsHost
{
	/// <summary>
	/// Loads the add-in into the stand-in and runs its commands.
	/// </summary>
	public class Host
	{
		private const string ADDIN_PROGID = "RegionsAddIn.Connect";
		private const string COMMAND_GUID = "{1E58696E-C90F-11D2-AAB2-00C04F688DDE}";

		private RegionsAddIn.Connect _addIn;

		public Host(string path, int first, int last)
		{
			Studio = new Studio(new StudioDocument(path, first, last));
		}

		public Studio Studio { get; private set; }

		/// <summary>
		/// Creates the add-in and connects it as Visual Studio does when it loads an add-in after
		/// start-up.
		/// </summary>
		public void Connect()
		{
			_addIn = new RegionsAddIn.Connect();
			Array custom = new object[0];
			_addIn.OnConnection(Studio.Proxy, ext_ConnectMode.ext_cm_AfterStartup, StandIn.Of<AddIn>(new AddInInfo(ADDIN_PROGID)), ref custom);
		}

		public void Disconnect()
		{
			Array custom = new object[0];
			_addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
		}

		/// <summary>
		/// Asks the command's status and, when it is enabled, runs it and raises AfterExecute.
		/// </summary>
		public vsCommandStatus Run(string shortName)
		{
			string name = ADDIN_PROGID + "." + shortName;
			vsCommandStatus status = Status(shortName);
			if ((status & vsCommandStatus.vsCommandStatusEnabled) != 0)
			{
				object varIn = null;
				object varOut = null;
				bool handled = false;
				_addIn.Exec(name, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
				Studio.EventSource.RaiseAfterExecute(COMMAND_GUID, Studio.CommandTable.Cast<NamedCommand>().ToList().FindIndex(c => c.Name == name));
			}
			return status;
		}

		public vsCommandStatus Status(string shortName)
		{
			vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
			object commandText = null;
			_addIn.QueryStatus(ADDIN_PROGID + "." + shortName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
			return status;
		}

		/// <summary>
		/// Writes the text back to the file, unless the document is read-only.
		/// </summary>
		public void Save()
		{
			StudioDocument document = Studio.Document;
			if (!document.ReadOnly)
				File.WriteAllText(document.FullName, document.UnixLineEnds ? document.Buffer.Text.Replace("\r\n", "\n") : document.Buffer.Text);
		}

		[STAThread]
		public static int Main(string[] args)
		{
			if (args.Length != 2 && args.Length != 4)
			{
				Console.Error.WriteLine("usage: RegionsHost FILE COMMAND [FIRST LAST]");
				return 2;
			}

			Host host = new Host(args[0], args.Length == 4 ? int.Parse(args[2]) : 0, args.Length == 4 ? int.Parse(args[3]) : 0);
			host.Connect();
			vsCommandStatus status = host.Run(args[1]);
			if ((status & vsCommandStatus.vsCommandStatusEnabled) == 0)
				Console.WriteLine(args[1] + ": " + status);

			while (Application.OpenForms.Cast<Form>().Any(f => f.Visible))
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}

			host.Save();
			TextSelection selection = (TextSelection)host.Studio.Document.Proxy.Selection;
			Console.WriteLine("Selection: lines " + selection.TopLine + " to " + selection.BottomLine);
			Console.WriteLine("Status bar: " + host.Studio.Status.Text);
			host.Disconnect();
			return 0;
		}
	}

	/// <summary>
	/// Passes for AddIn.
	/// </summary>
	public class AddInInfo
	{
		public AddInInfo(string progID)
		{
			ProgID = progID;
		}

		public string ProgID { get; private set; }
	}
}
