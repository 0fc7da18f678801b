/*
 * A media file the server hands out (images of buttons, banners, the map) and the banner that
 * shows one. The file is fetched from its catalogue on the server into the kiosk's Media folder
 * under the working directory and checked there by its MD5.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace Garvifen.Common.BusinessObjects
{
    [DataContract(Name = "Multimedia", Namespace = "")]
    public class Multimedia
    {
        [DataMember] public decimal MultimediaId { get; set; }
        [DataMember] public decimal MultimediaTypeId { get; set; }
        [DataMember] public string MultimediaCatalog { get; set; }
        [DataMember] public string MultimediaName { get; set; }
        [DataMember] public string MultimediaMd5 { get; set; }

        /// <summary>
        /// Ошибки загрузки, по строке на попытку.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Адрес файла на сервере: каталог и имя файла.
        /// </summary>
        public string URL
        {
            get
            {
                var catalog = MultimediaCatalog ?? string.Empty;
                if (catalog.Length > 0 && !catalog.EndsWith("/")) catalog += "/";
                return catalog + MultimediaName;
            }
        }

        public string LocalPath
        {
            get { return Path.Combine(Path.Combine(Environment.CurrentDirectory, "Media"), MultimediaName ?? string.Empty); }
        }

        public bool Exists
        {
            get { return File.Exists(LocalPath); }
        }

        /// <summary>
        /// Файл есть на месте и его MD5 (hex, без учёта регистра) совпадает с MultimediaMd5.
        /// </summary>
        public bool IsMD5Valid
        {
            get
            {
                if (string.IsNullOrEmpty(MultimediaMd5) || !Exists) return false;
                byte[] hash;
                using (var stream = File.OpenRead(LocalPath))
                using (var md5 = MD5.Create())
                    hash = md5.ComputeHash(stream);
                var text = new StringBuilder();
                foreach (var b in hash) text.Append(b.ToString("x2"));
                return string.Equals(text.ToString(), MultimediaMd5, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    [DataContract(Name = "Banner", Namespace = "")]
    public class Banner
    {
        [DataMember] public int Id { get; set; }
        [DataMember] public BannerType BannerType { get; set; }
        [DataMember] public BannerShowMode ShowMode { get; set; }
        [DataMember] public ReferenceTypes ReferenceType { get; set; }
        [DataMember] public int ReferenceObjectId { get; set; }
        [DataMember] public Multimedia Image { get; set; }
        public Uri ImagePath { get; set; }
    }

    /// <summary>
    /// Место показа баннера; DEAD - общий слот.
    /// </summary>
    [DataContract(Namespace = "")]
    public enum BannerType
    {
        [EnumMember] DEAD = 0
    }

    [DataContract(Namespace = "")]
    public enum BannerShowMode
    {
        [EnumMember] DEAD = 0
    }

    /// <summary>
    /// На что ссылается баннер (ReferenceObjectId).
    /// </summary>
    [DataContract(Namespace = "")]
    public enum ReferenceTypes
    {
        [EnumMember] None = 0,
        [EnumMember] Service = 1,
        [EnumMember] Button = 2
    }
}
