/*
 * Periodically confirms the license with a support site over HTTPS. Check is the throttled entry
 * point: it queues Run on the thread pool only when more than three minutes have passed since the
 * last successful check. A static lock serializes Check and Run across instances. Run posts the
 * current check ID and accepts the reply only if it decodes back to the same ID.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace valderen.Dravonix.License
{
    internal class CheckLicenseTask
    {
        static readonly object _accessKey = new object();
        DateTime m_lastCheck;
        int m_exceptionCount;
        bool m_bFirstConnected;

        public CheckLicenseTask()
        {
        }

        public void Check()
        {
            lock (CheckLicenseTask._accessKey)
            {
                // m_lastCheck starts at DateTime.MinValue and changes only on a matching reply, so
                // the first call queues a run, and so does every call after a failed check.
                if ((DateTime.UtcNow - m_lastCheck).TotalMinutes > 3)
                    System.Threading.ThreadPool.QueueUserWorkItem(Run);
            }
        }

        public void Run(Object dummy)
        {
            lock (CheckLicenseTask._accessKey)
            {
                try
                {
                    string requestAdd = "https://support-portal.example/api/app/checklicense";
                    HttpWebRequest Request = (HttpWebRequest)HttpWebRequest.Create(requestAdd);
                    Request.ContentType = "application/json; charset=utf-8";
                    Request.Method = "POST";
                    Request.Timeout = 30000;        // 30secs
                    string userName = CollectUtil.Decrypt("ENCRYPTED_USERNAME_PLACEHOLDER", null, null, false);
                    string passWord = CollectUtil.Decrypt("ENCRYPTED_PASSWORD_PLACEHOLDER", null, null, false);
                    string s = LicenseManager.Instance.LastCheckID;
                    // Standard HTTP Basic credentials: "user:password" as ISO-8859-1 bytes, then
                    // Base64.
                    string svcCredentials = Convert.ToBase64String(ASCIIEncoding.GetEncoding("ISO-8859-1").GetBytes(userName + ":" + passWord));
                    Request.Headers.Add("Authorization", "Basic " + svcCredentials);

                    using (StreamWriter streamWritter = new StreamWriter(Request.GetRequestStream()))
                    {
                        // The check ID is sent as a JSON string literal.
                        string bulk = JsonConvert.SerializeObject(s);
                        streamWritter.Write(bulk);
                        streamWritter.Flush();
                    }
                    HttpWebResponse Response = (HttpWebResponse)Request.GetResponse();
                    using (StreamReader streamReader = new StreamReader(Response.GetResponseStream()))
                    {
                        string result = streamReader.ReadToEnd();
                        if (Response.StatusCode == HttpStatusCode.OK && !string.IsNullOrEmpty(result))
                        {
                            // The reply is a JSON string holding Base64 of UTF-16 text. It must
                            // equal the sent ID by ordinal comparison, otherwise nothing is
                            // updated or logged.
                            string base64StringResult = JsonConvert.DeserializeObject<string>(result);
                            string guid = Encoding.Unicode.GetString(Convert.FromBase64String(base64StringResult));
                            if (string.CompareOrdinal(guid, s) == 0)
                            {
                                m_lastCheck = DateTime.UtcNow;
                                m_exceptionCount = 0;
                                // Logs success once per connected stretch, because the catch block
                                // clears this flag and the next success is logged again.
                                if (!m_bFirstConnected)
                                {
                                    m_bFirstConnected = true;
                                    RuntimeLog.Instance.Log(LogStatus.Success, "Connect to support site, match GUID: " + guid);
                                }
                            }
                        }
                        else
                            RuntimeLog.Instance.Log(LogStatus.Warning, "Failed connect to support site");
                    }
                }
                catch (Exception e)
                {
                    m_bFirstConnected = false;
                    // Only the first two consecutive exceptions are traced, and later ones stay
                    // silent until a matching reply resets the counter.
                    if (++m_exceptionCount < 3)
                        System.Diagnostics.Trace.TraceError("Check license exception: {0}", e.ToString());
                }
            }
        }
    }
}
