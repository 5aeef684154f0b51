/*
 * Keeps the application to a single instance and passes the arguments of later launches to that
 * instance. If a copy is already running, the constructor shuts this one down. ProcessArgs moves
 * onto the UI thread and asks the main window to add each argument that is an exam file.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;

namespace CaldaBex
{
	public partial class App : Application
	{
		private readonly SingletonApplicationEnforcer singletonEnforcer = new SingletonApplicationEnforcer(ProcessArgs, "DisciplesRock");

		public App()
		{
			if (singletonEnforcer.ShouldApplicationExit())
			{
				Shutdown();
			}
		}

		public static void ProcessArgs(IEnumerable<string> args)
		{
			Dispatcher dispatcher = Current.Dispatcher;
			// Arguments may arrive from a thread that is not the UI thread, so the call is queued
			// on the dispatcher unless this thread already owns it.
			if (dispatcher.CheckAccess())
			{
				OpenExamFiles(args);
			}
			else
			{
				dispatcher.BeginInvoke(new Action(() => OpenExamFiles(args)));
			}
		}

		private static void OpenExamFiles(IEnumerable<string> args)
		{
			MainWindow mainWindow = Current.MainWindow as MainWindow;
			if (mainWindow != null && args != null)
			{
				mainWindow.BringToForeground();
				foreach (string item in args)
				{
					// Only paths ending in ".calmevel" are added, and the match is case-sensitive.
					// Other arguments are skipped.
					if (item.EndsWith(".calmevel"))
					{
						mainWindow.Add_File_From_Single_Instance(item);
					}
				}
			}
		}
	}
}
