using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;
using RegionsAddIn;
using RegionsHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RegionsAddIn.Tests
{
	/// <summary>
	/// A file opened in the Visual Studio stand-in with the add-in loaded, as the host program
	/// does, and the ways a person answers its windows.
	/// </summary>
	public class Session : IDisposable
	{
		public static readonly string Folder = Application.StartupPath + "/RegionsAddIn";
		public static readonly string SettingsFile = Folder + "/settings.xml";
		public static readonly string TemplatesFile = Folder + "/templates.txt";

		private string _path;
		private bool _connected;

		/// <summary>
		/// Starts from no settings and no templates; preferences, when given, are saved before
		/// the add-in loads them.
		/// </summary>
		public Session(string fileName, string text, int first = 0, int last = 0, Action<UserPreferences> preferences = null, bool readOnly = false)
		{
			Directory.CreateDirectory(Folder);
			File.Delete(SettingsFile);
			File.Delete(TemplatesFile);
			if (preferences != null)
			{
				UserPreferences saved = new UserPreferences();
				preferences(saved);
				saved.Save();
			}

			_path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_path);
			_path = Path.Combine(_path, fileName);
			File.WriteAllText(_path, text.Replace("\n", "\r\n"));
			if (readOnly)
				File.SetAttributes(_path, FileAttributes.ReadOnly);
			Host = new Host(_path, first, last);
			Host.Connect();
			_connected = true;
		}

		public Host Host { get; private set; }

		public string Text
		{
			get { return Host.Studio.Document.Buffer.Text.Replace("\r\n", "\n"); }
		}

		public TextSelection Selection
		{
			get { return (TextSelection)Host.Studio.Document.Proxy.Selection; }
		}

		public StudioWindow ExplorerWindow
		{
			get { return Host.Studio.WindowTable.Find("Region Explorer"); }
		}

		public ExplorerControl Explorer
		{
			get { return (ExplorerControl)((Control)ExplorerWindow.Object).Controls[0]; }
		}

		public TreeView Tree
		{
			get { return Explorer.RegionTree.TreeView; }
		}

		/// <summary>
		/// Every node's path, gray ones marked with *, in tree order.
		/// </summary>
		public static string Paths(TreeView tree)
		{
			return string.Join(" | ", Flatten(tree.Nodes).Select(n => n.FullPath + (n.ForeColor == System.Drawing.SystemColors.GrayText ? "*" : "")));
		}

		public static TreeNode Node(TreeView tree, string path)
		{
			return Flatten(tree.Nodes).First(n => n.FullPath == path);
		}

		private static TreeNode[] Flatten(TreeNodeCollection nodes)
		{
			return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(Flatten(n.Nodes))).ToArray();
		}

		/// <summary>
		/// Once a form of type T is open, answers it; start it before the call that opens the
		/// form.
		/// </summary>
		public static void When<T>(Action<T> answer) where T : Form
		{
			Timer timer = new Timer();
			timer.Interval = 50;
			timer.Tick += (sender, e) =>
			{
				T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (form != null)
				{
					timer.Dispose();
					answer(form);
				}
			};
			timer.Start();
		}

		public static T Find<T>(Form form, string name) where T : Control
		{
			return (T)form.Controls.Find(name, true)[0];
		}

		public static void Type(Form form, string name, string text)
		{
			Find<TextBox>(form, name).Text = text;
		}

		public static void Click(Form form, string name)
		{
			Control control = form.Controls.Find(name, true)[0];
			if (control is Button)
				((Button)control).PerformClick();
			else
				Raise(control, "OnClick", EventArgs.Empty);
		}

		/// <summary>
		/// Raises a control's event the way Windows Forms does, through its On method.
		/// </summary>
		public static void Raise(object control, string onMethod, EventArgs e)
		{
			control.GetType().GetMethod(onMethod, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
		}

		/// <summary>
		/// The text that the form's error provider shows beside a control.
		/// </summary>
		public static string Error(Form form, string name)
		{
			ErrorProvider provider = (ErrorProvider)form.GetType().GetField("errorProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
			return provider.GetError(form.Controls.Find(name, true)[0]);
		}

		/// <summary>
		/// Runs the message loop for a while, so that timers fire.
		/// </summary>
		public static void Pump(int milliseconds)
		{
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end)
			{
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		public void Disconnect()
		{
			if (_connected)
				Host.Disconnect();
			_connected = false;
		}

		public void Dispose()
		{
			Disconnect();
			File.SetAttributes(_path, FileAttributes.Normal);
			File.Delete(SettingsFile);
			File.Delete(TemplatesFile);
			Directory.Delete(Path.GetDirectoryName(_path), true);
		}
	}
}
