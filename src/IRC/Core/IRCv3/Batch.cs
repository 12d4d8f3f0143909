using System.Collections.Generic;

namespace ZensaLix.IRC.Core.IRCv3
{
    /// <summary>
    /// One open IRCv3 batch: its reference id, type and the label of the request it answers, and
    /// the lines held back until the batch closes.
    /// </summary>
    internal sealed class Batch
    {
        internal Batch(string id, string type, string label)
        {
            Id = id;
            Type = type;
            Label = label;
        }

        internal string Id { get; }

        internal string Type { get; }

        internal string Label { get; }

        /// <summary>
        /// Each held line as decoded text and as raw bytes, in the order received.
        /// </summary>
        internal List<KeyValuePair<string, string>> Lines { get; } = new List<KeyValuePair<string, string>>();
    }

    /// <summary>
    /// Holds the lines of open batches ("BATCH +id" to "BATCH -id") on each server and hands them
    /// to the line reader when their batch closes.
    /// </summary>
    internal static class Batches
    {
        internal static void Add(Server server, string id, string type, string label)
        {
            lock (server.Batches)
            {
                server.Batches[id] = new Batch(id, type, label);
            }
        }

        /// <summary>
        /// Holds the line back when its batch is open. False means no such batch, and the line is
        /// handled at once.
        /// </summary>
        internal static bool Queue(Server server, string id, string line, string rawLine)
        {
            lock (server.Batches)
            {
                Batch batch;
                if (!server.Batches.TryGetValue(id, out batch))
                    return false;
                batch.Lines.Add(new KeyValuePair<string, string>(line, rawLine));
                return true;
            }
        }

        /// <summary>
        /// Closes the batch and reads its lines in order. The batch is gone by then, so its lines
        /// are not held again.
        /// </summary>
        internal static void Proccess(Server server, string id)
        {
            Batch batch;
            lock (server.Batches)
            {
                if (!server.Batches.TryGetValue(id, out batch))
                    return;
                server.Batches.Remove(id);
            }

            for (var i = 0; i < batch.Lines.Count; i++)
                Options.Options.MainForm.IrcCore.ReadLine(server, new ServerEventArgs.ReadLineEventArgs(server, batch.Lines[i].Key, batch.Lines[i].Value, false));
        }
    }
}
