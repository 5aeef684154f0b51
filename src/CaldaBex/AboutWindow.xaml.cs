/*
 * Shows an about box with the running assembly's version and opens either of its hyperlinks in the
 * system's default handler.
 */
#pragma warning disable
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace CaldaBex
{
	public partial class AboutWindow : Window
	{
		private DatalayerClass dataLayer;

		public AboutWindow()
		{
			dataLayer = new DatalayerClass();
			base.ShowInTaskbar = false;
			InitializeComponent();
			// If reading the version fails, the exception is swallowed and the label keeps
			// whatever text the XAML gave it.
			try
			{
				engine_label.Text = "CalmeVel Test Engine " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
			catch (Exception)
			{
			}
		}

		private void Hyperlink1_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// UseShellExecute = true lets the shell open the URI with its registered handler
			// rather than trying to start it as an executable.
			Process.Start(new ProcessStartInfo
			{
				FileName = e.Uri.AbsoluteUri,
				UseShellExecute = true
			});
			// Marking the event handled stops the Hyperlink from also navigating by itself.
			e.Handled = true;
		}

		private void Hyperlink2_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			Process.Start(new ProcessStartInfo
			{
				FileName = e.Uri.AbsoluteUri,
				UseShellExecute = true
			});
			e.Handled = true;
		}
	}
}
