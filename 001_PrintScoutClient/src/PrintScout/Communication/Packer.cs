using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using PrintScout.Messaging;
using PrintScoutClient;

namespace PrintScout.Communication
{
    /// <summary>
    /// Empacota listas de mensagens em pacotes compactados de tamanho limitado, desempacota os
    /// pacotes do outro lado e cifra os textos guardados nas configurações.
    /// </summary>
    public class Packer
    {
        /// <summary>
        /// Chave da cifra das configurações guardadas (Encrypt/Decrypt); é a única.
        /// </summary>
        private const string key = "PrintScout#Packer#2013";

        private int maxPackSize;
        private float estimatedCompression;
        /// <summary>
        /// O Packer padrão lê os tamanhos das configurações só ao empacotar, pois Configurations
        /// cria o seu próprio Packer enquanto é construída.
        /// </summary>
        private bool sizesFromConfigurations;

        /// <summary>
        /// Packer com o tamanho máximo (Configurations.MaxPackSize) e a compressão estimada
        /// (Configurations.EstimatedCompressionLevel, em %) das configurações.
        /// </summary>
        public Packer()
        {
            this.sizesFromConfigurations = true;
        }

        /// <summary>
        /// Packer com tamanho máximo de pacote em bytes e compressão estimada (0 a 1, parte do
        /// tamanho que a compressão deve retirar).
        /// </summary>
        public Packer(int maxPackSize, float estimatedCompression)
        {
            this.maxPackSize = maxPackSize;
            this.estimatedCompression = estimatedCompression;
        }

        /// <summary>
        /// Empacota as mensagens, na ordem, em pacotes compactados de no máximo maxPackSize bytes
        /// (uma mensagem que sozinha passe do tamanho vai sozinha num pacote). blocks[i] são as
        /// mensagens do pacote i e ids[i] o seu id. Os tipos vão nomeados no assembly
        /// Configurations.DestinationAssemblyName.
        /// </summary>
        public List<byte[]> Pack2(List<Message> messages, out List<List<Message>> blocks, out List<string> ids)
        {
            if (sizesFromConfigurations)
            {
                this.maxPackSize = Configurations.Get().MaxPackSize;
                this.estimatedCompression = Configurations.Get().EstimatedCompressionLevel / 100f;
            }
            string destination = Configurations.Get().DestinationAssemblyName;
            string batch = Guid.NewGuid().ToString();

            List<byte[]> packs = new List<byte[]>();
            blocks = new List<List<Message>>();
            ids = new List<string>();
            int i = 0;
            while (i < messages.Count)
            {
                // junta mensagens enquanto o tamanho estimado depois da compressão couber
                List<Message> block = new List<Message>();
                double estimated = 0;
                while (i < messages.Count)
                {
                    double size = messages[i].Serialize(destination).Length * (1.0 - estimatedCompression);
                    if (block.Count > 0 && estimated + size > maxPackSize) break;
                    block.Add(messages[i]);
                    estimated += size;
                    i++;
                }

                // se a estimativa falhou, devolve a metade final do bloco até o pacote caber
                byte[] pack = Compress(block, destination);
                while (pack.Length > maxPackSize && block.Count > 1)
                {
                    int keep = block.Count / 2;
                    i -= block.Count - keep;
                    block.RemoveRange(keep, block.Count - keep);
                    pack = Compress(block, destination);
                }

                packs.Add(pack);
                blocks.Add(block);
                ids.Add(string.Format("{0}-{1}", batch, packs.Count));
            }
            return packs;
        }

        /// <summary>
        /// Desempacota um pacote feito por Pack2 (deste lado ou do outro); texts recebe o texto
        /// (ToString) de cada mensagem.
        /// </summary>
        public List<Message> Unpack(byte[] data, out List<string> texts)
        {
            Message[] array;
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                array = (Message[])Message.Deserialize(zip);
            }
            List<Message> messages = new List<Message>(array);
            texts = new List<string>();
            foreach (Message message in messages)
            {
                texts.Add(message.ToString());
            }
            return messages;
        }

        /// <summary>
        /// Cifra um texto; o resultado vem em Base64.
        /// </summary>
        public string Encrypt(string text)
        {
            return Convert.ToBase64String(Utilities.Encrypt(Encoding.UTF8.GetBytes(text), key));
        }

        /// <summary>
        /// Decifra um texto de Encrypt; lança exceção para texto que nunca foi cifrado.
        /// </summary>
        public string Decrypt(string text)
        {
            return Utilities.Decrypt(text, key);
        }

        private static byte[] Compress(List<Message> block, string destination)
        {
            byte[] data = Message.Serialize(block.ToArray(), destination);
            MemoryStream stream = new MemoryStream();
            using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
            {
                zip.Write(data, 0, data.Length);
            }
            return stream.ToArray();
        }
    }
}
