// Stand-in for the maker's Ixvera.Proglibs.Ipc2 connection, proxy and stub types, which no
// registry serves: only the members that the library calls, over a TCP connection.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Ixvera.Proglibs.Ipc2
{
    public interface IProxy
    {
        int StubId { get; }
        void IncreaseReferenceCount();
        void ReleaseReferences();
    }

    public interface IStub
    {
        int Id { get; }
        object Key { get; }
        ByteStream Receive(ByteStream data, ConnectionHandler ch);
        bool LogCall(int methodId);
        void IncreaseReferenceCount();
        int DecreaseReferenceCount(int amount);
    }

    /// <summary>
    /// One end of a connection. Each message is an Int32 length and that many bytes; a request
    /// starts with the stub id that it is for.
    /// </summary>
    public class ConnectionHandler
    {
        readonly TcpClient mClient;
        readonly NetworkStream mStream;
        readonly List<string> mModules;
        readonly object mSendLock = new object();
        volatile bool mConnected = true;

        // Server side: stubs by id, with the type they were made for; ids are not reused.
        readonly Dictionary<int, (IStub Stub, Type Type)> mStubs = new Dictionary<int, (IStub Stub, Type Type)>();
        int mNextStubId;

        // Client side: held weakly, so that a proxy nobody uses can be finalized.
        readonly Dictionary<int, WeakReference<IProxy>> mProxies = new Dictionary<int, WeakReference<IProxy>>();

        public bool IsServer { get; }
        public bool IsConnected { get { return mConnected; } }

        internal ConnectionHandler(TcpClient client, bool isServer, List<string> modules)
        {
            client.NoDelay = true;
            mClient = client;
            mStream = client.GetStream();
            IsServer = isServer;
            mModules = modules;
        }

        public byte GetModuleId(string name)
        {
            return (byte)mModules.IndexOf(name);
        }

        public ByteStream Allocate(int size)
        {
            return new ByteStream(new MemoryStream(size));
        }

        public void Free(ByteStream stream)
        {
            // Buffers are managed memory: the garbage collector takes them back.
        }

        /// <summary>
        /// Sends the request and blocks until its reply comes back; null when the connection is
        /// lost. Replies are always awaited, so waitForReply is not read.
        /// </summary>
        public ByteStream Send(ByteStream request, bool waitForReply)
        {
            lock (mSendLock)
            {
                if (!mConnected)
                    return null;
                try
                {
                    WriteMessage(request.ToArray());
                    return new ByteStream(new MemoryStream(ReadMessage()));
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException)
                {
                    Close();
                    return null;
                }
            }
        }

        public IStub GetOrCreateStub(object key, Type type, Func<object, int, ConnectionHandler, IStub> factory)
        {
            lock (mStubs)
            {
                foreach (var entry in mStubs.Values)
                {
                    if (ReferenceEquals(entry.Stub.Key, key) && entry.Type == type)
                    {
                        entry.Stub.IncreaseReferenceCount();
                        return entry.Stub;
                    }
                }
                var stub = factory(key, mNextStubId++, this);
                mStubs.Add(stub.Id, (stub, type));
                return stub;
            }
        }

        public IStub GetStub(int id)
        {
            lock (mStubs)
            {
                return mStubs.TryGetValue(id, out var entry) ? entry.Stub : null;
            }
        }

        public void DecreaseStubReferenceCount(IStub stub, int amount, Type type)
        {
            lock (mStubs)
            {
                if (stub.DecreaseReferenceCount(amount) == 0)
                    mStubs.Remove(stub.Id);
            }
        }

        public IProxy GetOrCreateProxy(int id, Func<int, ConnectionHandler, IProxy> factory)
        {
            lock (mProxies)
            {
                if (mProxies.TryGetValue(id, out var weak) && weak.TryGetTarget(out var proxy))
                {
                    proxy.IncreaseReferenceCount();
                    return proxy;
                }
                proxy = factory(id, this);
                mProxies[id] = new WeakReference<IProxy>(proxy);
                return proxy;
            }
        }

        public void RemoveProxy(int id)
        {
            lock (mProxies)
            {
                mProxies.Remove(id);
            }
        }

        internal void Close()
        {
            mConnected = false;
            mClient.Close();
        }

        /// <summary>
        /// Server side: sends the protocol checksum, then answers requests until the connection
        /// ends. A stub that throws ends this connection only.
        /// </summary>
        internal void Serve(string chksum, object instance, Type type, Func<object, int, ConnectionHandler, IStub> rootStub)
        {
            try
            {
                // The root stub takes id 0, which the client's connect request names.
                GetOrCreateStub(instance, type, rootStub);
                WriteMessage(Encoding.UTF8.GetBytes(chksum ?? ""));
                while (true)
                {
                    var request = new ByteStream(new MemoryStream(ReadMessage()));
                    var stub = GetStub(request.Reader.ReadInt32());
                    if (stub == null)
                        throw new InvalidDataException("No stub with that id");
                    WriteMessage(stub.Receive(request, this).ToArray());
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                Close();
            }
        }

        internal string ReceiveChksum()
        {
            return Encoding.UTF8.GetString(ReadMessage());
        }

        void WriteMessage(byte[] body)
        {
            // One write, so that the length and the body leave in the same segment.
            var message = new byte[sizeof(int) + body.Length];
            BinaryPrimitives.WriteInt32LittleEndian(message, body.Length);
            body.CopyTo(message, sizeof(int));
            mStream.Write(message, 0, message.Length);
        }

        byte[] ReadMessage()
        {
            var length = new byte[sizeof(int)];
            mStream.ReadExactly(length);
            var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(length)];
            mStream.ReadExactly(body);
            return body;
        }
    }
}
