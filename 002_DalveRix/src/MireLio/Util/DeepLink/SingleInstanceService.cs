/*
 * Keeps one running copy per app key. acquire takes a named mutex; the copy that created it calls
 * startListening, while a later copy calls sendToRunningInstance to pass its argument over a named
 * pipe and exits. Both sides use the pipe name set by acquire, so acquire must run first. Each
 * connection carries one line of text.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace MireLio.Util.DeepLink {
    public static class SingleInstanceService {
        /// <summary>
        /// Held in a static field so the mutex, owned from creation, stays referenced for the life
        /// of the process.
        /// </summary>
        private static Mutex mutex;
        private static string pipeName;

        /// <summary>
        /// Returns true when this process is the primary instance and must start listening; false when
        /// another instance already holds the mutex, in which case the caller should call
        /// <see cref="sendToRunningInstance"/> and exit.
        /// </summary>
        public static bool acquire(string appKey) {
            pipeName = $"{appKey}-pipe";
            mutex = new Mutex(true, $"{appKey}-mutex", out bool createdNew);
            return createdNew;
        }

        public static void sendToRunningInstance(string message) {
            try {
                using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out)) {
                    // Waits up to 2000 ms for the listener. A timeout is caught and logged, and
                    // the message is then dropped.
                    client.Connect(2000);
                    using (var writer = new StreamWriter(client) { AutoFlush = true }) {
                        writer.WriteLine(message ?? string.Empty);
                    }
                }
            } catch (Exception ex) {
                Helpers.log($"SingleInstanceService.sendToRunningInstance() error: {ex.Message}");
            }
        }

        /// <summary>
        /// Spawns a daemon thread that accepts one message per connection. The callback runs on that
        /// background thread — callers with UI to update must marshal via
        /// <c>Application.Current.Dispatcher.Invoke</c> themselves.
        /// </summary>
        public static void startListening(Action<string> onMessageReceived) {
            var listener = new Thread(() => listenLoop(onMessageReceived)) {
                IsBackground = true
            };
            listener.Start();
        }

        private static void listenLoop(Action<string> onMessageReceived) {
            while (true) {
                try {
                    // A new server stream is made for each connection, and after a message or an
                    // error the loop opens another one.
                    using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In)) {
                        server.WaitForConnection();
                        using (var reader = new StreamReader(server)) {
                            // ReadLine returns null if the client disconnects without sending a
                            // line, and that null is passed on to the callback.
                            string message = reader.ReadLine();
                            onMessageReceived?.Invoke(message);
                        }
                    }
                } catch (Exception ex) {
                    Helpers.log($"SingleInstanceService.listenLoop() error: {ex.Message}");
                }
            }
        }
    }
}
