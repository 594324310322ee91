/*
 * Reads one Twitch channel's IRC chat over a plain TCP socket and shows messages from privileged
 * users as thought text on game visitors registered under those viewers' names. ConnectToChannel
 * opens the socket, sends the login, capability and JOIN lines, then starts ListenForMessages on a
 * background thread. That thread passes each line through ProcessMessage, ParseChatMessage and
 * HasRequiredPermissions. The viewer-to-visitor map is shared between game callers and the reader
 * thread under _lockObject. The reflective display call is queued under _actionLock and run by
 * Unity's Update on the main thread. Disconnect clears the connected flag and closes the streams,
 * which ends the reader loop.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using CrowdControl;
using Il2CppCayplayAI;
using System.Reflection;

namespace CrowdControl
{
    public class TwitchChatIntegration : MonoBehaviour
    {
        private static TwitchChatIntegration _instance;
        private static readonly object _instanceLock = new object();
        
        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two threads from both creating a GameObject. If creation throws,
        /// the catch stores a plain instance that is not attached to any GameObject.
        /// </summary>
        public static TwitchChatIntegration Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            try
                            {
                                GameObject go = new GameObject("TwitchChatIntegration");
                                
                                // Use the Type-based AddComponent if available
                                var addComponentMethod = typeof(GameObject).GetMethod("AddComponent", new Type[] { typeof(Type) });
                                // The AddComponent(Type) overload is found by reflection and used
                                // when present; otherwise the generic call is made.
                                if (addComponentMethod != null)
                                {
                                    // The "as" cast gives null if the returned component is not a
                                    // TwitchChatIntegration, and the null check below skips
                                    // DontDestroyOnLoad in that case.
                                    _instance = addComponentMethod.Invoke(go, new object[] { typeof(TwitchChatIntegration) }) as TwitchChatIntegration;
                                }
                                else
                                {
                                    // Fallback to direct call
                                    _instance = go.AddComponent<TwitchChatIntegration>();
                                }
                                
                                if (_instance != null)
                                {
                                    // Keeps the host object across scene loads, so the socket and
                                    // the visitor map outlive a scene change.
                                    UnityEngine.Object.DontDestroyOnLoad(go);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                CrowdControlMod.Instance?.Logger?.Warning("TwitchChatIntegration: Failed to create instance: " + ex.Message);
                                _instance = new TwitchChatIntegration();
                            }
                        }
                    }
                }
                return _instance;
            }
        }

        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;
        private Thread _chatThread;
        /// <summary>
        /// Written by the calling thread and by Disconnect, and read by the reader thread's loop
        /// condition; setting it to false makes that loop stop.
        /// </summary>
        private bool _isConnected = false;
        private string _currentChannel = "";
        /// <summary>
        /// Keys are lower-cased viewer names, so lookups ignore case; read and written only inside
        /// lock(_lockObject).
        /// </summary>
        private Dictionary<string, AIBrain> _viewerVisitors = new Dictionary<string, AIBrain>();
        
        // Thread-safe locking
        private readonly object _lockObject = new object();

        /// <summary>
        /// Filled from the reader thread by QueueMainThreadAction and emptied by Update each frame.
        /// </summary>
        private readonly Queue<Action> _mainThreadActions = new Queue<Action>();
        private readonly object _actionLock = new object();

        private const string TWITCH_IRC_SERVER = "irc.chat.twitch.tv";
        private const int TWITCH_IRC_PORT = 6667;
        private const string BOT_NAME = "justinfan1337"; // Anonymous read-only connection
        
        /// <summary>
        /// Calling again with the same channel while connected, ignoring case (for example "Foo"
        /// then "foo"), only logs. A different channel first disconnects the old socket and then
        /// connects to the new one.
        /// </summary>
        public void ConnectToChannel(string channelName)
        {
            if (_isConnected && _currentChannel.Equals(channelName, StringComparison.OrdinalIgnoreCase))
            {
                CrowdControlMod.Instance.Logger.Msg("Already connected to " + channelName);
                return;
            }
            
            if (_isConnected)
            {
                Disconnect();
            }
            
            _currentChannel = channelName;
            ConnectToTwitch();
        }
        
        private void ConnectToTwitch()
        {
            try
            {
                
                _client = new TcpClient();
                // The host can be overridden by the CROWDCONTROL_CHAT_HOST environment variable;
                // the port is always 6667, the plain-text IRC port.
                _client.Connect(Environment.GetEnvironmentVariable("CROWDCONTROL_CHAT_HOST") ?? TWITCH_IRC_SERVER, TWITCH_IRC_PORT);
                
                _reader = new StreamReader(_client.GetStream());
                // AutoFlush sends each command line as soon as it is written; without it the login
                // lines would wait in the writer's buffer.
                _writer = new StreamWriter(_client.GetStream())
                {
                    AutoFlush = true
                };
                
                _writer.WriteLine($"PASS SCHMUSTER"); // Read-only connection
                _writer.WriteLine($"NICK {BOT_NAME}");
                // Request tags capability to get user permissions
                _writer.WriteLine("CAP REQ :twitch.tv/tags twitch.tv/commands");
                // Lines go out in IRC login order: PASS and NICK, then the capability request,
                // then JOIN. The tags capability is what adds the @tag prefix that
                // ParseChatMessage reads for permissions.
                _writer.WriteLine($"JOIN #{_currentChannel}");
                
                // Must be set before the thread starts, because ListenForMessages exits its loop
                // at once while the flag is false.
                _isConnected = true;
                CrowdControlMod.Instance.Logger.Msg($"Successfully connected to Twitch chat: {_currentChannel}");
                
                // A background thread does not keep the process alive when the game exits.
                _chatThread = new Thread(ListenForMessages)
                {
                    IsBackground = true
                };
                _chatThread.Start();
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error("Failed to connect to Twitch: " + ex.Message);
                CrowdControlMod.Instance.Logger.Error("Stack trace: " + ex.StackTrace);
                // After any failure the flag stays false, so a later ConnectToChannel call tries a
                // fresh connection.
                _isConnected = false;
                _client?.Close();
            }
        }
        
        private void ListenForMessages()
        {
            // Records which client this thread was started for, so the finally block can tell
            // whether a newer connection has replaced it.
            var client = _client;
            try
            {
                while (_isConnected && _client?.Connected == true)
                {
                    // ReadLine blocks until a full line arrives; a null result means the server
                    // closed the stream.
                    string message = _reader.ReadLine();
                    if (message == null)
                    {
                        break;
                    }
                    
                    
                    // Runs on this background thread, not on Unity's main thread, which is why
                    // display work is queued.
                    ProcessMessage(message);
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error("Error reading from Twitch chat: " + ex.Message);
                CrowdControlMod.Instance.Logger.Error("Stack trace: " + ex.StackTrace);
            }
            finally
            {
                // The server ended this connection: release it, so the channel can be joined again.
                if (_isConnected && _client == client) Disconnect();
            }
        }
        
        /// <summary>
        /// PING is answered with PONG so the server keeps the connection open. Capability replies
        /// are dropped, and any other line is parsed only if it contains "PRIVMSG" anywhere.
        /// </summary>
        private void ProcessMessage(string rawMessage)
        {
            try
            {
                if (rawMessage.StartsWith("PING"))
                {
                    // The null-conditional call covers a writer already cleared by Disconnect.
                    _writer?.WriteLine("PONG :tmi.twitch.tv");
                    return;
                }
                
                if (rawMessage.StartsWith(":tmi.twitch.tv CAP"))
                {
                    return;
                }
                
                if (rawMessage.Contains("PRIVMSG"))
                {
                    ParseChatMessage(rawMessage);
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error("Error processing message: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Splits off the tags, takes the sender's name, checks permissions, takes the text after
        /// the first " :" and cuts it to 200 characters. It then hands the text to the visitor
        /// registered for that sender, if there is one.
        /// </summary>
        private void ParseChatMessage(string rawMessage)
        {
            try
            {
                
                // Twitch messages with tags look like:
                // @tag1=value1;tag2=value2 :username!username@username.tmi.twitch.tv PRIVMSG #channel :message
                // Messages without tags:
                // :username!username@username.tmi.twitch.tv PRIVMSG #channel :message
                
                // Check if message has minimum required parts
                string[] parts = rawMessage.Split(' ');
                // Fewer than four space-separated tokens cannot hold a prefix, the PRIVMSG
                // command, a channel and the text.
                if (parts.Length < 4)
                {
                    return;
                }
                
                string tags = "";
                string messagePart = rawMessage;
                
                // Extract tags if present
                if (rawMessage.StartsWith("@"))
                {
                    int tagsEnd = rawMessage.IndexOf(' ');
                    if (tagsEnd > 0)
                    {
                        tags = rawMessage.Substring(1, tagsEnd - 1);
                        messagePart = rawMessage.Substring(tagsEnd + 1);
                    }
                }
                
                // Extract username from the username!username@username.tmi.twitch.tv format
                string[] messageParts = messagePart.Split(' ');
                string userPart = messageParts[0].Substring(1); // Remove leading ':'
                string username = userPart.Split('!')[0]; // Get just the username
                
                // If no tags were found, check if this is from the streamer (channel owner)
                if (string.IsNullOrEmpty(tags))
                {
                    // If the username matches the channel name, this is the streamer
                    if (username.Equals(_currentChannel, StringComparison.OrdinalIgnoreCase))
                    {
                        // Manually add streamer tag since Twitch isn't providing it
                        tags = "streamer=1";
                    }
                    else
                    {
                        // With no tags and no streamer match, tags stays empty, so the permission
                        // check below denies this user.
                        CrowdControlMod.Instance.Logger.Msg($"No @ tags found and not from streamer {_currentChannel}");
                    }
                }
                
                // Check user permissions from tags
                bool hasPermissions = HasRequiredPermissions(tags);
                if (!hasPermissions)
                {
                    return; // Silently ignore users without permissions
                }
                
                // Find the "PRIVMSG #channel :" part and extract everything after it
                int privmsgIndex = messagePart.IndexOf(" :");
                // With the tags removed, the first " :" in messagePart is the one before the text,
                // so "...PRIVMSG #chan :hi" yields "hi". If " :" is absent, IndexOf gives -1 and
                // messageIndex becomes 1; if " :" ends the line, messageIndex equals the length.
                // Both cases are rejected below.
                int messageIndex = privmsgIndex + 2; // Skip past the " :" part
                
                // Make sure we found valid content
                if (messageIndex < 2 || messageIndex >= messagePart.Length) {
                    return;
                }
                
                // Extract and clean the message
                string chatMessage = messagePart.Substring(messageIndex);
                
                // Validate message content
                if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(chatMessage))
                {
                    return;
                }
                
                // Limit message length to prevent issues with very long messages
                if (chatMessage.Length > 200) {
                    // A longer message keeps its first 200 characters plus "...", so at most 203
                    // characters are shown.
                    chatMessage = chatMessage.Substring(0, 200) + "...";
                }
                
                // RegisterVisitor and UnregisterVisitor can change the map from other threads, so
                // the lookup happens under the same lock.
                lock (_lockObject)
                {
                    // Find the visitor that might be associated with this username
                    if (_viewerVisitors.TryGetValue(username.ToLower(), out AIBrain visitor))
                    {
                        // Only queues the display work, so the lock is held briefly.
                        DisplayChatAsThought(visitor, username, chatMessage);
                    }
                    else
                    {
                        CrowdControlMod.Instance.Logger.Msg($"No visitor found for {username}");
                    }
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error("Error parsing chat message: " + ex.Message);
                CrowdControlMod.Instance.Logger.Error("Stack trace: " + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Returns true at the first granting tag: streamer=1 (added above for the channel owner),
        /// mod=1, subscriber=1, or a badge of type vip, moderator or subscriber. Values other than
        /// exactly "1" grant nothing, and anything else, including an exception, returns false. For
        /// example, "badges=vip/1;mod=0" passes through the badge.
        /// </summary>
        private bool HasRequiredPermissions(string tags)
        {
            try
            {
                // If no tags provided, deny permission for security
                if (string.IsNullOrWhiteSpace(tags))
                {
                    CrowdControlMod.Instance.Logger.Msg("No tags provided, denying permissions");
                    return false;
                }
                
                // Parse tags to find user permissions
                string[] tagPairs = tags.Split(';');
                foreach (string tagPair in tagPairs)
                {
                    string[] keyValue = tagPair.Split('=');
                    // Pairs with no '=' or more than one '=' are skipped; "badges=" splits into
                    // two parts but fails the non-empty check below.
                    if (keyValue.Length == 2)
                    {
                        string key = keyValue[0];
                        string value = keyValue[1];
                        
                        // Check for streamer status
                        if (key == "streamer" && value == "1")
                        {
                            return true;
                        }
                        
                        // Check for moderator status
                        if (key == "mod" && value == "1")
                        {
                            return true;
                        }
                        
                        // Check for subscriber status
                        if (key == "subscriber" && value == "1")
                        {
                            return true;
                        }
                        
                        // Check for VIP status via badges
                        if (key == "badges" && !string.IsNullOrEmpty(value))
                        {
                            string[] badges = value.Split(',');
                            foreach (string badge in badges)
                            {
                                // Badges are written as type/version, such as "subscriber/12";
                                // only the type part is compared.
                                string[] badgeParts = badge.Split('/');
                                if (badgeParts.Length == 2)
                                {
                                    string badgeType = badgeParts[0];
                                    // VIP, moderator, or subscriber badges
                                    if (badgeType == "vip" || badgeType == "moderator" || badgeType == "subscriber")
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                
                // No permissions found
                return false;
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error("Error checking user permissions: " + ex.Message);
                return false; // Deny permission on error for security
            }
        }
        
        /// <summary>
        /// The null checks run on the reader thread when the message arrives, while the reflective
        /// call runs later, in Update, on the main thread.
        /// </summary>
        private void DisplayChatAsThought(AIBrain visitor, string username, string message)
        {
            try
            {
                if (visitor != null && visitor.ThoughtsSystem != null)
                {
                    // Call cqw via reflection on main thread to display chat
                    QueueMainThreadAction(() => {
                        try 
                        {
                            // The method named "cqw" is looked up by name on each call. Invoke
                            // throws if its parameters do not accept a string and a bool, and the
                            // catch below logs that.
                            var thoughtsType = visitor.ThoughtsSystem.GetType();
                            var method = thoughtsType.GetMethod("cqw", BindingFlags.Public | BindingFlags.Instance);
                        
                            if (method != null)
                            {
                                // The text is shown as "username: message", for example "bob: hi".
                                method.Invoke(visitor.ThoughtsSystem, new object[] { $"{username}: {message}", true });
                            }
                            else
                            {
                                CrowdControlMod.Instance.Logger.Warning("TwitchChatIntegration: cqw method not found on ThoughtsSystem");
                            }
                        }
                        catch (Exception ex)
                        {
                            CrowdControlMod.Instance.Logger.Error("Error displaying chat text: " + ex.Message);
                            CrowdControlMod.Instance.Logger.Error("Stack trace: " + ex.StackTrace);
                        }
                    });
                }
                else
                {
                    CrowdControlMod.Instance.Logger.Warning($"Cannot display chat - visitor or ThoughtsSystem is null");
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error("Error displaying chat as thought: " + ex.Message);
                CrowdControlMod.Instance.Logger.Error("Stack trace: " + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Lower-casing the name makes lookups ignore case. Registering the same name again
        /// replaces the earlier visitor, and blank names or a null visitor are ignored.
        /// </summary>
        public void RegisterVisitor(string viewerName, AIBrain visitor)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(viewerName) || visitor == null)
                {
                    return;
                }
                
                lock (_lockObject)
                {
                    _viewerVisitors[viewerName.ToLower()] = visitor;
                }
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error("Error registering visitor: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Removing a name that is not in the map changes nothing, but the message is logged either
        /// way.
        /// </summary>
        public void UnregisterVisitor(string viewerName)
        {
            lock (_lockObject)
            {
                _viewerVisitors.Remove(viewerName.ToLower());
                CrowdControlMod.Instance.Logger.Msg($"Unregistered visitor for {viewerName}");
            }
        }
        
        /// <summary>
        /// The flag is cleared first, so the reader loop stops and its finally block does not call
        /// Disconnect a second time. A repeat call finds the fields already null and only logs.
        /// </summary>
        public void Disconnect()
        {
            _isConnected = false;
            
            try
            {
                // Closing the connection ends the background reader thread
                _writer?.Close();
                _reader?.Close(); 
                _client?.Close();
            }
            catch (Exception ex)
            {
                CrowdControlMod.Instance.Logger.Error("Error disconnecting: " + ex.Message);
            }
            finally
            {
                // The thread is not joined; it ends by itself when its read fails or its loop sees
                // the cleared flag.
                _chatThread = null;
                _writer = null;
                _reader = null;
                _client = null;
            }
            
            CrowdControlMod.Instance.Logger.Msg("Disconnected from Twitch chat");
        }
        
        // Unity destroy callback
        private void OnDestroy()
        {
            // Closes the socket when the host object is destroyed.
            Disconnect();
        }
        
        // Unity quit callback
        private void OnApplicationQuit()
        {
            // Also runs on quit; if OnDestroy runs as well, the second call only logs.
            Disconnect();
        }
        
        /// <summary>
        /// Can be called from any thread; only the queue itself is locked.
        /// </summary>
        private void QueueMainThreadAction(Action action)
        {
             lock (_actionLock)
             {
                  _mainThreadActions.Enqueue(action);
             }
        }
        
        private void Update()
        {
             // Process actions queued for the main thread
             lock (_actionLock)
             {
                  // Empties the whole queue each frame while holding the lock, so
                  // QueueMainThreadAction waits until draining ends. Each action has its own
                  // try/catch, so one failing action does not stop the ones after it.
                  while (_mainThreadActions.Count > 0)
                  {
                       Action action = _mainThreadActions.Dequeue();
                       try
                       {
                            action?.Invoke();
                       }
                       catch (Exception ex)
                       {
                            CrowdControlMod.Instance.Logger.Error("Error executing main thread action: " + ex.Message);
                       }
                  }
              }
         }
    }
}
