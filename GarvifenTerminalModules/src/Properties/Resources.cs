/*
 * The resources the database layer names: the template of a new database file, made from the
 * embedded script terminaldb.sql, and the upgrade scripts from each earlier version. The template
 * is already at the last version (42), so an upgrade only runs on a file kept from an earlier
 * program; each script stamps the version it reaches, as UpdateDbStructure expects.
 */
using System.Data.SQLite;
using System.IO;

namespace Garvifen.Terminal.Modules.Properties
{
    internal static class Resources
    {
        /// <summary>
        /// Файл новой БД: схема и начальные строки из terminaldb.sql
        /// </summary>
        internal static byte[] terminaldb
        {
            get
            {
                string script;
                using (var stream = typeof(Resources).Assembly.GetManifestResourceStream("Garvifen.Terminal.Modules.Properties.terminaldb.sql"))
                using (var reader = new StreamReader(stream))
                    script = reader.ReadToEnd();
                var file = Path.GetTempFileName();
                try
                {
                    using (var connection = new SQLiteConnection("Data Source=" + file))
                    {
                        connection.Open();
                        using (var command = new SQLiteCommand(script, connection))
                            command.ExecuteNonQuery();
                    }
                    return File.ReadAllBytes(file);
                }
                finally
                {
                    File.Delete(file);
                }
            }
        }

        internal static string Version1 => Version(2);
        internal static string Version2 => Version(3);
        internal static string Version3 => Version(4);
        internal static string Version4 => Version(5);
        internal static string Version5 => Version(6);
        internal static string Version6 => Version(7);
        internal static string Version7 => Version(8);
        internal static string Version8 => Version(9);
        internal static string Version9 => Version(10);
        internal static string Version10 => Version(11);
        internal static string Version11 => Version(12);
        internal static string Version12 => Version(13);
        internal static string Version13 => Version(14);
        internal static string Version14 => Version(15);
        internal static string Version15 => Version(16);
        internal static string Version16 => Version(17);
        internal static string Version17 => Version(18);
        internal static string Version18 => Version(19);
        internal static string Version19 => Version(20);
        internal static string Version20 => Version(21);
        internal static string Version21 => Version(22);
        internal static string Version22 => Version(23);
        internal static string Version23 => Version(24);
        internal static string Version24 => Version(25);
        internal static string Version25 => Version(26);
        internal static string Version26 => Version(27);
        internal static string Version27 => Version(28);
        internal static string Version28 => Version(29);
        internal static string Version29 => Version(30);
        internal static string Version30 => Version(31);
        internal static string Version31 => Version(32);
        internal static string Version32 => Version(33);
        internal static string Version33 => Version(34);
        internal static string Version34 => Version(35);
        internal static string Version35 => Version(36);
        internal static string Version36 => Version(37);
        internal static string Version37 => Version(38);
        internal static string Version38 => Version(39);
        internal static string Version39 => Version(40);
        internal static string Version40 => Version(41);
        internal static string Version41 => Version(42);

        private static string Version(int reached)
        {
            return "UPDATE CONFIG SET value = '" + reached + "' WHERE key = 'dbVersion'";
        }
    }
}
