/*
 * Keeps one running copy of the program: the first start creates a named mutex and listens on a
 * named pipe of the same name; a later start finds the mutex, sends its command-line arguments
 * down the pipe and is told to exit. The first start's callback receives each set of arguments on
 * the listener thread. A named mutex and a named pipe work on Windows and on Linux alike.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace CaldaBex
{
	public class SingletonApplicationEnforcer
	{
		private readonly Action<IEnumerable<string>> processArgsFunc;

		private readonly string applicationId;

		/// <summary>
		/// Kept for the life of the process: the name stays taken while this handle is open.
		/// </summary>
		private Mutex mutex;

		public SingletonApplicationEnforcer(Action<IEnumerable<string>> processArgsFunc, string applicationId)
		{
			this.processArgsFunc = processArgsFunc;
			this.applicationId = applicationId;
		}

		/// <summary>
		/// False for the first start, which starts listening and handles its own arguments itself;
		/// true for a later start, once its arguments are handed to the first.
		/// </summary>
		public bool ShouldApplicationExit()
		{
			bool createdNew;
			mutex = new Mutex(false, applicationId, out createdNew);
			if (createdNew)
			{
				Thread listener = new Thread(Listen);
				listener.IsBackground = true;
				listener.Start();
				return false;
			}
			try
			{
				using (NamedPipeClientStream client = new NamedPipeClientStream(".", applicationId, PipeDirection.Out))
				{
					client.Connect(5000);
					string[] args = Environment.GetCommandLineArgs();
					BinaryWriter writer = new BinaryWriter(client);
					writer.Write(args.Length);
					// The first start resolves names against its own folder, so each argument after
					// the program path goes as a full path from this start's folder.
					for (int i = 0; i < args.Length; i++)
					{
						writer.Write(i == 0 ? args[i] : Path.GetFullPath(args[i]));
					}
					writer.Flush();
				}
			}
			catch (Exception)
			{
				// The first start did not answer in time; this start exits all the same.
			}
			return true;
		}

		private void Listen()
		{
			NamedPipeServerStream server;
			try
			{
				server = new NamedPipeServerStream(applicationId, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
				while (true)
				{
					server.WaitForConnection();
					// The next instance waits before this one is read and closed, so a start that
					// comes meanwhile connects to it and its arguments are not lost.
					NamedPipeServerStream next = new NamedPipeServerStream(applicationId, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances);
					using (server)
					{
						try
						{
							BinaryReader reader = new BinaryReader(server);
							int count = reader.ReadInt32();
							List<string> args = new List<string>();
							for (int i = 0; i < count; i++)
							{
								args.Add(reader.ReadString());
							}
							processArgsFunc(args);
						}
						catch (Exception)
						{
							// A broken message or a failing callback must not end the listener.
						}
					}
					server = next;
				}
			}
			catch (Exception)
			{
				// The pipe name is held elsewhere, so no later start can reach this one.
			}
		}
	}
}
