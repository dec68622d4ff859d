// Stand-in for the maker's Ixvera.Proglibs.Ipc2 Connector, which no registry serves: serves and
// reaches a service over TCP on this machine's loopback, or on all interfaces where a server
// allows remote clients.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ixvera.Proglibs.Ipc2
{
    public class Connector
    {
        /// <summary>
        /// The port comes from the IPC2_PORT environment variable, with a default.
        /// </summary>
        const string PORT_SETTING = "IPC2_PORT";
        const int DEFAULT_PORT = 47311;

        string mChksum;
        TcpListener mListener;
        readonly List<ConnectionHandler> mServed = new List<ConnectionHandler>();

        static int Port
        {
            get
            {
                return int.TryParse(Environment.GetEnvironmentVariable(PORT_SETTING), out var port) ? port : DEFAULT_PORT;
            }
        }

        protected void SetProtocolChksum(string chksum)
        {
            mChksum = chksum;
        }

        protected void RegisterServerImpl(string service, bool allowRemote, Type type, object instance, Func<object, int, ConnectionHandler, IStub> rootStub, List<string> modules)
        {
            var listener = new TcpListener(allowRemote ? IPAddress.Any : IPAddress.Loopback, Port);
            listener.Start();
            lock (mServed)
                mListener = listener;
            var accept = new Thread(() => Accept(listener, type, instance, rootStub, modules));
            accept.IsBackground = true;
            accept.Name = service;
            accept.Start();
        }

        void Accept(TcpListener listener, Type type, object instance, Func<object, int, ConnectionHandler, IStub> rootStub, List<string> modules)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stopped by UnregisterServerImpl, or the listener failed.
                    return;
                }
                var serve = new Thread(() => Serve(new ConnectionHandler(client, true, modules), listener, type, instance, rootStub));
                serve.IsBackground = true;
                serve.Start();
            }
        }

        void Serve(ConnectionHandler ch, TcpListener listener, Type type, object instance, Func<object, int, ConnectionHandler, IStub> rootStub)
        {
            lock (mServed)
            {
                if (mListener != listener)
                {
                    ch.Close();
                    return;
                }
                mServed.Add(ch);
            }
            ch.Serve(mChksum, instance, type, rootStub);
            lock (mServed)
                mServed.Remove(ch);
        }

        protected void UnregisterServerImpl()
        {
            lock (mServed)
            {
                mListener?.Stop();
                mListener = null;
                foreach (var ch in mServed)
                    ch.Close();
                mServed.Clear();
            }
        }

        protected ConnectionHandler ConnectImpl(string service, string host, List<string> modules)
        {
            var ch = new ConnectionHandler(new TcpClient(host ?? "localhost", Port), false, modules);
            var serverChksum = ch.ReceiveChksum();
            if (mChksum != null && serverChksum != mChksum)
            {
                ch.Close();
                throw new InvalidOperationException("Service " + service + " speaks another protocol (checksum " + serverChksum + ")");
            }
            return ch;
        }

        protected void DisconnectImpl(ConnectionHandler ch)
        {
            ch.Close();
        }
    }
}
