using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SDKBase
{
    public class MyTcpServer : Singleton<MyTcpServer>
    {
        /// <summary>
        /// Checked by the listen and receive loops on every pass. Destroy sets it to end them.
        /// </summary>
        private bool isDestroy = false;
        /// <summary>
        /// Offset added to the base port 32111. If no free port is found among the 100 scanned, it
        /// stays 0 and the bind targets 32111 itself.
        /// </summary>
        public int offsetPort = 0;
        //负责发送数据给客户端的Socket对象。  
        private Socket socketSend;

        private Socket server;
        private Thread thListen;
        private Thread thReceive;

        public void Init()
        {
            try
            {
                //实例化Socket对象  
                server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                // Scans ports 32111 to 32210 against the active TCP listeners. For example, if
                // 32111 and 32112 are taken, offsetPort becomes 2 and the server binds 32113.
                for (int i = 0; i < 100; i++)
                {
                    if (!PortInUse(32111 + i))
                    {
                        offsetPort = i;
                        break;
                    }
                }
                //将本机回环地址和端口号，绑定到Socket上。  
                server.Bind(new IPEndPoint(IPAddress.Parse("127.0.0.1"), 32111 + offsetPort));
                //设置允许重用端口及地址  
                server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
                //指定Socket最大连接数  
                server.Listen(10);

                thListen = new Thread(Listen);
                thListen.IsBackground = true;
                thListen.Start();
                Singleton<EVLELIX>.Instance().SDKLog(string.Format("监听端口：{0}", 32111 + offsetPort));
            }
            catch (Exception ex)
            {
                Singleton<EVLELIX>.Instance().SDKError("MyTcpServer Init Fail:" + ex.Message);
            }
        }

        /// <summary>
        /// Reports whether any active TCP listener on the machine uses the port. Only listeners are
        /// checked, so a port held by a non-listening connection counts as free.
        /// </summary>
        public static bool PortInUse(int port)
        {
            bool inUse = false;
            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();
            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }
            return inUse;
        }

        /// <summary>
        /// Blocks in Accept until a client connects, then starts a receive thread for it.
        /// socketSend and thReceive are overwritten on each new connection, so Send and Destroy
        /// reach only the latest one. Errors from Accept are logged, and the loop then rechecks
        /// isDestroy and server.
        /// </summary>
        private void Listen()
        {
            while (!isDestroy)
            {
                try
                {
                    if (server == null)
                    {
                        return;
                    }
                    socketSend = server.Accept();
                    Singleton<EVLELIX>.Instance().SDKLog(socketSend.RemoteEndPoint + ":连接成功");
                    thReceive = new Thread(Receive);
                    thReceive.IsBackground = true;
                    // SendTimeout is in milliseconds, so a blocking send on this socket times out
                    // after 60 ms.
                    socketSend.SendTimeout = 60;
                    thReceive.Start(socketSend);
                    Singleton<EVLELIX>.Instance().FireMessage("EVLELIX_SOCKET_Success", "");
                }
                catch (Exception ex)
                {
                    Singleton<EVLELIX>.Instance().SDKLog("socket: fail" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns at once and queues the write to the thread pool. The text is UTF-8 encoded with
        /// a trailing '|' delimiter. Nothing is queued while no client is connected, and send
        /// errors are only logged.
        /// </summary>
        public void Send(string msg)
        {
            try
            {
                if (socketSend != null && socketSend.Connected)
                {
                    ThreadPool.QueueUserWorkItem(obj =>
                    {
                        try
                        {
                            byte[] arrClientSendMsg = Encoding.UTF8.GetBytes(msg + "|");
                            socketSend.Send(arrClientSendMsg);
                            Singleton<EVLELIX>.Instance().SDKLog("sendMsg = " + msg);
                        }
                        catch (Exception ex)
                        {
                            Singleton<EVLELIX>.Instance().SDKError("MyTcpSend fail:" + ex.Message);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Singleton<EVLELIX>.Instance().SDKError("MyTcpSend fail:" + ex.Message);
            }
        }

        /// <summary>
        /// Reads up to 10 KB per call and passes each chunk to RecGameMsg as one string, exactly as
        /// the stream delivers it. A zero-length read means the peer has closed, so the socket is
        /// closed and the thread ends.
        /// </summary>
        private void Receive(object o)
        {
            var socket = o as Socket;
            while (!isDestroy)
            {
                try
                {
                    if (socket == null)
                    {
                        return;
                    }
                    //创建1个byte类型的缓存区  
                    byte[] arrServerRecvMsg = new byte[1024 * 10];
                    //将接受到的数据存入到输入  arrServerRecvMsg中,并返回真正接受到的数据的长度
                    int length = socket.Receive(arrServerRecvMsg);
                    if (length == 0)
                    {
                        socket.Close();
                        return;
                    }
                    string strSRecMsg = Encoding.UTF8.GetString(arrServerRecvMsg, 0, length);
                    Singleton<EVLELIX>.Instance().SDKLog(socket.RemoteEndPoint + ":" + strSRecMsg);
                    Singleton<EVLELIX>.Instance().RecGameMsg(strSRecMsg);
                }
                catch (Exception ex)
                {
                    Singleton<EVLELIX>.Instance().SDKError("Receive fail:" + ex.Message);
                    socket.Close();
                    return;
                }
            }
        }

        /// <summary>
        /// Each socket step is wrapped on its own, so an exception from Shutdown still lets Close
        /// and Dispose run. The fields are nulled afterwards, so Listen sees server as null and
        /// returns.
        /// </summary>
        public void Destroy()
        {
            try
            {
                isDestroy = true;
                if (server != null)
                {
                    try
                    {
                        server.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    try
                    {
                        server.Close();
                    }
                    catch { }
                    try
                    {
                        server.Dispose();
                    }
                    catch { }
                    server = null;
                }
                if (socketSend != null)
                {
                    try
                    {
                        socketSend.Shutdown(SocketShutdown.Both);
                    }
                    catch { }
                    try
                    {
                        socketSend.Close();
                    }
                    catch { }
                    try
                    {
                        socketSend.Dispose();
                    }
                    catch { }
                    socketSend = null;
                }

                if (thListen != null)
                {
                    try
                    {
                        thListen.Abort();
                    }
                    catch { }
                    thListen = null;
                }
                if (thReceive != null)
                {
                    try
                    {
                        thReceive.Abort();
                    }
                    catch { }
                    thReceive = null;
                }
            }
            catch (Exception ex)
            {
                Singleton<EVLELIX>.Instance().SDKLog(ex.Message);
            }
        }
    }
}
