/*
 * Checks that Packer splits a long list of messages into size-limited packs and restores them. The
 * constructor gives each test its own copy of the install database and makes it the Database
 * singleton. The test packs 300 log messages with two packers, then checks pack sizes, block
 * order, pack ids and a full unpack round trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Guardian.Shared;
using PrintScout.Communication;
using PrintScout.Messaging;
using Xunit;

namespace PrintScout.Tests
{
    /// <summary>
    /// The Packer of the messages between the client and the server, on a copy of the install database.
    /// </summary>
    public class MessagingTests : IDisposable
    {
        /// <summary>
        /// Found by walking up from the test assembly's folder to the first one holding install.
        /// </summary>
        static readonly string Root = FindRoot();
        readonly string folder = Path.Combine(Path.GetTempPath(), "msgtest-" + Guid.NewGuid().ToString("N"));

        public MessagingTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Root, "install/printscout.sdf"), Path.Combine(folder, "printscout.sdf"));
            // From here the Database singleton works on this copy.
            Database.ConfigureSingletone(folder);
        }

        public void Dispose()
        {
            try { Directory.Delete(folder, true); } catch { }
        }

        static string FindRoot()
        {
            string dir = Path.GetDirectoryName(typeof(MessagingTests).Assembly.Location);
            while (!Directory.Exists(Path.Combine(dir, "install"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        [Fact]
        public void LargeListSplitsIntoPacksUnderTheSizeInOrder()
        {
            // A fixed seed gives the same data on every run.
            Random random = new Random(1);
            List<Message> messages = new List<Message>();
            for (int i = 0; i < 300; i++)
            {
                // 200 random bytes become 268 base64 characters (4 × ceil(200/3)), and random data
                // barely compresses.
                byte[] noise = new byte[200];
                random.NextBytes(noise);
                messages.Add(new LogMessage { SourceToken = new Token("3-AB"), IdLog = i, Notes = Convert.ToBase64String(noise) });
            }

            // 0.99 makes the estimate far too optimistic, so packs are cut down after compressing
            foreach (Packer packer in new[] { new Packer(10240, 0f), new Packer(10240, 0.99f) })
            {
                List<List<Message>> blocks;
                List<string> ids;
                // Pack2 also returns the messages in each pack and an id per pack, in the same
                // order as the packs.
                List<byte[]> packs = packer.Pack2(messages, out blocks, out ids);

                // 300 notes of 268 characters are 80,400 characters, far above 10240 bytes, so one
                // pack cannot hold them.
                Assert.True(packs.Count > 1);
                Assert.All(packs, p => Assert.True(p.Length <= 10240, p.Length.ToString()));
                Assert.Equal(packs.Count, blocks.Count);
                Assert.Equal(messages, blocks.SelectMany(b => b));
                // Each id, from its last '-', must read -1, -2 and so on in pack order.
                Assert.Equal(Enumerable.Range(1, packs.Count).Select(n => "-" + n), ids.Select(id => id.Substring(id.LastIndexOf('-'))));
                List<string> texts;
                // Unpacking the packs in order must give back IdLog 0 to 299.
                Assert.Equal(messages.Select(m => ((LogMessage)m).IdLog),
                    packs.SelectMany(p => packer.Unpack(p, out texts)).Select(m => ((LogMessage)m).IdLog));
            }
        }
    }
}
