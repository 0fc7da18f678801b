// Media files fetched over HTTP from a small file server on 127.0.0.1 and checked by their MD5.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Garvifen.Common.BusinessObjects;
using Network.Downloaders;
using TerminalServer;
using Xunit;

namespace Tests.Network
{
    public class DownloaderTests : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Queue<byte[]> answers = new Queue<byte[]>();
        private readonly Multimedia media;
        private readonly bool mediaFolderExisted;
        private int requests;

        public DownloaderTests()
        {
            string prefix = string.Format("http://127.0.0.1:{0}/media/", Server.FreePort());
            listener.Prefixes.Add(prefix);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
            byte[] content = Encoding.UTF8.GetBytes("banner");
            media = new Multimedia
            {
                MultimediaCatalog = prefix,
                MultimediaName = Guid.NewGuid().ToString("N") + ".png",
                MultimediaMd5 = BitConverter.ToString(MD5.Create().ComputeHash(content)).Replace("-", string.Empty).ToLowerInvariant()
            };
            mediaFolderExisted = Directory.Exists(Path.GetDirectoryName(media.LocalPath));
        }

        /// <summary>
        /// Answers each request with the next queued content, or 404 when none is left.
        /// </summary>
        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Interlocked.Increment(ref requests);
                byte[] body = null;
                lock (answers)
                    if (answers.Count > 0) body = answers.Dequeue();
                if (body == null)
                    context.Response.StatusCode = 404;
                else
                    context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
            File.Delete(media.LocalPath);
            if (!mediaFolderExisted && Directory.Exists(Path.GetDirectoryName(media.LocalPath)))
                Directory.Delete(Path.GetDirectoryName(media.LocalPath));
        }

        [Fact]
        public void DownloadsAgainAfterAHashMismatch()
        {
            answers.Enqueue(Encoding.UTF8.GetBytes("broken"));
            answers.Enqueue(Encoding.UTF8.GetBytes("banner"));

            Assert.Equal(1, new Downloader().BeginDownload(new List<Multimedia> { media }));
            Assert.True(media.IsMD5Valid);
            Assert.Equal(2, requests);
            Assert.Equal(0, new Downloader().BeginDownload(new List<Multimedia> { media }));
            Assert.Equal(2, requests);
        }

        [Fact]
        public void ReportsAFileTheServerDoesNotHaveAfterThreeTries()
        {
            var error = Assert.Throws<Exception>(() => new Downloader().BeginDownload(new List<Multimedia> { media }));

            Assert.Contains(media.URL, error.Message);
            Assert.Equal(3, requests);
        }
    }
}
