using System.Windows.Input;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// The window's own commands (TalrelioWin.HandleCommand tells them apart by name): the domain
	/// viewer, the market file viewer, translation mode, about and the DFS log.
	/// </summary>
	public static class TalrelioCommands
	{
		public static readonly RoutedUICommand Domain = new RoutedUICommand("Domain", "Domain", typeof(TalrelioCommands));

		public static readonly RoutedUICommand MarketViewer = new RoutedUICommand("MarketViewer", "MarketViewer", typeof(TalrelioCommands));

		public static readonly RoutedUICommand Translations = new RoutedUICommand("Translations", "Translations", typeof(TalrelioCommands));

		public static readonly RoutedUICommand About = new RoutedUICommand("About", "About", typeof(TalrelioCommands));

		public static readonly RoutedUICommand DFSLog = new RoutedUICommand("DFSLog", "DFSLog", typeof(TalrelioCommands));
	}
}
