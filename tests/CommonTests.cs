/*
 * Runs Common's calls against a StandInServer that each test instance starts on a free loopback
 * port: the resumable part upload, the token renewal in PostSend, and the signing and encryption
 * in Sendmm. The constructor sets the static UserContext and Gloab values these calls read, clears
 * the token and starts the server; Dispose stops it and removes the temporary folder. The resume
 * test stops the server mid-upload and starts a new one on a new port, so interfaceurl is
 * reassigned on each start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Beldevo.Year_2021_Rep.Configuration;
using Beldevo.Year_2021_Rep.Model;
using Beldevo.Year_2021_Rep.Model.Account;
using Beldevo.Year_2021_Rep.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServerStandIn;
using Xunit;

namespace Beldevo.Year_2021_Rep.Module.Tests
{
    /// <summary>
    /// Common's calls to the server at Gloab.interfaceurl: here the stand-in of stubs/ServerStandIn on a free
    /// loopback port. In the "db" collection because they set the static settings.
    /// </summary>
    [Collection("db")]
    public class CommonTests : IDisposable
    {
        /// <summary>
        /// Part size handed to ResumeFile; with the 2 * PartSize + 300 byte file it splits into
        /// parts of 1000, 1000 and 300 bytes.
        /// </summary>
        private const int PartSize = 1000;
        /// <summary>
        /// A folder for each test instance holds the server's packages and uploads, the test file
        /// and the record file.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "srv_" + Guid.NewGuid().ToString("N"));
        private StandInServer server;

        public CommonTests()
        {
            UserContext.Instance.Account = new ModelAccountInfo { DWDM = "110101" };
            UserContext.Instance.AccountRegionInfo = new ModelRegionInfo { DQDM = "110101", Ver = 3 };
            UserContext.Instance.CurrentYear = TestDb.Year;
            // With no token, the first call has to sign in.
            Gloab.Token = null;
            StartServer();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // Port 0 lets the system pick a free port; the probe is stopped so the server can bind
            // it.
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private void StartServer()
        {
            int port = FreePort();
            server = new StandInServer(port, Path.Combine(folder, "packages"), Path.Combine(folder, "uploads"));
            server.Start();
            // The trailing slash lets calls append paths such as "user/codeUpdate?".
            Gloab.interfaceurl = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            // The server stops first so nothing holds files in the folder while it is deleted.
            server.Stop();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Three parts of PartSize (the last one short); ResumeFile pauses a second after each.
        /// </summary>
        private string NewFile()
        {
            var bytes = new byte[2 * PartSize + 300];
            // The fixed seed 7 gives the same bytes on every run; the file name has a space and
            // non-ASCII characters.
            new Random(7).NextBytes(bytes);
            string path = Path.Combine(folder, "2021年 数据.zip");
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private string Joined(string file)
        {
            // The server joins the parts into a file of the same name in its upload folder.
            return Path.Combine(server.UploadFolder, Path.GetFileName(file));
        }

        [Fact]
        public void ResumeFile_SignsInAndUploadsEveryPart()
        {
            string file = NewFile();
            string record = Path.Combine(folder, "urljl");

            Assert.Equal("ok", Common.ResumeFile(Gloab.interfaceurl, file, 0, PartSize, record));

            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Joined(file)));
            // After a full upload the record file is emptied.
            Assert.Equal("", File.ReadAllText(record));
        }

        [Fact]
        public void ResumeFile_PartRefusedWithAStaleToken_IsSentAgainWithANewOne()
        {
            string file = NewFile();
            Gloab.Token = "stale";

            Assert.Equal("ok", Common.ResumeFile(Gloab.interfaceurl, file, 0, PartSize, Path.Combine(folder, "urljl")));

            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Joined(file)));
        }

        [Fact]
        public void ResumeFile_AfterAnInterruption_SendsOnlyTheRemainingParts()
        {
            string file = NewFile();
            string record = Path.Combine(folder, "urljl");
            string md5 = Common.GetFileMd5(file);
            // Parts arrive in a folder named after the file's MD5, so counting its files shows
            // progress.
            string parts = Path.Combine(server.UploadFolder, md5 + ".parts");
            string first = null;
            var upload = new Thread(() => first = Common.ResumeFile(Gloab.interfaceurl, file, 0, PartSize, record));
            upload.Start();
            // The server goes down while the upload pauses after its second part.
            while (!Directory.Exists(parts) || Directory.GetFiles(parts).Length < 2)
            {
                Thread.Sleep(20);
            }
            server.Stop();
            upload.Join();
            Assert.NotEqual("ok", first);
            // The record keeps the number of parts done and the MD5, here "2," plus the hash, for
            // resuming.
            Assert.Equal("2," + md5, File.ReadAllText(record));

            StartServer();
            // The new server does not know the old token, so the client has to sign in again.
            Gloab.Token = null;
            var watch = Stopwatch.StartNew();
            Assert.Equal("ok", Common.ResumeFile(Gloab.interfaceurl, file, 0, PartSize, record));

            // Only the third part is sent, with one pause of about a second; sending all three
            // would take at least three seconds, outside the range.
            Assert.InRange(watch.Elapsed.TotalSeconds, 1, 2.9);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Joined(file)));
        }

        [Fact]
        public void PostSend_RefusedToken_GettokensStoresANewOneAndTheCallIsRepeated()
        {
            // A package file for region 110101 gives codeUpdate something to return.
            File.WriteAllBytes(Path.Combine(server.PackageFolder, "DQDM_110101_东城区_V5_2021.zip"), new byte[10]);
            Gloab.Token = "stale";

            string res = Common.PostSend(Gloab.interfaceurl + "user/codeUpdate?", "{\"version\":\"3\",\"year\":\"2021\",\"passwrod\":\"x\"}");

            Assert.True(JsonConvert.DeserializeObject<Common.getreturn2>(res).success);
            // The stale token was replaced by a new one from the server.
            Assert.NotEqual("stale", Gloab.Token);
            Assert.False(string.IsNullOrEmpty(Gloab.Token));
        }

        [Fact]
        public void PostSend_ServerRefusingEveryToken_AsksForOneNewTokenAndGivesUp()
        {
            var paths = new List<string>();
            string url = "http://127.0.0.1:" + FreePort() + "/";
            var refusing = new HttpListener();
            refusing.Prefixes.Add(url);
            refusing.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = refusing.GetContext();
                        paths.Add(context.Request.Url.AbsolutePath);
                        // Every request, login included, is answered with code 401, so no token is
                        // ever accepted.
                        byte[] reply = Encoding.UTF8.GetBytes("{\"success\":false,\"msg\":\"token无效\",\"code\":401,\"data\":[]}");
                        context.Response.OutputStream.Write(reply, 0, reply.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            Gloab.interfaceurl = url;
            try
            {
                string res = Common.PostSend(url + "user/userAuth?", "{}");

                Assert.Equal(401, JsonConvert.DeserializeObject<Common.getreturn>(res).code);
                // One call, one login, one retry, then the 401 reply is returned rather than
                // looping.
                Assert.Equal(new[] { "/user/userAuth", "/login", "/user/userAuth" }, paths);
            }
            finally
            {
                refusing.Close();
            }
        }

        [Fact]
        public void Sendmm_DataDecryptsWithTheKeyOfItsSign()
        {
            string json = "{\"unitNumber\":\"110101\",\"userName\":\"东城区\"}";

            JObject sent = JObject.Parse(Common.Sendmm(json));

            string sign = (string)sent["sign"];
            // The sign is the upper-case hex MD5 of the UTF-8 JSON, without dashes.
            Assert.Equal(BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(json))).Replace("-", ""), sign);
            string hex = (string)sent["data"];
            // data is hex text; each pair of digits becomes one byte.
            byte[] data = Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(2 * i, 2), 16)).ToArray();
            using (var des = new DESCryptoServiceProvider { Mode = CipherMode.ECB, Padding = PaddingMode.PKCS7 })
            {
                // The DES key comes from the sign, so the receiver can derive it from the sign it
                // gets.
                des.Key = Encoding.UTF8.GetBytes(RandomUtils.getInstance().getPassword(sign));
                Assert.Equal(json, Encoding.UTF8.GetString(des.CreateDecryptor().TransformFinalBlock(data, 0, data.Length)));
            }
        }
    }
}
