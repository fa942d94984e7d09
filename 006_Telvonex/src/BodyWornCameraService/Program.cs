/*
 * Entry point of the Windows service. It sets up logging and tracking, hooks process-wide
 * unhandled exceptions and enables service recovery, then hands control to ServiceBase.Run, which
 * blocks while MainService runs. Tracking is set up first because the recovery step and the
 * exception handler both report through TrackerFactory.
 */
using Telvonex.ApplicationTracking;
using Telvonex.BodyWornCamera;
using Telvonex.BodyWornCamera.Util;
using Telvonex.BodyWornCameraService.Service;
using Telvonex.OptimizerCommon.Util;
using Telvonex.OptimizerCommon.Util.Service;
using System;
using System.Reflection;
using System.ServiceProcess;

namespace Telvonex.BodyWornCameraService
{
    public static class Program
    {
        public static void Main()
        {
            // Initializes application tracking for the service
            DiagnosticsHelper.InitLoggingAndTracking(Assembly.GetExecutingAssembly(), false, true);

            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            EnableServiceRecovery();

            ServiceBase.Run(new ServiceBase[] { new MainService() });
        }

        private static void EnableServiceRecovery()
        {
            try
            {
                new ServiceManager(Constants.ServiceName).EnableRecovery();
            }
            catch (Exception e)
            {
                // A failure to set up recovery is only tracked, and the service still starts.
                TrackerFactory.Instance.TrackError("Enable Service Recovery Failed", e);
            }
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // The cast throws when the thrown object is not an Exception, and the empty catch
                // below keeps the handler itself from throwing.
                var exceptionObject = (Exception)e.ExceptionObject;

                TrackerFactory.Instance.TrackException(exceptionObject, "Unhandled exception in service");
            }
#pragma warning disable CA1031 // Do not catch general exception types
            catch
            {
            }
#pragma warning restore CA1031 // Do not catch general exception types
        }
    }
}
