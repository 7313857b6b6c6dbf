/*
 * Maintains one SignalR hub connection together with a set of message-type group subscriptions,
 * and forwards "onApplicationEvent" hub messages to the ApplicationEventMessageReceived event.
 * Connect builds the connection, attaches its events and the hub handler, starts it, then joins a
 * fixed group and rejoins every stored subscription. Subscribe and Unsubscribe change
 * _subscriptions under _syncRoot and call the hub at once only while connected; during a reconnect
 * they queue the change, and Connection_Reconnected drains the queue. A close while _keepAlive is
 * set tears the connection down and rebuilds it two seconds later; Disconnect, also reached
 * through Dispose, clears _keepAlive first.
 */
using MineVik.MessagingServer.Logging;
using MineVik.MessagingServer.Models;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace MineVik.MessagingServer
{
    public class SignalRClient : IDisposable
    {
        /// <summary>
        /// Sent as both the message type and the key of the group that is joined after each start
        /// that did not fault.
        /// </summary>
        private const int UnassignedGroup = 42;

        /// <summary>
        /// _connection, _hub and _hook are replaced on every Connect and set to null by Disconnect;
        /// _hook is the registration returned by On and is disposed to remove the handler.
        /// </summary>
        private HubConnection _connection;
        private IHubProxy _hub;
        private IDisposable _hook;        
        /// <summary>
        /// Keyed by Subscription.Key, this is the desired subscription set; it is kept across
        /// disconnects and rejoined as a whole after each start.
        /// </summary>
        private Dictionary<string, Subscription> _subscriptions = new Dictionary<string, Subscription>();
        /// <summary>
        /// Both pending lists hold changes made while reconnecting; ProcessPendingSubscriptions
        /// applies unsubscriptions first, then subscriptions.
        /// </summary>
        private List<Subscription> _pendingSubscriptions = new List<Subscription>();
        private List<Subscription> _pendingUnsubscriptions = new List<Subscription>();
        /// <summary>
        /// Guards _subscriptions and both pending lists; every read or write of them goes through
        /// this lock.
        /// </summary>
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Lets Disconnect cancel the blocking Wait at the end of Connect.
        /// </summary>
        private CancellationTokenSource _openConnectionCancelTokenSource;
        private string _serverUri;
        private string _hub_name;
        private bool _isConnecting = false;
        /// <summary>
        /// Read by Connection_Closed to decide whether to rebuild the connection.
        /// </summary>
        private bool _keepAlive = false;

        public event EventHandler<EventArgs> ClientConnected;
        public event EventHandler<EventArgs> ClientDisconnected;
        public event ApplicationEventMessageReceivedHandler ApplicationEventMessageReceived;

        #region SignalR Control Methods
        /// <summary>
        /// Stores the URI and hub name so the private Connect, which the close handler also calls,
        /// can rebuild the connection without arguments.
        /// </summary>
        public void Connect(String serverUri, String hub)
        {
            _serverUri = serverUri;
            _hub_name = hub;
            Connect();
        }

        private void Connect()
        {
            try
            {
                Assembly _callingAssembly = Assembly.GetCallingAssembly();
                _connection = new HubConnection(_serverUri);

                // The header value is the calling assembly's name, then " v", then its version.
                _connection.Headers.Add("UserAgent", String.Format("{0} v{1}", _callingAssembly.GetName().Name, _callingAssembly.GetName().Version));

                //setup connection events
                AttachSignalRConnectionEvents();

                _hub = _connection.CreateHubProxy(_hub_name);

                //Setup custom subscriptions
                _hook = _hub.On<ApplicationEventMessage>("onApplicationEvent", OnApplicationEventReceived);

                // Set before Start, so any close from here on is treated as unexpected until
                // Disconnect clears it.
                _keepAlive = true;
                _openConnectionCancelTokenSource = new CancellationTokenSource();
                SignalRHttpClient httpClient = new SignalRHttpClient();
                // The continuation runs once the start completes or faults, and Wait blocks the
                // caller until it finishes; a cancelled token makes Wait throw
                // OperationCanceledException, which the outer catch handles.
                _connection.Start(httpClient).ContinueWith(task =>
                {
                    try
                    {
                        // A faulted start skips the group joins and only clears _isConnecting in
                        // the finally block.
                        if (task != null && task.IsFaulted == false)
                        {
                            if (_hub != null)
                            {
                                // Neither this Invoke nor the rejoin is awaited, so Wait returns
                                // without waiting for the server to confirm the joins.
                                _hub.Invoke("joinGroup", UnassignedGroup.ToString(), UnassignedGroup.ToString());
                            }
                            var t1 = Task.Run(() => { RestoreSubscriptions(); });
                        }
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.HandleException(ex);
                    }
                    finally
                    {
                        _isConnecting = false;
                    }

                }).Wait(_openConnectionCancelTokenSource.Token);
            }
            catch (Exception ex)
            {
                // Connect never rethrows, so callers learn of a failed start only through
                // ClientDisconnected or the exception handler.
                ExceptionHandler.HandleException(ex);
            }
        }

        private void OnApplicationEventReceived(ApplicationEventMessage msg)
        {
            // Runs on the connection's receive path; the message is wrapped in
            // ApplicationEventArgs for subscribers.
            if (ApplicationEventMessageReceived != null)
            {
                ApplicationEventMessageReceived(this, new ApplicationEventArgs(msg));
            }
        }

        /// <summary>
        /// _keepAlive is cleared and events are detached before Stop, so stopping does not run
        /// Connection_Closed and schedule a rebuild. _subscriptions is left intact, so a later
        /// Connect rejoins the same groups.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                _keepAlive = false;
                
                //Try and cancel connection thread
                if (_isConnecting) { _openConnectionCancelTokenSource.Cancel(); }
                
                //Cleanup subscriptions
                if (_hook != null)
                {
                    _hook.Dispose();
                    _hook = null;
                }

                if (_hub != null)
                {
                    _hub = null;
                }

                //Cleanup events
                if (_connection != null)
                {
                    DetachSignalRConnectionEvents();
                    _connection.Stop();
                    _connection = null;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion

        #region Hub Methods
        private async Task<Boolean> JoinGroups(IEnumerable<Subscription> subscriptions)
        {
            try
            {
                // Each subscription becomes a Group whose MessageType is the enum's integer as
                // text; for example, a type with value 3 and Id "abc" gives MessageType "3" and
                // GroupKey "abc".
                var groups = subscriptions.Select(x => new Group { MessageType = ((int)x.Type).ToString(), GroupKey = x.Id }).ToList();
                // An empty set sends nothing but still returns true.
                if (groups.Count > 0)
                {
                    await _hub.Invoke("joinGroups", groups);
                }

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Returns false after reporting any failure, including a null _hub, whose
        /// NullReferenceException is caught here.
        /// </summary>
        private async Task<Boolean> JoinGroup(Subscription subscription)
        {
            try
            {
                await _hub.Invoke("joinGroup", ((int)subscription.Type).ToString(), subscription.Id);

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return false;
        }

        private async Task<Boolean> LeaveGroup(Subscription subscription)
        {
            try
            {
                // Leaving sends the subscription's Key, whereas joining sends the type and Id
                // separately.
                await _hub.Invoke("leaveGroup", subscription.Key);
                
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return false;
        }
        #endregion
        #region Custom Methods
        public async Task<Boolean> Subscribe(MessageType messageType)
        {
            try
            {
                // Only Type is set, so Key, which is used for duplicate checks, comes from the
                // Subscription model; a type that is already stored returns false.
                Subscription subscription = new Subscription { Type = messageType };
                if (ContainsSubscription(subscription.Key) == false)
                {
                    if (_hub != null)
                    {
                        // Connected stores the subscription and joins at once, returning the hub
                        // result. Connecting and Disconnected only store it, and
                        // RestoreSubscriptions joins it after the next start. Reconnecting queues
                        // it without storing it.
                        switch (_connection.State)
                        {
                            case ConnectionState.Connected:
                                {
                                    lock (_syncRoot) { _subscriptions.Add(subscription.Key, subscription); }
                                    return await JoinGroup(subscription);
                                    
                                }
                            case ConnectionState.Connecting:
                            case ConnectionState.Disconnected:
                                {
                                    lock (_syncRoot) { _subscriptions.Add(subscription.Key, subscription); }
                                    return true;
                                }
                            case ConnectionState.Reconnecting:
                                {
                                    //Add to pending Subscriptions collection
                                    lock (_syncRoot) { _pendingSubscriptions.Add(subscription); }
                                    return true;
                                }
                            // Any other state records nothing and reports failure.
                            default: { return false; }
                        }
                    }
                    else
                    {
                        // Before Connect or after Disconnect, _hub is null, so the subscription is
                        // only stored for the next start.
                        lock (_syncRoot) { _subscriptions.Add(subscription.Key, subscription); }
                        return true;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                // If another caller adds the same key between the check and the lock, Add throws
                // ArgumentException, and that lands here and yields false.
                ExceptionHandler.HandleException(ex);
            }
            return false;
        }

        /// <summary>
        /// Returns true on every path except the connected case, which passes on LeaveGroup's
        /// result; an unknown type and a caught exception also give true.
        /// </summary>
        public async Task<Boolean> Unsubscribe(MessageType messageType)
        {
            try
            {
                Subscription subscription = new Subscription { Type = messageType };
                if (ContainsSubscription(subscription.Key))
                {
                    if (_hub != null && _connection != null)
                    {
                        switch (_connection.State)
                        {
                            case ConnectionState.Connected:
                                {
                                    lock (_syncRoot) { _subscriptions.Remove(subscription.Key); }
                                    return await LeaveGroup(subscription);
                                }
                            case ConnectionState.Connecting:
                            case ConnectionState.Disconnected:
                                {
                                    lock (_syncRoot) { _subscriptions.Remove(subscription.Key); }
                                    return true;
                                }
                            case ConnectionState.Reconnecting:
                                {
                                    // While queued, the entry stays in _subscriptions until
                                    // ProcessPendingSubscriptions removes it and leaves the group.
                                    lock (_syncRoot) { _pendingUnsubscriptions.Add(subscription); }
                                    return true;
                                }
                            default: { return true; }
                        }
                    }
                    else
                    {
                        lock (_syncRoot) { _subscriptions.Remove(subscription.Key); }
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
            return true;
        }
        #endregion

        #region Restore
        private bool ContainsSubscription(string key)
        {
            lock (_syncRoot) { return _subscriptions.ContainsKey(key); }
        }

        private void RestoreSubscriptions()
        {
            List<Subscription> snapshot;
            // The values are copied under the lock so the hub call works on a stable list outside
            // it; JoinGroups reports its own failures, since its task is not awaited.
            lock (_syncRoot) { snapshot = _subscriptions.Values.ToList(); }
            JoinGroups(snapshot);
        }

        /// <summary>
        /// Unsubscribing comes first; a type unsubscribed and then subscribed again during one
        /// reconnect is removed and left, then re-added and joined, so it ends subscribed.
        /// </summary>
        private void ProcessPendingSubscriptions()
        {
            try
            {
                lock (_syncRoot)
                {
                    while (_pendingUnsubscriptions.Any())
                    {
                        Subscription subscription = _pendingUnsubscriptions.First();
                        if (_subscriptions.ContainsKey(subscription.Key))
                        {
                            _subscriptions.Remove(subscription.Key);
                            // The hub calls started here are not awaited, so the lock is held only
                            // while they are issued.
                            LeaveGroup(subscription);
                        }
                        // Entries are taken from the front one at a time until the list is empty,
                        // whether or not they were applied.
                        _pendingUnsubscriptions.RemoveAt(0);
                    }

                    while (_pendingSubscriptions.Any())
                    {
                        Subscription subscription = _pendingSubscriptions.First();
                        if (_subscriptions.ContainsKey(subscription.Key) == false)
                        {
                            _subscriptions.Add(subscription.Key, subscription);
                            JoinGroup(subscription);
                        }
                        _pendingSubscriptions.RemoveAt(0);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
        #endregion
        #region Events
        private void AttachSignalRConnectionEvents()
        {
            try
            {
                // A null _connection makes this a no-op.
                if (_connection != null)
                {
                    _connection.Closed += Connection_Closed;
                    _connection.ConnectionSlow += Connection_ConnectionSlow;
                    _connection.Error += Connection_Error;
                    _connection.Received += Connection_Received;
                    _connection.Reconnected += Connection_Reconnected;
                    _connection.Reconnecting += Connection_Reconnecting;
                    _connection.StateChanged += Connection_StateChanged;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// There is no null check; Disconnect calls this only after confirming _connection is
        /// non-null.
        /// </summary>
        private void DetachSignalRConnectionEvents()
        {
            try
            {
                _connection.Closed -= Connection_Closed;
                _connection.ConnectionSlow -= Connection_ConnectionSlow;
                _connection.Error -= Connection_Error;
                _connection.Received -= Connection_Received;
                _connection.Reconnected -= Connection_Reconnected;
                _connection.Reconnecting -= Connection_Reconnecting;
                _connection.StateChanged -= Connection_StateChanged;

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Accepts a certificate that has no policy errors. It also accepts one whose only error is
        /// a name mismatch, when its issuer equals "CN=" + a fixed prefix + "-" +
        /// Settings.MessagingServerCertUri + "-CA". Because the comparisons test the whole flags
        /// value, a name mismatch combined with a chain error is rejected.
        /// </summary>
        private bool RemoteServerCertificateValidationCallback(object sender, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                return true;
            }
            else if (sslPolicyErrors == SslPolicyErrors.RemoteCertificateNameMismatch)
            {
				String messagingSystemTitle = String.Format("{0}-{1}", "MisarioMessagingServerSelfHost", Settings.MessagingServerCertUri);
                String caCName = "CN=" + messagingSystemTitle + "-CA";
                return certificate.Issuer == caCName;
            }
            return false;
        }

        private void Connection_StateChanged(StateChange obj)
        {
            Logger.LogEvent(String.Format("SignalR State Changed [Old: {0}, New: {1}]", obj.OldState, obj.NewState));
            // ClientConnected is raised on every change into Connected; Connection_Reconnected
            // raises it as well.
            if (obj.NewState == ConnectionState.Connected)
            {
                if (ClientConnected != null)
                {
                    ClientConnected(this, EventArgs.Empty);
                }
            }
        }

        private void Connection_Reconnecting()
        {
            Logger.LogEvent("SignalR Reconnecting...");
        }

        private void Connection_Reconnected()
        {
            Logger.LogEvent("SignalR Reconnected");
            if (ClientConnected != null)
            {
                ClientConnected(this, EventArgs.Empty);
            }

            // Pending changes are drained on a pool thread so the connection's event thread is not
            // held by the lock or the hub calls.
            Task t = Task.Run(() =>
            {
                ProcessPendingSubscriptions();
            });
        }

        /// <summary>
        /// Raw payloads are ignored; hub messages reach OnApplicationEventReceived through the
        /// proxy registration made in Connect.
        /// </summary>
        private void Connection_Received(String obj)
        {

        }

        private void Connection_Error(Exception obj)
        {
            ExceptionHandler.HandleException(obj);
        }

        private void Connection_ConnectionSlow()
        {
            Logger.LogEvent("SignalR Slow Connection Detected");
        }

        private void Connection_Closed()
        {
            Logger.LogEvent("SignalR Connection CLosed");
            if (ClientDisconnected != null)
            {
                ClientDisconnected(this, EventArgs.Empty);
            }

            // Disconnect clears _keepAlive and tears everything down, then it is set back to true
            // and the task sleeps for two seconds. A user Disconnect during that sleep clears it
            // again, which skips the Connect.
            if (_keepAlive)
            {
                Task t = Task.Run(() =>
                {
                    Disconnect();
                    _keepAlive = true;
                    Thread.Sleep(2000);
                    if (_keepAlive) { Connect(); }
                });
            }
        }
        #endregion
        #region Dispose
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// After the first call, repeated calls do nothing; only the disposing path calls
        /// Disconnect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Disconnect();
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // The finalizer is suppressed because Disconnect has already released the connection.
            GC.SuppressFinalize(this);
        }
        #endregion
        #endregion
    }
}
