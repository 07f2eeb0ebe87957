/*
 * Stand-in for Visual Studio's VSUserControlHost shim control, the COM control through which a
 * tool window hosts a .NET UserControl. Not served by any registry: this small replacement loads
 * the named assembly, creates the named control and docks it inside itself.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace VSUserControlHostLib
{
	/// <summary>
	/// Hosts a .NET UserControl inside a tool window.
	/// </summary>
	public interface IVSUserControlHostCtl
	{
		/// <summary>
		/// Creates the control className from the assembly at assemblyPath and hosts it.
		/// </summary>
		object HostUserControl(string assemblyPath, string className);
	}

	/// <summary>
	/// The control a tool window is created with; it fills itself with the hosted control.
	/// </summary>
	[ProgId("VSUserControlHost.VSUserControlHostCtl")]
	public class VSUserControlHostCtl : UserControl, IVSUserControlHostCtl
	{
		public object HostUserControl(string assemblyPath, string className)
		{
			Control control = (Control)Assembly.LoadFrom(assemblyPath).CreateInstance(className);
			control.Dock = DockStyle.Fill;
			this.Controls.Add(control);
			return control;
		}
	}
}
