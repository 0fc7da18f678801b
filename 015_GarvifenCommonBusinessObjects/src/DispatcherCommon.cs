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
        /// Идентификатор вида terminalId * 10^11 + сотые доли секунды с 2020 года (UTC). С
        /// increasing = true каждый следующий номер больше предыдущего, даже в ту же сотую.
        /// Номер остаётся меньше 2^53 для терминалов до 90000, поэтому переживает хранение в double.
        /// </summary>
        public static long GetUniqueId(int terminalId, bool increasing)
        {
            lock (locker)
            {
                long id = terminalId * 100000000000L + (DateTime.UtcNow - epoch).Ticks / 100000;
                if (increasing && id <= lastId)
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
