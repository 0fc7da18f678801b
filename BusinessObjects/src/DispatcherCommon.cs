/*
 * Small helpers the kiosk modules share: ids unique to a terminal for payments, cassettes and
 * kiosk locks, the text of a child element of an XML answer, and decrypting a value that the
 * server encrypted with the terminal certificate's public key.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Garvifen.Common.BusinessObjects
{
    public static class DispatcherCommon
    {
        private static readonly object locker = new object();
        private static readonly DateTime epoch = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static long lastId;

        /// <summary>
        /// Идентификатор вида terminalId в старших 32 битах и секунды с 2020 года (UTC) в младших,
        /// так что id &gt;&gt; 32 даёт терминал. С increasing = true каждый следующий номер того же
        /// терминала больше предыдущего, даже в ту же секунду.
        /// </summary>
        public static long GetUniqueId(int terminalId, bool increasing)
        {
            lock (locker)
            {
                long id = ((long)terminalId << 32) | (uint)(DateTime.UtcNow - epoch).TotalSeconds;
                if (increasing && id <= lastId && lastId >> 32 == terminalId)
                    id = lastId + 1;
                lastId = id;
                return id;
            }
        }

        /// <summary>
        /// Текст дочернего элемента с именем name, или null, если его нет.
        /// </summary>
        public static string GetNodeValue(this XmlNode node, string name)
        {
            var child = node.SelectSingleNode(name);
            return child == null ? null : child.InnerText;
        }

        /// <summary>
        /// Расшифровывает Base64-строку закрытым ключом RSA (PKCS#1 v1.5) в текст UTF-8.
        /// </summary>
        public static string DecryptData(string data, AsymmetricAlgorithm privateKey)
        {
            var bytes = ((RSA)privateKey).Decrypt(Convert.FromBase64String(data), RSAEncryptionPadding.Pkcs1);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}
