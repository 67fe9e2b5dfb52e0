/*
 * Static helpers for talking to the report server: a connectivity check, MD5 digests of files and
 * strings, form POST and GET calls, a resumable chunked upload, a resumable download, and packing
 * a signed, encrypted JSON body used to get a token. The token lives in Unity.Gloab.Token and is
 * shared by every request. gettokens fills it by posting a Sendmm-packed body to the login
 * endpoint through PostSend, and both PostSend and ResumeFile call gettokens again when the server
 * answers 401. ResumeFile keeps its progress in a small record file holding "index,md5", so a
 * later call with the same file and record resumes at the next part. The nested classes are the
 * JSON shapes the server replies with.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows;
using Beldevo.Year_2021_Rep.DataAccess;

namespace Beldevo.Year_2021_Rep.Module
{
    public static class Common
    {
        /// <summary>
        /// Win32 call that returns true when the machine reports an active network connection and
        /// fills a flags value.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wininet")]
        private extern static bool InternetGetConnectedState(out int connectionDescription, int reservedValue);
        public static bool IsConnectedInternet()
        {
            // The initial value is overwritten by the out parameter, and the flags are never read;
            // only the returned bool decides the result.
            int dwState = 1;
            if (InternetGetConnectedState(out dwState, 0))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Hashes the whole file stream and returns 32 uppercase hex characters; BitConverter
        /// yields "AB-CD-..." and the dashes are removed.
        /// </summary>
        public static string GetFileMd5(string filePath)
        {
            var md5 = new MD5CryptoServiceProvider();
            var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            byte[] retVal = md5.ComputeHash(fs);
            fs.Close();
            return BitConverter.ToString(retVal).Replace("-", "");
        }
        /// <summary>
        /// Same format as GetFileMd5, computed over the UTF-8 bytes of the string.
        /// </summary>
        public static string GetMd5(string str)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(str))).Replace("-", "");
        }

        /// <summary>
        /// Uploads the file in parts of byteCount bytes; urljl is the progress record. Returns
        /// "ok", a status text when startPoint already equals the file length, "no" after a second
        /// 401, or an exception message.
        /// </summary>
        public static string ResumeFile(string hostUrl, string filePath, long startPoint, int byteCount,string urljl)
        {
            int tmpIndex = 0;
            string tmpMd5 = GetFileMd5(filePath);
            string mdurl = "";
            string oldmd = "";
            // The record sets startPoint only when its MD5 matches the file. A missing file or a
            // record without a comma throws, and startPoint becomes 0. With a mismatch, the
            // caller's startPoint is kept and the index stays 0.
            try
            {
                mdurl = System.IO.File.ReadAllText(urljl, Encoding.Default);
                oldmd = mdurl.Split(',')[1];
                if (oldmd == tmpMd5)
                {
                    // Example: the record "3,<md5>" with byteCount 1000 gives tmpIndex 3 and
                    // startPoint 3000, so parts 0 to 2 are skipped.
                    tmpIndex = Convert.ToInt32(mdurl.Split(',')[0]); startPoint = byteCount * tmpIndex;
                }
            }
            catch (Exception) { startPoint = 0; }


            string tmpResp = "ok";
            byte[] buffer;
            WebClient wc = new WebClient();
            FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
            long tempLength = fs.Length;
            BinaryReader br = new BinaryReader(fs);
            try
            {
                // When startPoint equals the length, the loop below doesn't run and this text is
                // returned.
                if (startPoint == tempLength)
                {
                    tmpResp = "文件秒传！";
                }
                // The stream is still at 0 here, so seeking from Current lands at startPoint; a
                // start of 0 needs no seek.
                if (startPoint >= 1 && startPoint <= tempLength - 1)
                {
                    fs.Seek(startPoint, SeekOrigin.Current);

                }
                // Each pass sends one part and startPoint grows by byteCount. For example, a
                // length of 2500 with byteCount 1000 gives parts at 0, 1000 and 2000, and the last
                // one is 500 bytes.
                while (startPoint <= tempLength - 1)
                {
                    int tempByteCount = 0;
                    // Only the remaining bytes are read for the last part, and tempByteCount
                    // records that smaller size for the partsize header.
                    if (startPoint + byteCount > tempLength)
                    {
                        buffer = new byte[Convert.ToInt32(tempLength - startPoint)];
                        br.Read(buffer, 0, Convert.ToInt32(tempLength - startPoint));
                        tempByteCount = Convert.ToInt32(tempLength - startPoint);
                    }
                    else
                    {
                        buffer = new byte[byteCount];
                        br.Read(buffer, 0, byteCount);
                        tempByteCount = byteCount;
                    }
                    // UploadFile takes a path, so each part is written to the same temp1 file in
                    // the current directory, overwritten for every part and deleted after it is
                    // sent.
                    string createpath = Environment.CurrentDirectory + "\\temp1";
                    createFile(buffer, createpath);
                    // The same WebClient serves all parts; Set replaces earlier header values, and
                    // ContentRange is removed before each part.
                    wc.Headers.Remove(HttpRequestHeader.ContentRange);
                    // A token is fetched only when none is held. gettokens swallows its own
                    // errors, so the token may still be empty after this.
                    if (Unity.Gloab.Token == null || Unity.Gloab.Token == "")
                    {
                        Common.gettokens();
                    }

                    wc.Headers.Set("token", Unity.Gloab.Token);
                    string sname = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    string sx = System.IO.Path.GetExtension(filePath);
                    // total is the part count rounded up: 2500 / 1000 = 2.5 gives 3. The decimal
                    // division keeps the fraction for Ceiling.
                    decimal d1 = (decimal)tempLength / byteCount;
                    double zs = Math.Ceiling(Convert.ToDouble(d1));
                    wc.Headers.Set("fileName", HttpUtility.UrlEncode(sname));
                    wc.Headers.Set("suffix", sx);
                    wc.Headers.Set("total", zs.ToString());
                    // index is the zero-based number of this part, the same value the record
                    // stores.
                    wc.Headers.Set("index", tmpIndex.ToString());
                    wc.Headers.Set("partsize", tempByteCount.ToString());
                    wc.Headers.Set("shardsize", byteCount.ToString());
                    wc.Headers.Set("md5", tmpMd5);
                    wc.Headers.Set("codeVersion",    Configuration.UserContext.Instance.AccountRegionInfo.Ver.ToString());
                    wc.Headers.Set("dataVersion", HttpUtility.UrlEncode(sname));
                    wc.Headers.Set("year", Configuration.UserContext.Instance.CurrentYear.ToString());
                    byte[] responseArray = wc.UploadFile(Unity.Gloab.interfaceurl + "user/dataUpload?", "POST",
                        createpath);
                    var resp = Encoding.GetEncoding("UTF-8").GetString(responseArray);
                    // A refused token is detected by the text "401" anywhere in the reply body.
                    if (resp.Contains("401"))
                    {
                        // The part is sent again with a new token; refused again, the upload stops
                        // and the record keeps this part's index for the next try.
                        Common.gettokens();
                        wc.Headers.Set("token", Unity.Gloab.Token);
                        resp = Encoding.GetEncoding("UTF-8").GetString(wc.UploadFile(Unity.Gloab.interfaceurl + "user/dataUpload?", "POST", createpath));
                        if (resp.Contains("401"))
                        {
                            tmpResp = "no";
                            delete(createpath);
                            break;
                        }
                    }

                    System.Threading.Thread.Sleep(1000);
                    delete(createpath);
                    tmpIndex += 1;
                    // The record is emptied and rewritten so it holds only the next index and the
                    // file MD5, for example "4,<md5>" after part 3 is sent.
                    Cler(urljl);
                    System.IO.File.AppendAllText(urljl, tmpIndex + "," + tmpMd5);
                    // After a short last part, or when the index reaches the total, the record is
                    // emptied so the next call finds no valid record and starts at 0. When the
                    // length is an exact multiple of byteCount, only the second test applies; for
                    // example, 3000 bytes in parts of 1000 gives tmpIndex 3 equal to total 3.
                    if (tempByteCount != byteCount || tmpIndex == zs)
                    {
                        Cler(urljl);
                    }

                    startPoint += byteCount;
                }
            }
            catch (Exception e)
            {
                tmpResp = e.Message;
            }

            br.Close();
            fs.Close();
            wc.Dispose();
            return tmpResp;
        }

        /// <summary>
        /// Writes the bytes to url, replacing any existing file.
        /// </summary>
        public static void createFile(byte[] qrData, string url)
        {
            FileStream nfs = new FileStream(url, FileMode.Create);
            nfs.Write(qrData, 0, qrData.Length);
            nfs.Dispose();
        }
        /// <summary>
        /// A missing file is not an error.
        /// </summary>
        public static void delete(string url)
        {
            if (System.IO.File.Exists(url))
            {
                System.IO.File.Delete(url);
            }
        }
        /// <summary>
        /// Truncates the file to zero length, creating it empty if it doesn't exist. ResumeFile
        /// calls it before appending a new record so the file never holds two records.
        /// </summary>
        public static void Cler(string url)
        {
            FileStream fstream = System.IO.File.Open(url, FileMode.OpenOrCreate, FileAccess.Write);
            fstream.Seek(0, SeekOrigin.Begin);
            fstream.SetLength(0);
            fstream.Close();
        }
        /// <summary>
        /// A reply with code 401 gets a new token and the call is made once more (retry false: not
        /// again).
        /// </summary>
        public static string PostSend(string url, string param, bool retry = true)
        {
            Encoding encoding = Encoding.GetEncoding("UTF-8");
            // The body is sent as ASCII bytes, so param must already be URL-encoded; any non-ASCII
            // character is written as '?'.
            byte[] data = Encoding.ASCII.GetBytes(param);
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            // The 2000 ms timeout applies to getting the request stream and the response; when it
            // expires, a WebException is thrown and caught below.
            httpWebRequest.Timeout = 2000;
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/x-www-form-urlencoded;charset=UTF-8";
            httpWebRequest.ContentLength = data.Length;
            // The token header is left off only when "login" appears past the first character of
            // the url, which is how the login call in gettokens avoids sending a token.
            if (url.IndexOf("login") <= 0)
            {
                httpWebRequest.Headers.Add("token", Unity.Gloab.Token);
            }

            try
            {
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                }

                using (WebResponse httpResponse = httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream(), encoding))
                    {
                        string res = streamReader.ReadToEnd();
                        // Every reply is parsed as getreturn, and the raw text is returned when
                        // success is true. Exceptions other than WebException, such as a reply
                        // that isn't JSON, reach the caller.
                        getreturn gr = Newtonsoft.Json.JsonConvert.DeserializeObject<getreturn>(res);
                        if (gr.success)
                        {
                            return res;
                        }
                        else
                        {
                            // On code 401 with retry allowed, a new token is fetched and the call
                            // is repeated once with retry false, so it can't loop; the repeat's
                            // text is returned whatever it holds. If the repeat throws, the token
                            // is cleared and a connection-failure text is returned.
                            if (gr.code == 401 && retry)
                            {
                                try
                                {
                                    Common.gettokens();
                                    res = Common.PostSend(url, param, false);
                                }
                                catch (Exception es)
                                {
                                    Unity.Gloab.Token = "";
                                    return "无法连接到服务器" + "\r\n" + "错误信息：" + es.Message;
                                }
                                return res;
                            }
                            return res;
                        }
                    }
                }
            }
            catch (WebException e)
            {
                // Network failures and HTTP error statuses, which GetResponse raises as
                // WebException, return text that starts with the connection-failure prefix instead
                // of JSON.
                return "无法连接到服务器" + "\r\n" + "错误信息：" + e.Message;
            }
        }
        /// <summary>
        /// param is appended to url as is, so it must carry its own "?" and encoding. Any exception
        /// returns the same failure text as PostSend.
        /// </summary>
        public static string getSend(string url, string param)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + param);
                request.Method = "GET";
                request.ContentType = "text/html;charset=UTF-8";
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                string retString = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myResponseStream.Close();
                return retString;
            }
            catch (Exception e)
            {
                return "无法连接到服务器" + "\r\n" + "错误信息：" + e.Message;
            }
        }
        /// <summary>
        /// Downloads into StrFileName + ".temp", resuming from that file's current length, then
        /// copies the result to StrFileName. Returns "ok", "no" when the copy doesn't happen, or an
        /// error text.
        /// </summary>
        public static string Download(string StrFileName, string StrUrl)
        {
            string tempfiledown = StrFileName + ".temp";
            string zt = "";
            long downloaded;
            FileStream fileStream;
            if (System.IO.File.Exists(tempfiledown))
            {
                // OpenWrite leaves the position at 0, so seeking by the length from Current moves
                // to the end, where new bytes are appended.
                fileStream = System.IO.File.OpenWrite(tempfiledown);
                downloaded = fileStream.Length;
                fileStream.Seek(downloaded, SeekOrigin.Current);
            }
            else
            {
                fileStream = new FileStream(tempfiledown, FileMode.Create);
                downloaded = 0;
            }

            try
            {
                //request获得下载文件的流
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(StrUrl);

                // Asks only for the bytes after the saved length; for example, 40960 bytes already
                // on disk gives a range starting at 40960.
                if (downloaded > 0) request.AddRange(downloaded);
                Stream st = request.GetResponse().GetResponseStream();
                // Reads in 512-byte chunks until Read returns 0 at the end of the stream, writing
                // each chunk as it arrives.
                byte[] btArray = new byte[512];
                int contentSize = 0;//
                contentSize =
                    st.Read(btArray, 0, 512);
                // 读流，返回写入btArray的字符数。
                while (contentSize > 0)
                {
                    fileStream.Write(btArray, 0, contentSize);
                    // 将btArry中的字符流写入FileStream物件中
                    contentSize =
                    st.Read(btArray, 0, 512);
                    //继续读

                }
                // 关闭两个流物件
                fileStream.Close();
                st.Close();

                // File.Copy without overwrite throws when StrFileName exists, and the catch then
                // asks whether to replace it. The temp file is deleted in every branch except when
                // the copy failed and the target doesn't exist.
                try
                {
                    //重命名文件
                    System.IO.File.Copy(tempfiledown, StrFileName);
                    delete(tempfiledown);
                    zt = "ok";
                }
                catch (Exception)
                {
                    if (System.IO.File.Exists(StrFileName))
                    {
                        // Owning the box by the main window needs Application.Current.MainWindow,
                        // which WPF allows only on its UI thread.
                        var ss = System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "此目录下已存在相同的文件，是否覆盖？", "提示", MessageBoxButton.OKCancel);
                        if (ss == MessageBoxResult.OK)
                        {
                            System.IO.File.Copy(tempfiledown, StrFileName, true);
                            delete(tempfiledown);
                            zt = "ok";
                        }
                        else
                        {
                            Common.delete(tempfiledown);
                            zt = "no";
                        }
                    }
                    else
                    {
                        zt = "no";
                    }
                }
            }

            catch (Exception e2)
            {
                // The partial temp file is kept here, so the next call resumes from its length.
                fileStream.Close();
                zt = "下载过程中出现错误:" + e2.ToString();
            }
            return zt;
        }

        /// <summary>
        /// Returns {"data":...,"sign":...}. sign is the uppercase hex MD5 of the JSON's UTF-8
        /// bytes. A key is derived from sign through RandomUtils.getPassword, and the JSON is
        /// encrypted with desUtils under that key and encoded by base16Encoder into data. Any
        /// exception returns an empty string.
        /// </summary>
        public static string Sendmm(string json)
        {
            try
            {
                Unity.desUtils dessend = Unity.desUtils.getInstance();
                Unity.RandomUtils ran = Unity.RandomUtils.getInstance();
                Unity.base16Encoder encoder = new Unity.base16Encoder();
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] md5Byte = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(json));
                StringBuilder sb = new StringBuilder(); //根据加密后的数组建立字符串
                // X2 gives the same 32 uppercase characters as GetMd5(json).
                for (int i = 0; i < md5Byte.Length; i++)
                {
                    sb.Append(md5Byte[i].ToString("X2"));
                }

                string sign = sb.ToString();
                string suiji = ran.getPassword(sign);

                byte[] sendjson = dessend.encrypt(System.Text.Encoding.UTF8.GetBytes(json),
                    System.Text.Encoding.UTF8.GetBytes(suiji));

                string jsonend = encoder.encodeBuffer(sendjson);
                return "{\"data\":\"" + jsonend + "\",\"sign\":\"" + sign + "\"}";

            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Logs in with the account's DWDM and a fresh Guid as timestamp, posting with retry false
        /// so a 401 from login can't call gettokens again. The first token in the reply is stored.
        /// Any failure, such as error text, a failed reply or an empty list, is swallowed and
        /// leaves the token unchanged.
        /// </summary>
        public static void gettokens()
        {
            try
            {
                string json = Common.Sendmm("{\"unitNumber\":\"" + Configuration.UserContext.Instance.Account.DWDM + "\",\"timestamp\":\""
                                                                   + Guid.NewGuid() + "\"}");
                string tokenres = Common.PostSend(Unity.Gloab.interfaceurl + "login", json, false);
                Common.getreturn gr = Newtonsoft.Json.JsonConvert.DeserializeObject<Common.getreturn>(tokenres);
                Unity.Gloab.Token = gr.data[0].token;
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Reply envelope read by PostSend and gettokens: a success flag, a message, a numeric code
        /// where 401 triggers a new token, and a list whose first item carries the token.
        /// </summary>
        public class getreturn
        {
           
            private bool _success;
            private string _msg;
            private int _code;
            /// <summary>
            /// Starts as an empty list, so a reply with no data field leaves an empty list, not
            /// null.
            /// </summary>
            private List<gettoken> _data = new List<gettoken>();

            public bool success { get => _success; set => _success = value; }
            public string msg { get => _msg; set => _msg = value; }
            public int code { get => _code; set => _code = value; }

            public List<gettoken> data { get => _data; set => _data = value; }
        }
        /// <summary>
        /// Same envelope as getreturn, with updateUrl items in data.
        /// </summary>
        public class getreturn2
        {
          
            private bool _success;
            private string _msg;
            private int _code;
            private List<updateUrl> _data = new List<updateUrl>();

            public bool success { get => _success; set => _success = value; }
            public string msg { get => _msg; set => _msg = value; }
            public int code { get => _code; set => _code = value; }
            public List<updateUrl> data { get => _data; set => _data = value; }
        }

        public class updateUrl
        {
            private string _relativePath;
            private string _fileId;
            private string _version;

            public string relativePath
            {
                get => _relativePath;
                set => _relativePath = value;
            }

            public string fileId
            {
                get => _fileId;
                set => _fileId = value;
            }

            public string version
            {
                get => _version;
                set => _version = value;
            }
        }

        public class geturl
        {
            private string _softwareUrl;
            private string _licenseUrl;

            public string softwareUrl
            {
                get => _softwareUrl;
                set => _softwareUrl = value;
            }

            public string licenseUrl
            {
                get => _licenseUrl;
                set => _licenseUrl = value;
            }
        }

        public class gettoken
        {
            private string _token;

            public string token
            {
                get => _token;
                set => _token = value;
            }
        }

        /// <summary>
        /// Same envelope as getreturn, with getpassword items in data.
        /// </summary>
        public class getreturn1
        {
           
            private bool _success;
            private string _msg;
            private int _code;
            private List<getpassword> _data = new List<getpassword>();

            public bool success
            {
                get => _success;
                set => _success = value;
            }

            public string msg
            {
                get => _msg;
                set => _msg = value;
            }

            public int code
            {
                get => _code;
                set => _code = value;
            }

            public List<getpassword> data
            {
                get => _data;
                set => _data = value;
            }
        }

        public class getpassword
        {
            private string _authCode;

            public string authCode
            {
                get => _authCode;
                set => _authCode = value;
            }
        }
    }
}
