using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Guardian.Shared;
using PrintScout.Communication;
using PrintScout.Messaging;
using Xunit;

namespace PrintScout.Tests
{
    /// <summary>
    /// Packer and messages between the client and the server stand-in (stubs/PrintScoutServer, assembly
    /// PrintScoutServer, loaded beside the client's assembly), on a copy of the install database.
    /// </summary>
    public class MessagingTests : IDisposable
    {
        static readonly string Root = FindRoot();
        static readonly Type Core = Assembly.LoadFrom(Path.Combine(Root, "stubs/PrintScoutServer/bin/PrintScoutServer.exe"))
            .GetType("PrintScoutServer.ServerCore");
        readonly string folder = Path.Combine(Path.GetTempPath(), "msgtest-" + Guid.NewGuid().ToString("N"));

        public MessagingTests()
        {
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(Root, "install/printscout.sdf"), Path.Combine(folder, "printscout.sdf"));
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

        /// <summary>Type name and every property, tokens by their text.</summary>
        static string Describe(object message)
        {
            return message.GetType().FullName + string.Concat(message.GetType().GetProperties().OrderBy(p => p.Name)
                .Select(p => " " + p.Name + "=" + Text(p.GetValue(message, null))));
        }

        static string Text(object value)
        {
            return value is DateTime ? ((DateTime)value).ToString("o") : Convert.ToString(value);
        }

        static object CallCore(string method, params object[] args)
        {
            return Core.GetMethod(method).Invoke(null, args);
        }

        [Fact]
        public void ClientReportsUnpackInTheServerWithEveryField()
        {
            Token token = new Token("12-5A7F");
            DateTime when = new DateTime(2024, 3, 5, 10, 20, 30, 400);
            List<Message> messages = new List<Message>
            {
                new QueryResultMessage { CreationDateTime = when, SourceToken = token, IdEquipment = 3, IdQuery = 4, IdQueryResult = 5,
                    Notes = "sem erro", QueryTime = when.AddMinutes(-1), Response = "12345", Successfull = true },
                new LogMessage { CreationDateTime = when, SourceToken = token, IdLog = 7, Code = 1, LogDateTime = when, Notes = "Coleta iniciada" },
                new EquipmentDetected2 { CreationDateTime = when, SourceToken = token, IpAddress = "127.0.0.2", Name = "Printer", OperationToken = "op1", DetectionTime = when, IsUsb = true },
                new DetectEquipmentsDone { CreationDateTime = when, SourceToken = token, OperationToken = "op1", TimeConsumed = TimeSpan.FromSeconds(42) },
            };

            List<List<Message>> blocks;
            List<string> ids;
            List<byte[]> packs = new Packer(10240, 0f).Pack2(messages, out blocks, out ids);
            Assert.Single(packs);

            var received = ((System.Collections.IEnumerable)CallCore("Received", packs[0])).Cast<object>().ToList();
            Assert.All(received, m => Assert.Equal("PrintScoutServer", m.GetType().Assembly.GetName().Name));
            Assert.Equal(messages.Select(Describe), received.Select(Describe));
            Assert.Equal(12, token.SiteId);
        }

        [Fact]
        public void ServerOrdersUnpackInTheClientWithEveryField()
        {
            string orders = Path.Combine(folder, "orders.txt");
            File.WriteAllLines(orders, new[]
            {
                "SaveEquipmentMessage2 IdEquipment=5 IpAddress=127.0.0.1 IdTemplate=2 IsUsb=True",
                "SaveQueryMessage3 IdQuery=8 Question=.1.3.6.1.2.1.43.10.2.1.4.1.1 IdTemplate=2 GeneralCounter=True DataTypeName=int",
                "SaveHtmlQueryMessage3 IdQuery=9 IdTemplate=2 Url=\"http://127.0.0.1:8081/status page\" InitialString1=Total InitialString2=<td> InitialString3=x FinalString=</td> GeneralCounter=False DataTypeName=string",
                "SaveConfigurationMessage ParameterName=CommunicationInterval ParameterValue=00:01:00",
                "DeleteConfigurationMessage ParameterName=Trace",
                "DeleteEquipmentMessage IdEquipment=6",
                "DeleteQueryMessage IdQuery=10",
                "DeactivateClientMessage",
                "UpdateFileDeleteMessage",
            });
            Core.GetProperty("OrdersFile").SetValue(null, orders);
            object serverToken = Activator.CreateInstance(Core.Assembly.GetType("PrintScout.Messaging.Token"), "12-5A7F");
            List<object> sent = File.ReadAllLines(orders).Select(l => CallCore("ParseOrder", l)).ToList();

            List<Message> got = new List<Message>();
            List<string> texts = new List<string>();
            foreach (byte[] pack in (List<byte[]>)CallCore("TakeOrders", serverToken))
            {
                List<string> packTexts;
                got.AddRange(new Packer().Unpack(pack, out packTexts));
                texts.AddRange(packTexts);
            }

            Assert.All(got, m => Assert.Equal("PrintScoutClient", m.GetType().Assembly.GetName().Name));
            Assert.All(got, m => Assert.Equal(12, ((ServerMessage)m).TargetToken.SiteId));
            // every field but the two the server sets when the client asks
            Func<object, string> fields = m => string.Join(" ", Describe(m).Split(' ').Where(f => !f.StartsWith("TargetToken=") && !f.StartsWith("CreationDateTime=")));
            Assert.Equal(sent.Select(fields), got.Select(fields));
            Assert.Equal(got.Select(m => m.ToString()), texts);
            Assert.Equal("http://127.0.0.1:8081/status page", ((SaveHtmlQueryMessage3)got[2]).Url);
        }

        [Fact]
        public void LargeListSplitsIntoPacksUnderTheSizeInOrder()
        {
            Random random = new Random(1);
            List<Message> messages = new List<Message>();
            for (int i = 0; i < 300; i++)
            {
                byte[] noise = new byte[200];
                random.NextBytes(noise);
                messages.Add(new LogMessage { SourceToken = new Token("3-AB"), IdLog = i, Notes = Convert.ToBase64String(noise) });
            }

            // 0.99 makes the estimate far too optimistic, so packs are cut down after compressing
            foreach (Packer packer in new[] { new Packer(10240, 0f), new Packer(10240, 0.99f) })
            {
                List<List<Message>> blocks;
                List<string> ids;
                List<byte[]> packs = packer.Pack2(messages, out blocks, out ids);

                Assert.True(packs.Count > 1);
                Assert.All(packs, p => Assert.True(p.Length <= 10240, p.Length.ToString()));
                Assert.Equal(packs.Count, blocks.Count);
                Assert.Equal(messages, blocks.SelectMany(b => b));
                Assert.Equal(Enumerable.Range(1, packs.Count).Select(n => "-" + n), ids.Select(id => id.Substring(id.LastIndexOf('-'))));
                List<string> texts;
                Assert.Equal(messages.Select(m => ((LogMessage)m).IdLog),
                    packs.SelectMany(p => packer.Unpack(p, out texts)).Select(m => ((LogMessage)m).IdLog));
            }
        }

        [Fact]
        public void MailSettingsAreStoredEncryptedAndPlainTextIsRefused()
        {
            Configurations configurations = new Configurations(Database.Get(folder));
            configurations.SmtpPassword = "senha secreta";

            string stored = configurations.GetParameterValue("SmtpPassword", "");
            Assert.NotEqual("senha secreta", stored);
            Assert.Equal("senha secreta", configurations.SmtpPassword);
            Assert.ThrowsAny<Exception>(() => new Packer().Decrypt("senha secreta"));
            Assert.ThrowsAny<Exception>(() => new Packer().Decrypt("MTIzNDU2Nzg5MDEyMzQ1Ng=="));
        }
    }
}
