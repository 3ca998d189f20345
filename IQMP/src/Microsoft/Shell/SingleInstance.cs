using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// Keeps one instance of the application per user. The first instance owns a named mutex and
    /// listens on an IPC channel of the same name; a later launch hands its arguments (without the
    /// program path) to the first instance, whose SignalExternalCommandLineArgs runs them on its UI
    /// thread, and then exits.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        private const string ChannelNameSuffix = ".SingleInstanceChannel";
        private const string RemoteServiceName = "SingleInstanceService";

        private static Mutex singleInstanceMutex;
        private static IpcServerChannel channel;

        /// <summary>
        /// True for the first instance of this user; false when another one runs, which then has
        /// been handed this launch's arguments.
        /// </summary>
        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            string applicationIdentifier = uniqueName + Environment.UserName;
            string channelName = applicationIdentifier + ChannelNameSuffix;

            bool firstInstance;
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                channel = new IpcServerChannel(channelName, channelName);
                ChannelServices.RegisterChannel(channel, true);
                RemotingServices.Marshal(new RemoteService(), RemoteServiceName);
            }
            else
            {
                // Main skips the program path too, so both launches pass the same arguments.
                List<string> args = new List<string>(Environment.GetCommandLineArgs());
                if (args.Count > 0)
                {
                    args.RemoveAt(0);
                }

                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                RemoteService service = (RemoteService)RemotingServices.Connect(typeof(RemoteService), "ipc://" + channelName + "/" + RemoteServiceName);
                service.SignalArguments(args);
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
            if (singleInstanceMutex != null)
            {
                singleInstanceMutex.ReleaseMutex();
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        /// <summary>
        /// Lives in the first instance; its calls arrive on a channel thread and are passed to the
        /// application's dispatcher.
        /// </summary>
        private class RemoteService : MarshalByRefObject
        {
            public void SignalArguments(List<string> args)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    ((TApplication)Application.Current).SignalExternalCommandLineArgs(args);
                }));
            }

            /// <summary>
            /// Null keeps the service alive for as long as the first instance runs.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }
    }
}
