/*
 * Runs a line-based JSON protocol over TCP. A background thread reads lines, and every connect
 * result, line and close is queued as an action that Service runs on its calling thread.
 * SendOperation gives each request a rising id and writes {op, id, data}. Replies carry id, ret
 * and data and complete the stored request; events carry ev and data and go to OnEvent. Every
 * queued action first checks that its TcpClient is still the current one, so late actions from a
 * dropped connection do nothing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;
using MMO.Client.Unity.Reseption;
using MMO.Common;

namespace MMO.Client.Unity
{
    /// <summary>
    /// Соединение с сервером: TCP "host:port", один JSON-объект на строку.
    /// Ответы и события читает фоновый поток, а раздаёт Service() в главном потоке.
    /// </summary>
    public class Peer
    {
        TcpClient m_client;
        StreamWriter m_writer;
        int m_lastRequestId;
        readonly ConcurrentQueue<Action> m_queue = new ConcurrentQueue<Action>();
        /// <summary>
        /// Pending requests by id. SendOperation adds to it, Dispatch removes from it, and Drop
        /// clears it, so a reconnect discards waiting completions without calling them.
        /// </summary>
        readonly Dictionary<int, KeyValuePair<IOperationHandler, Action<IOperationHandler, EOpRet>>> m_requests =
            new Dictionary<int, KeyValuePair<IOperationHandler, Action<IOperationHandler, EOpRet>>>();

        public ERcConnectState ConnectState { get; private set; }

        public event Action<ERcConnectState> OnChangeConnectState;

        public void Connect(string address)
        {
            // Closing the previous client first makes its queued actions fail the current-client
            // check.
            Drop();
            ChangeState(ERcConnectState.Connecting);
            var client = new TcpClient();
            m_client = client;
            try
            {
                // Host and port are split at the last colon: "name:7000" gives host "name" and
                // port 7000. A missing colon or a bad port throws here and is reported as a close.
                int iSplit = address.LastIndexOf(':');
                client.ConnectAsync(address.Substring(0, iSplit), int.Parse(address.Substring(iSplit + 1))).ContinueWith(t =>
                {
                    // The continuation may run off the main thread, so it only queues work. The
                    // reader thread starts before OnConnected is queued.
                    if (t.IsFaulted)
                    {
                        m_queue.Enqueue(() => OnClosed(client));
                        return;
                    }
                    new Thread(() => Read(client)) { IsBackground = true }.Start();
                    m_queue.Enqueue(() => OnConnected(client));
                });
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Connect " + address + ": " + e.Message);
                m_queue.Enqueue(() => OnClosed(client));
            }
        }

        public void Disconnect()
        {
            // Unlike the reader's close, this closes at once rather than through the queue.
            if (m_client != null)
                OnClosed(m_client);
        }

        /// <summary>
        /// Раздаёт пришедшие ответы и события; вызывается каждый кадр.
        /// </summary>
        public void Service()
        {
            Action action;
            // Runs everything queued before or during the drain, until the queue is empty.
            while (m_queue.TryDequeue(out action))
                action();
        }

        public void SendOperation<THandler>(string strName, object data, Action<IOperationHandler, EOpRet> callback,
            Action<THandler> onSuccess = null) where THandler : IOperationHandler, new()
        {
            var handler = new THandler();
            Action<IOperationHandler, EOpRet> done = (h, ret) =>
            {
                if (ret == EOpRet.Success && onSuccess != null)
                    onSuccess((THandler)h);
                if (callback != null)
                    callback(h, ret);
            };

            // When not connected, the handler gets NotConnected with no data, so Response keeps
            // its default, and the completion runs synchronously inside this call.
            if (ConnectState != ERcConnectState.Connected)
            {
                handler.OnResponse(EOpRet.NotConnected, null);
                done(handler, EOpRet.NotConnected);
                return;
            }

            // Ids start at 1 and grow for the life of this Peer, across reconnects.
            int id = ++m_lastRequestId;
            m_requests[id] = new KeyValuePair<IOperationHandler, Action<IOperationHandler, EOpRet>>(handler, done);
            // If writing fails, Write disconnects, which clears m_requests, so this request's
            // completion never runs.
            Write(new Dictionary<string, object> { { "op", strName }, { "id", id }, { "data", data } });
        }

        protected void Write(object message)
        {
            try
            {
                m_writer.WriteLine(JsonSerializer.Serialize(message, StaticDb.JsonOptions));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Send: " + e.Message);
                Disconnect();
            }
        }

        protected virtual void OnEvent(string strName, string data)
        {
        }

        void Read(TcpClient client)
        {
            try
            {
                var reader = new StreamReader(client.GetStream());
                string line;
                // ReadLine returns null when the server closes the stream. A read exception also
                // ends the loop, and in both cases a close is queued.
                while ((line = reader.ReadLine()) != null)
                {
                    // The copy is needed because line lives outside the loop, and the lambda would
                    // otherwise see its later value.
                    string message = line;
                    m_queue.Enqueue(() => Dispatch(client, message));
                }
            }
            catch (Exception)
            {
            }
            m_queue.Enqueue(() => OnClosed(client));
        }

        void Dispatch(TcpClient client, string line)
        {
            if (client != m_client)
                return;

            using (var doc = JsonDocument.Parse(line))
            {
                var root = doc.RootElement;
                JsonElement data;
                // data is kept as raw JSON text for the handler or event to parse; absent data
                // gives null.
                string strData = root.TryGetProperty("data", out data) ? data.GetRawText() : null;

                JsonElement ev;
                // A message with ev is an event and never completes a request.
                if (root.TryGetProperty("ev", out ev))
                {
                    OnEvent(ev.GetString(), strData);
                    return;
                }

                int id = root.GetProperty("id").GetInt32();
                var ret = (EOpRet)root.GetProperty("ret").GetInt32();
                KeyValuePair<IOperationHandler, Action<IOperationHandler, EOpRet>> request;
                // Replies with unknown or already answered ids are dropped. The handler parses
                // data before the completion runs, so onSuccess sees the filled Response.
                if (m_requests.Remove(id, out request))
                {
                    request.Key.OnResponse(ret, strData);
                    request.Value(request.Key, ret);
                }
            }
        }

        void OnConnected(TcpClient client)
        {
            if (client != m_client)
                return;
            // The writer exists only after this point, and SendOperation refuses by state until
            // then.
            m_writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
            ChangeState(ERcConnectState.Connected);
        }

        void OnClosed(TcpClient client)
        {
            if (client != m_client)
                return;
            Drop();
            ChangeState(ERcConnectState.Disconnected);
        }

        /// <summary>
        /// Закрывает соединение и забывает ждущие ответа запросы.
        /// </summary>
        void Drop()
        {
            if (m_client != null)
                m_client.Close();
            m_client = null;
            m_writer = null;
            m_requests.Clear();
        }

        void ChangeState(ERcConnectState state)
        {
            // Setting the current state again raises no event.
            if (ConnectState == state)
                return;
            ConnectState = state;
            if (OnChangeConnectState != null)
                OnChangeConnectState(state);
        }

        public static T Parse<T>(string data) where T : new()
        {
            // Both null data and a JSON null give a new T, so callers never get null.
            // Parse<ItemMoved>("null") returns a default-constructed ItemMoved.
            return (data == null ? default(T) : JsonSerializer.Deserialize<T>(data, StaticDb.JsonOptions)) ?? new T();
        }
    }

    /// <summary>
    /// Обработчик ответа, разбирающий данные в класс ответа.
    /// </summary>
    public class OperationHandler<T> : IOperationHandler where T : new()
    {
        public T Response = new T();

        public void OnResponse(EOpRet retCode, string data)
        {
            // Without data, Response keeps its initial new T().
            if (data != null)
                Response = Peer.Parse<T>(data);
        }
    }
}
