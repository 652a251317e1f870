using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using AppAllianceSDK;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The libraries keep static state and one isolated store, so every test starts from an empty
    /// store, with the collector as the proxy of all their posts.
    /// </summary>
    public abstract class PhoneTest
    {
        // AppAlliance hooks the application that is current when it is first used: this one.
        protected static readonly Application FirstApplication = new Application();
        private static readonly BlockingCollection<string> Requests = new BlockingCollection<string>();
        private static readonly List<string> Seen = new List<string>();
        protected static readonly int CollectorPort = FreePort();

        static PhoneTest()
        {
            RuntimeHelpers.RunClassConstructor(typeof(AppAlliance).TypeHandle);
            Collector.Server.Start(CollectorPort, Requests.Add);
        }

        protected PhoneTest()
        {
            Thread.Sleep(300); // lets posts of the test before finish
            while (Requests.TryTake(out _)) { }
            Seen.Clear();
            ClearStore();
            UseProxy(CollectorPort);
        }

        protected static void ClearStore()
        {
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
        }

        protected static void UseProxy(int port)
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
        }

        protected static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>The first request the collector printed, URL-decoded, that holds the text.</summary>
        protected static string Next(string text)
        {
            while (true)
            {
                string found = Seen.FirstOrDefault(line => line.Contains(text));
                if (found != null)
                {
                    Seen.Remove(found);
                    return found;
                }
                string request;
                if (!Requests.TryTake(out request, TimeSpan.FromSeconds(10))) throw new TimeoutException("No request with " + text);
                Seen.Add(WebUtility.UrlDecode(request));
            }
        }

        /// <summary>The AppAlliance reports waiting in the store.</summary>
        protected static string[] Stored()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            if (!store.DirectoryExists("AppUnion")) return new string[0];
            return store.GetFileNames("AppUnion/*").Select(name =>
            {
                using (StreamReader reader = new StreamReader(store.OpenFile("AppUnion/" + name, FileMode.Open)))
                    return reader.ReadToEnd();
            }).ToArray();
        }

        // The condition may read a file that is being written or deleted.
        protected static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    if (condition()) return;
                }
                catch (IOException) { }
                catch (IsolatedStorageException) { }
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }
    }
}
