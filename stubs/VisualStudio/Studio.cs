/*
 * Part of the stand-in for Visual Studio, which cannot run here: the application object (DTE)
 * with only the members that the add-in calls, the open document, its windows, the command table
 * with its bars, the undo context, the status bar and the events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EnvDTE;
using Microsoft.VisualStudio.CommandBars;

namespace RegionsHost
{
	/// <summary>
	/// Passes for DTE.
	/// </summary>
	public class Studio
	{
		private StudioWindow _activeWindow;

		public Studio(StudioDocument document)
		{
			Document = document;
			document.CodeWindow = new StudioWindow(this, document.Name, "Document", document);
			_activeWindow = document.CodeWindow;
			Proxy = StandIn.Of<_DTE>(this, typeof(DTE));
			Undo = new UndoRecorder();
			CommandTable = new CommandTable();
			Bars = new CommandBarTable("Code Window", "View", "Tools");
			WindowTable = new WindowCollection(this);
			EventSource = new StudioEvents();
			Status = new StatusLine();
			Executed = new List<string>();
			document.Buffer.LinesChanged += (first, last) => EventSource.RaiseLineChanged(first, last);
		}

		public _DTE Proxy { get; private set; }
		public StudioDocument Document { get; private set; }
		public UndoRecorder Undo { get; private set; }
		public CommandTable CommandTable { get; private set; }
		public CommandBarTable Bars { get; private set; }
		public WindowCollection WindowTable { get; private set; }
		public StudioEvents EventSource { get; private set; }
		public StatusLine Status { get; private set; }

		/// <summary>
		/// The commands run through ExecuteCommand; outlining has nothing to do here.
		/// </summary>
		public List<string> Executed { get; private set; }

		public UndoContext UndoContext
		{
			get { return StandIn.Of<UndoContext>(Undo); }
		}

		public Commands Commands
		{
			get { return StandIn.Of<Commands>(CommandTable); }
		}

		public object CommandBars
		{
			get { return StandIn.Of<CommandBars>(Bars); }
		}

		public Windows Windows
		{
			get { return StandIn.Of<Windows>(WindowTable); }
		}

		public Events Events
		{
			get { return StandIn.Of<Events>(EventSource); }
		}

		public EnvDTE.StatusBar StatusBar
		{
			get { return StandIn.Of<EnvDTE.StatusBar>(Status); }
		}

		public Document ActiveDocument
		{
			get { return Document.Proxy; }
		}

		public Window ActiveWindow
		{
			get { return Document.CodeWindow.Proxy; }
		}

		public Window MainWindow
		{
			get { return new StudioWindow(this, "Visual Studio stand-in - " + Document.Name, "MainWindow", null).Proxy; }
		}

		public void ExecuteCommand(string commandName, string commandArgs)
		{
			Executed.Add(commandName);
		}

		/// <summary>
		/// Raises WindowActivated for a window that was shown or got the focus.
		/// </summary>
		public void Activate(StudioWindow window)
		{
			StudioWindow lost = _activeWindow;
			_activeWindow = window;
			EventSource.RaiseWindowActivated(window.Proxy, lost.Proxy);
		}
	}

	/// <summary>
	/// The active document; passes for Document and for its TextDocument.
	/// </summary>
	public class StudioDocument
	{
		private EditorSelection _selection;

		/// <summary>
		/// Opens the file's text with lines first to last selected as whole lines, or nothing
		/// selected and the caret on line 1 when first is 0.
		/// </summary>
		public StudioDocument(string path, int first, int last)
		{
			FullName = Path.GetFullPath(path);
			Name = Path.GetFileName(path);
			string extension = Path.GetExtension(path).ToLowerInvariant();
			Language = extension == ".cs" ? "CSharp" : extension == ".vb" ? "Basic" : extension.TrimStart('.');
			ReadOnly = (File.GetAttributes(path) & FileAttributes.ReadOnly) != 0;
			string text = File.ReadAllText(path);
			UnixLineEnds = !text.Contains("\r\n");
			Buffer = new TextBuffer(text.Replace("\r\n", "\n").Replace("\n", "\r\n"));

			int top = 0;
			int bottom = 0;
			if (first > 0)
			{
				top = Buffer.LineStart(first);
				bottom = last < Buffer.LineCount ? Buffer.LineStart(last + 1) : Buffer.Text.Length;
			}
			_selection = new EditorSelection(Buffer, top, bottom);
			Proxy = StandIn.Of<Document>(this, typeof(TextDocument));
		}

		public Document Proxy { get; private set; }
		public TextBuffer Buffer { get; private set; }
		public StudioWindow CodeWindow { get; set; }
		public bool UnixLineEnds { get; private set; }
		public string FullName { get; private set; }
		public string Name { get; private set; }
		public string Language { get; private set; }
		public bool ReadOnly { get; private set; }

		public TextSelection Selection
		{
			get { return StandIn.Of<TextSelection>(_selection); }
		}

		public object Object(string modelKind)
		{
			return Proxy;
		}

		public TextPoint StartPoint
		{
			get { return new BufferPoint(Buffer, 0, false).Proxy; }
		}

		public ProjectItem ProjectItem
		{
			get { return StandIn.Of<ProjectItem>(this); }
		}

		/// <summary>
		/// Read from the current text each time; null unless the document is C# or VB.
		/// </summary>
		public FileCodeModel FileCodeModel
		{
			get { return Language == "CSharp" || Language == "Basic" ? StandIn.Of<FileCodeModel>(new CodeModel(Language, Buffer.Text)) : null; }
		}

		public Windows Windows
		{
			get { return StandIn.Of<Windows>(new List<Window> { CodeWindow.Proxy }); }
		}

		public Window ActiveWindow
		{
			get { return CodeWindow.Proxy; }
		}
	}

	/// <summary>
	/// A window; a tool window is a real top-level form. Passes for Window.
	/// </summary>
	public class StudioWindow
	{
		private Studio _studio;

		public StudioWindow(Studio studio, string caption, string kind, object windowObject)
		{
			_studio = studio;
			Caption = caption;
			Kind = kind;
			Object = windowObject;
			Proxy = StandIn.Of<Window>(this);
		}

		public Window Proxy { get; private set; }
		public string Caption { get; private set; }
		public string Kind { get; private set; }
		public object Object { get; private set; }
		public Form Form { get; set; }

		public bool Visible
		{
			get { return Form != null && Form.Visible; }
			set
			{
				Form.Visible = value;
				if (value)
					_studio.Activate(this);
			}
		}

		public void SetFocus()
		{
			if (Form != null)
				Form.Activate();
			_studio.Activate(this);
		}

		public void Close(vsSaveChanges saveChanges)
		{
			if (Form != null)
				Form.Dispose();
		}
	}

	/// <summary>
	/// The application's windows; passes for Windows.
	/// </summary>
	public class WindowCollection : IEnumerable
	{
		private Studio _studio;
		private List<StudioWindow> _windows = new List<StudioWindow>();

		public WindowCollection(Studio studio)
		{
			_studio = studio;
		}

		public IEnumerator GetEnumerator()
		{
			return _windows.Select(w => w.Proxy).GetEnumerator();
		}

		public StudioWindow Find(string caption)
		{
			return _windows.FirstOrDefault(w => w.Caption == caption);
		}

		/// <summary>
		/// Creates the control of that ProgID, found among the loaded classes as there is no COM,
		/// inside a hidden form with that caption; closing the form hides it, as in Visual Studio.
		/// </summary>
		public Window CreateToolWindow(AddIn addInInst, string progID, string caption, string guidPosition, ref object docObj)
		{
			Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
				.First(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == progID));
			Control control = (Control)Activator.CreateInstance(type);
			control.Dock = DockStyle.Fill;

			Form form = new Form();
			form.Text = caption;
			form.ClientSize = new System.Drawing.Size(300, 400);
			form.Controls.Add(control);
			form.FormClosing += (sender, e) =>
			{
				if (e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					form.Hide();
				}
			};

			StudioWindow window = new StudioWindow(_studio, caption, "Tool", control);
			window.Form = form;
			_windows.Add(window);
			docObj = control;
			return window.Proxy;
		}
	}

	/// <summary>
	/// The named commands; passes for Commands.
	/// </summary>
	public class CommandTable : IEnumerable
	{
		private List<NamedCommand> _commands = new List<NamedCommand>();

		public IEnumerator GetEnumerator()
		{
			return _commands.GetEnumerator();
		}

		/// <summary>
		/// The command's full name is the add-in's ProgID, a dot and the short name.
		/// </summary>
		public Command AddNamedCommand(AddIn addInInstance, string name, string buttonText, string tooltip, bool msoButton, int bitmap, ref object[] contextUIGUIDs, int vsCommandDisabledFlagsValue)
		{
			NamedCommand command = new NamedCommand(this, addInInstance.ProgID + "." + name);
			_commands.Add(command);
			return StandIn.Of<Command>(command);
		}

		public void Remove(NamedCommand command)
		{
			_commands.Remove(command);
		}
	}

	/// <summary>
	/// One command and the bars that show it; passes for Command.
	/// </summary>
	public class NamedCommand
	{
		private CommandTable _table;
		private List<CommandBarEntries> _bars = new List<CommandBarEntries>();

		public NamedCommand(CommandTable table, string name)
		{
			_table = table;
			Name = name;
		}

		public string Name { get; private set; }

		public object AddControl(object owner, int position)
		{
			CommandBarEntries bar = (CommandBarEntries)StandIn.Target(owner);
			bar.Controls.Insert(Math.Min(position - 1, bar.Controls.Count), this);
			_bars.Add(bar);
			return StandIn.Of<CommandBarControl>(this);
		}

		public void Delete()
		{
			foreach (CommandBarEntries bar in _bars)
				bar.Controls.Remove(this);
			_table.Remove(this);
		}
	}

	/// <summary>
	/// The menus and toolbars by name; passes for CommandBars.
	/// </summary>
	public class CommandBarTable
	{
		private Dictionary<string, CommandBarEntries> _bars = new Dictionary<string, CommandBarEntries>();

		public CommandBarTable(params string[] names)
		{
			foreach (string name in names)
				_bars[name] = new CommandBarEntries();
		}

		public CommandBarEntries Bar(string name)
		{
			return _bars[name];
		}

		public CommandBar get_Item(object index)
		{
			return StandIn.Of<CommandBar>(_bars[(string)index]);
		}
	}

	/// <summary>
	/// The commands on one bar, in order; passes for CommandBar.
	/// </summary>
	public class CommandBarEntries
	{
		public CommandBarEntries()
		{
			Controls = new List<NamedCommand>();
		}

		public List<NamedCommand> Controls { get; private set; }
	}

	/// <summary>
	/// Passes for UndoContext; counts the contexts opened.
	/// </summary>
	public class UndoRecorder
	{
		public bool IsOpen { get; private set; }
		public int OpenedCount { get; private set; }

		public void Open(string name, bool strict)
		{
			if (IsOpen)
				throw new InvalidOperationException("An undo context is open already");
			IsOpen = true;
			OpenedCount++;
		}

		public void Close()
		{
			IsOpen = false;
		}
	}

	/// <summary>
	/// Passes for StatusBar.
	/// </summary>
	public class StatusLine
	{
		public StatusLine()
		{
			Text = string.Empty;
		}

		public string Text { get; set; }
	}

	/// <summary>
	/// Passes for Events and for the three event sources that the add-in hooks.
	/// </summary>
	public class StudioEvents
	{
		public event _dispWindowEvents_WindowActivatedEventHandler WindowActivated;
		public event _dispCommandEvents_AfterExecuteEventHandler AfterExecute;
		public event _dispTextEditorEvents_LineChangedEventHandler LineChanged;

		public WindowEvents get_WindowEvents(Window windowFilter)
		{
			return StandIn.Of<WindowEvents>(this);
		}

		public CommandEvents get_CommandEvents(string guid, int id)
		{
			return StandIn.Of<CommandEvents>(this);
		}

		public TextEditorEvents get_TextEditorEvents(TextDocument textDocumentFilter)
		{
			return StandIn.Of<TextEditorEvents>(this);
		}

		public void RaiseWindowActivated(Window gotFocus, Window lostFocus)
		{
			if (WindowActivated != null)
				WindowActivated(gotFocus, lostFocus);
		}

		public void RaiseAfterExecute(string guid, int id)
		{
			if (AfterExecute != null)
				AfterExecute(guid, id, null, null);
		}

		public void RaiseLineChanged(int first, int last)
		{
			if (LineChanged != null)
				LineChanged(StandIn.Of<TextPoint>(new LinePoint(first)), StandIn.Of<TextPoint>(new LinePoint(last)), 0);
		}
	}
}
