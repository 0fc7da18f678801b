// Tiny FTP and SMTP servers on 127.0.0.1 for the commands that send or fetch files: the FTP server
// (any login, passive mode) keeps the files stored to it by name and hands them out again; the
// SMTP server keeps each message it is given.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.RemoteControl
{
    public abstract class LineServer : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        protected LineServer()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        private void Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() =>
                {
                    using (client)
                    using (var stream = client.GetStream())
                    {
                        try
                        {
                            Talk(new StreamReader(stream, Encoding.UTF8), new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\r\n" });
                        }
                        catch (IOException)
                        {
                        }
                    }
                }) { IsBackground = true }.Start();
            }
        }

        protected abstract void Talk(StreamReader reader, StreamWriter writer);

        public void Dispose()
        {
            listener.Stop();
        }
    }

    public sealed class FtpServer : LineServer
    {
        public readonly ConcurrentDictionary<string, byte[]> Files = new ConcurrentDictionary<string, byte[]>();

        public string Uri(string path)
        {
            return string.Format("ftp://127.0.0.1:{0}/{1}", Port, path);
        }

        protected override void Talk(StreamReader reader, StreamWriter writer)
        {
            TcpListener data = null;
            writer.WriteLine("220 Ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string verb = line.Split(' ')[0].ToUpperInvariant();
                string name = System.Uri.UnescapeDataString(Path.GetFileName(line.Substring(verb.Length).Trim()));
                byte[] file;
                switch (verb)
                {
                    case "USER":
                        writer.WriteLine("331 Password");
                        break;
                    case "PASS":
                        writer.WriteLine("230 Logged in");
                        break;
                    case "PWD":
                        writer.WriteLine("257 \"/\"");
                        break;
                    case "CWD":
                        writer.WriteLine("250 OK");
                        break;
                    case "PASV":
                    case "EPSV":
                        data = new TcpListener(IPAddress.Loopback, 0);
                        data.Start();
                        int port = ((IPEndPoint)data.LocalEndpoint).Port;
                        writer.WriteLine(verb == "PASV" ? string.Format("227 Passive (127,0,0,1,{0},{1})", port / 256, port % 256) : string.Format("229 Passive (|||{0}|)", port));
                        break;
                    case "SIZE":
                        writer.WriteLine(Files.TryGetValue(name, out file) ? "213 " + file.Length : "550 No file");
                        break;
                    case "RETR":
                    case "STOR":
                        if (verb == "RETR" && !Files.TryGetValue(name, out file))
                        {
                            writer.WriteLine("550 No file");
                            break;
                        }
                        writer.WriteLine("150 Data");
                        using (var connection = data.AcceptTcpClient())
                        using (var stream = connection.GetStream())
                        {
                            if (verb == "RETR")
                            {
                                stream.Write(Files[name], 0, Files[name].Length);
                            }
                            else
                            {
                                var copy = new MemoryStream();
                                stream.CopyTo(copy);
                                Files[name] = copy.ToArray();
                            }
                        }
                        data.Stop();
                        writer.WriteLine("226 Done");
                        break;
                    case "QUIT":
                        writer.WriteLine("221 Bye");
                        return;
                    default:
                        writer.WriteLine("200 OK");
                        break;
                }
            }
        }
    }

    public sealed class SmtpServer : LineServer
    {
        public readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

        protected override void Talk(StreamReader reader, StreamWriter writer)
        {
            writer.WriteLine("220 Ready");
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                string verb = line.Split(' ')[0].ToUpperInvariant();
                if (verb == "DATA")
                {
                    writer.WriteLine("354 Go on");
                    var text = new StringBuilder();
                    while ((line = reader.ReadLine()) != null && line != ".")
                        text.AppendLine(line);
                    Messages.Enqueue(text.ToString());
                    writer.WriteLine("250 Kept");
                }
                else if (verb == "QUIT")
                {
                    writer.WriteLine("221 Bye");
                    return;
                }
                else
                {
                    writer.WriteLine("250 OK");
                }
            }
        }
    }
}
