using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using CyveZo.Fuse.UI.ControlPanel.Event_Args;

namespace CyveZo.Fuse.UI.ControlPanel
{
	/// <summary>
	/// A tool window with one button per program of its panel file
	/// (<c>&lt;Program ID=".." Name=".."/&gt;</c> elements); a button raises <see cref="ProgramSelected"/>
	/// with its ID. Closing the window asks its owner to hide it instead.
	/// </summary>
	public partial class ControlPanelWindow : Window
	{
		public class PanelProgram
		{
			public string ID { get; set; }

			public string Name { get; set; }
		}

		public event EventHandler<ProgramSelectedEventArgs> ProgramSelected;

		public event EventHandler WindowCloseRequested;

		public IList<PanelProgram> Programs { get; private set; }

		public ControlPanelWindow(string panelPath)
		{
			InitializeComponent();
			Programs = File.Exists(panelPath)
				? XDocument.Load(panelPath).Descendants("Program").Select(p => new PanelProgram { ID = (string)p.Attribute("ID"), Name = (string)p.Attribute("Name") ?? (string)p.Attribute("ID") }).ToList()
				: new List<PanelProgram>();
			ProgramList.ItemsSource = Programs;
			Closing += OnClosing;
		}

		private void OnProgramClick(object sender, RoutedEventArgs e)
		{
			ProgramSelected?.Invoke(this, new ProgramSelectedEventArgs((string)((FrameworkElement)sender).Tag));
		}

		private void OnClosing(object sender, CancelEventArgs e)
		{
			e.Cancel = true;
			WindowCloseRequested?.Invoke(this, EventArgs.Empty);
		}
	}
}
