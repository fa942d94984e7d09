/*
 * Runs either as an interactive window or as a one-shot command-line tool, depending on whether
 * any argument is given. In command mode the first argument picks the action, and later arguments
 * carry a port or thumbprint. Service and certificate work then runs synchronously. Any exception
 * that escapes a command is reported and becomes a nonzero process exit code.
 */
using System;
using System.Reflection;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Util;
using Telvonex.LoggerRegistryConfig;
using Telvonex.OptimizerCommon.Util.Service;
using TimeoutException = System.TimeoutException;

namespace Telvonex.BodyWornCameraManager
{
	public static class Program
	{
		/// <summary>
		/// Verbs are compared exactly, and case-sensitively, against the first argument.
		/// </summary>
		public const string StartServiceVerb = "start-service";
		public const string StopServiceVerb = "stop-service";
		public const string RestartServiceVerb = "restart-service";
		public const string BindCertVerb = "bind-cert";
		public const string ClearCertVerb = "clear-cert";
		public const string RemoveCertVerb = "remove-cert";

		[STAThread]
		public static void Main(string[] args)
		{
			if (args.Length > 0)
			{
				PerformCommand(args);
			}
			else
			{
				// Logging is set up before the window runs so that the catch below can report a
				// crash.
				DiagnosticsHelper.InitLoggingAndTracking(Assembly.GetExecutingAssembly(), false, true);
				try
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					// Mono ticks the loop's timers only once its main form has loaded, and this form never
					// shows: the loop runs without a main form, once the form's own handle is made.
					var handle = new MainForm().Handle;
					Application.Run();
				}
				catch (Exception ex)
				{
					TrackerFactory.Instance.TrackException(ex);
				}
			}
		}

		private static void PerformCommand(string[] args)
		{
			var verb = args[0];

			try
			{
				var service = new ServiceManager(Constants.ServiceName);
				// An unknown verb is logged but throws nothing, so the exit code stays at its
				// default of zero.
				switch (verb)
				{
					case StartServiceVerb:
						Log.Info("Start service command");
						// Wait blocks until the service operation completes, because the process
						// ends as soon as Main returns.
						service.StartServiceAsync(CancellationToken.None).Wait();
						break;
					case StopServiceVerb:
						Log.Info("Stop service command");
						service.StopServiceAsync(CancellationToken.None).Wait();
						break;
					case RestartServiceVerb:
						Log.Info("Restart service command");
						service.RestartServiceAsync(CancellationToken.None).Wait();
						break;
					case BindCertVerb:
						Log.Info("Bind certificate command");
						BindCert(args);
						break;
					case ClearCertVerb:
						Log.Info("Clear certificate command");
						ClearCert(args);
						break;
					case RemoveCertVerb:
						Log.Info("Remove self-signed certificate command");
						RemoveSelfSignedCertFromStore();
						break;
					default:
						Log.Error($"Unknown command: {verb}");
						break;
				}
			}
			catch (AggregateException ex) when (ex.InnerException is TimeoutException)
			{
				// In command mode, logging is set up only once a failure needs writing.
				DiagnosticsHelper.InitLoggingAndTracking(Assembly.GetExecutingAssembly(), false, true);
				Log.Error($"Timeout occurred when performing command: {verb}");
				// -2 marks a timeout; every other failure gives -1 below.
				Environment.ExitCode = -2;
			}
			catch (Exception ex)
			{
				DiagnosticsHelper.InitLoggingAndTracking(Assembly.GetExecutingAssembly(), false, true);
				TrackerFactory.Instance.TrackError("Perform Command Error", ex, $"Verb: {verb}");
				
				Environment.ExitCode = -1;
			}
		}

		private static void BindCert(string[] args)
		{
			// Expects the verb, then a port such as 443, then a thumbprint; a missing or
			// non-numeric port throws and ends as exit code -1.
			var port = int.Parse(args[1]);
			var thumbprint = args[2];
			var manager = new SslCertificatePortBindingService(port);
			manager.Bind(thumbprint);
		}

		private static void ClearCert(string[] args)
		{
			var port = int.Parse(args[1]);
			var manager = new SslCertificatePortBindingService(port);
			manager.Clear();
		}

		private static void RemoveSelfSignedCertFromStore()
		{
			var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
			store.Open(OpenFlags.ReadWrite);

			foreach (var cert in store.Certificates)
			{
				// Matches on friendly name or, as a store need not keep that (Mono's does not), on the
				// subject's common name, and removes only the first match.
				if (cert.FriendlyName == Constants.SelfSignedCertName ||
					cert.GetNameInfo(X509NameType.SimpleName, false) == Constants.SelfSignedCertName)
				{
					store.Remove(cert);
					return;
				}
			}

			// The general catch turns this into exit code -1.
			throw new Exception("Certificate could not be found in store");
		}
	}
}
