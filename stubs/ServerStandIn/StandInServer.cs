// Stand-in for the vendor's server behind Gloab.interfaceurl: plain sign-in, code packages from a folder,
// chunked upload joined into a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ServerStandIn
{
    /// <summary>
    /// Answers on 127.0.0.1/localhost the calls of Common, Password and CodeImporter: login, user/userAuth,
    /// user/codeUpdate, user/dataUpload (HTTP 200 with { success, msg, code, data } as Common.getreturn reads it)
    /// and download?fileId=. The user/ calls refuse a token that login did not give with code 401.
    /// </summary>
    public class StandInServer : IDisposable
    {
        /// <summary>
        /// A code package: CodeImporter's DQDM_/DWDM_ names, ending in _V&lt;version&gt;_&lt;year&gt;.zip.
        /// </summary>
        private static readonly Regex packageName = new Regex(@"^(DQDM|DWDM)_.+_V(\d+)_(\d{4})\.zip$", RegexOptions.IgnoreCase);

        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> tokens = new HashSet<string>();
        private readonly object busy = new object();
        private Thread thread;

        public string PackageFolder { get; }

        public string UploadFolder { get; }

        public StandInServer(int port, string packageFolder, string uploadFolder)
        {
            PackageFolder = Path.GetFullPath(packageFolder);
            UploadFolder = Path.GetFullPath(uploadFolder);
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Prefixes.Add("http://localhost:" + port + "/");
        }

        public void Start()
        {
            Directory.CreateDirectory(PackageFolder);
            Directory.CreateDirectory(UploadFolder);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>
        /// Lets the request in hand finish, then closes the listener.
        /// </summary>
        public void Stop()
        {
            lock (busy)
            {
                listener.Close();
            }
            thread?.Join();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// One request at a time until the listener is closed.
        /// </summary>
        private void Serve()
        {
            while (true)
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
                lock (busy)
                {
                    try
                    {
                        Handle(context.Request, context.Response);
                        context.Response.Close();
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine(e.Message);
                        context.Response.Abort();
                    }
                }
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (path == "/login")
            {
                string token = Guid.NewGuid().ToString("N");
                tokens.Add(token);
                Json(response, true, 200, "", new[] { new { token } });
            }
            else if (path == "/download")
            {
                Download(request, response);
            }
            else if (path.StartsWith("/user/") && !tokens.Contains(request.Headers["token"] ?? ""))
            {
                Json(response, false, 401, "token无效");
            }
            else if (path == "/user/userAuth")
            {
                Json(response, true, 200, "");
            }
            else if (path == "/user/codeUpdate")
            {
                CodeUpdate(request, response);
            }
            else if (path == "/user/dataUpload")
            {
                DataUpload(request, response);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        /// <summary>
        /// The newest package of the year asked when it is newer than the version asked (Common.getreturn2).
        /// </summary>
        private void CodeUpdate(HttpListenerRequest request, HttpListenerResponse response)
        {
            JObject asked;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                asked = JObject.Parse(reader.ReadToEnd());
            }
            long askedVersion;
            long.TryParse((string)asked["version"], out askedVersion);
            var newest = Packages().Where(p => p.year == (string)asked["year"]).OrderByDescending(p => p.version).FirstOrDefault();
            if (newest.name == null || newest.version <= askedVersion)
            {
                Json(response, false, 200, "已是最新版本");
                return;
            }
            Json(response, true, 200, "", new[] { new { relativePath = newest.name, fileId = FileId(newest.name), version = newest.version.ToString() } });
        }

        /// <summary>
        /// The package of that id, from the first byte of a "bytes=N-" Range when one is given.
        /// </summary>
        private void Download(HttpListenerRequest request, HttpListenerResponse response)
        {
            string name = Packages().Select(p => p.name).FirstOrDefault(n => FileId(n) == request.QueryString["fileId"]);
            if (name == null)
            {
                response.StatusCode = 404;
                return;
            }
            byte[] bytes = File.ReadAllBytes(Path.Combine(PackageFolder, name));
            int start = 0;
            var range = Regex.Match(request.Headers["Range"] ?? "", @"^bytes=(\d+)-$");
            if (range.Success)
            {
                if (!int.TryParse(range.Groups[1].Value, out start) || start >= bytes.Length)
                {
                    response.StatusCode = 416;
                    response.AddHeader("Content-Range", "bytes */" + bytes.Length);
                    return;
                }
                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + start + "-" + (bytes.Length - 1) + "/" + bytes.Length);
            }
            response.ContentType = "application/octet-stream";
            response.ContentLength64 = bytes.Length - start;
            response.OutputStream.Write(bytes, start, bytes.Length - start);
        }

        /// <summary>
        /// Stores part "index" of "total" under the file's md5; once all parts are there, joins them into
        /// fileName + suffix if the joined bytes have that md5 (upper-case hex, as Common.GetFileMd5).
        /// </summary>
        private void DataUpload(HttpListenerRequest request, HttpListenerResponse response)
        {
            var headers = request.Headers;
            string md5 = headers["md5"] ?? "";
            string name = Path.GetFileName(WebUtility.UrlDecode(headers["fileName"] ?? "")) + Path.GetFileName(headers["suffix"] ?? "");
            int total, index;
            byte[] part = FilePart(request);
            if (!Regex.IsMatch(md5, "^[0-9A-Fa-f]{32}$") || name == "" || part == null
                || !int.TryParse(headers["total"], out total) || !int.TryParse(headers["index"], out index) || index < 0 || index >= total)
            {
                Json(response, false, 400, "参数错误");
                return;
            }
            string partFolder = Path.Combine(UploadFolder, md5.ToUpperInvariant() + ".parts");
            Directory.CreateDirectory(partFolder);
            File.WriteAllBytes(Path.Combine(partFolder, index + ".part"), part);
            var partFiles = Enumerable.Range(0, total).Select(i => Path.Combine(partFolder, i + ".part")).ToList();
            if (!partFiles.All(File.Exists))
            {
                Json(response, true, 200, "分片已接收");
                return;
            }
            string joined = Path.Combine(partFolder, "joined");
            using (var output = File.Create(joined))
            {
                foreach (string file in partFiles)
                {
                    byte[] bytes = File.ReadAllBytes(file);
                    output.Write(bytes, 0, bytes.Length);
                }
            }
            string joinedMd5;
            using (var md5Provider = MD5.Create())
            using (var input = File.OpenRead(joined))
            {
                joinedMd5 = BitConverter.ToString(md5Provider.ComputeHash(input)).Replace("-", "");
            }
            bool same = string.Equals(joinedMd5, md5, StringComparison.OrdinalIgnoreCase);
            if (same)
            {
                File.Copy(joined, Path.Combine(UploadFolder, name), true);
            }
            Directory.Delete(partFolder, true);
            Json(response, same, same ? 200 : 500, same ? "上传完成" : "文件校验失败");
        }

        /// <summary>
        /// The content of the one file part of a multipart/form-data body (WebClient.UploadFile), or null.
        /// </summary>
        private static byte[] FilePart(HttpListenerRequest request)
        {
            var boundary = Regex.Match(request.ContentType ?? "", "boundary=\"?([^\";]+)\"?");
            if (!boundary.Success)
            {
                return null;
            }
            byte[] body;
            using (var buffer = new MemoryStream())
            {
                request.InputStream.CopyTo(buffer);
                body = buffer.ToArray();
            }
            int start = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), 0);
            int end = start < 0 ? -1 : IndexOf(body, Encoding.ASCII.GetBytes("\r\n--" + boundary.Groups[1].Value), start + 4);
            if (end < 0)
            {
                return null;
            }
            byte[] part = new byte[end - start - 4];
            Array.Copy(body, start + 4, part, 0, part.Length);
            return part;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }
                if (j == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        private IEnumerable<(string name, long version, string year)> Packages()
        {
            foreach (string file in Directory.GetFiles(PackageFolder))
            {
                var match = packageName.Match(Path.GetFileName(file));
                if (match.Success)
                {
                    yield return (match.Value, long.Parse(match.Groups[2].Value), match.Groups[3].Value);
                }
            }
        }

        /// <summary>
        /// A package's id: the lower-case hex MD5 of its file name.
        /// </summary>
        private static string FileId(string name)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(name))).Replace("-", "").ToLowerInvariant();
            }
        }

        private static void Json(HttpListenerResponse response, bool success, int code, string msg, object data = null)
        {
            string json = JsonConvert.SerializeObject(new { success, msg, code, data = data ?? new object[0] });
            byte[] bytes = new UTF8Encoding(false).GetBytes(json);
            response.ContentType = "application/json;charset=UTF-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
