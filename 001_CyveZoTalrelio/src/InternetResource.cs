/*
 * Navigation entry for a web address that also tracks whether the session reports a web
 * connection. The flag starts from the session's value and is refreshed through CheckWeb each time
 * the session raises its connection event. Every refresh notifies bindings.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using CyveZo.Fuse.UI.Support;
using Session = CyveZo.Fuse.Domain.Session;

namespace CyveZo.Talrelio
{
	public class InternetResource : TalrelioNavObject
	{
        private bool hasWebConnection = Session.Instance.HasWebConnection; 

		public InternetResource() : base()
		{
			//hook web connect interrupt up to session
			Session.Instance.HasConnectionEvent += new Session.WebEventHandler(CheckWeb);
		}
		/// <summary>
		/// Only a NavigationWindow with an InternetResource child is navigated, to that child's
		/// URL, which must then be non-null; the base class still decides the result.
		/// </summary>
		protected override bool OnShowWindow(Window window, NavigationObject selectedChild)
		{
			NavigationWindow nWin = window as NavigationWindow;
			if(nWin != null && selectedChild is InternetResource)
			{
				InternetResource intResource = selectedChild as InternetResource;
				nWin.NavigationService.Navigate(new Uri(intResource.URL.AbsoluteUri));
			}
			return base.OnShowWindow(window, selectedChild);
		}

		public Uri URL { get; set; }

		public bool HasWebConnection
		{
			get
			{
				return this.hasWebConnection;
			}
			set
			{
				this.hasWebConnection = value;
				NotifyChange("HasWebConnection");
			}
		}

        public void CheckWeb()
		{
			this.HasWebConnection = CyveZo.Fuse.Domain.Session.Instance.HasWebConnection;
		}

		protected override void ReleaseManagedResources()
		{
			base.ReleaseManagedResources();
			// Removing an equal delegate detaches the constructor's handler, so the session
			// singleton stops calling and holding this object.
			Session.Instance.HasConnectionEvent -= new Session.WebEventHandler(CheckWeb);
		}
	}
}
