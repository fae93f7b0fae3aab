/*
 * Runs the warranty data job as a task, either posting collected device data to a web endpoint or
 * writing it to a local file, as chosen by Type. Both paths go through EncodeData, which asks
 * CollectWarranty for the device JSON and wraps it with the user key into an upload message.
 * Callers set Type, and ExportPath or Password where needed, before the task runs, then read
 * Success and LastError.
 */
using System;
using System.Threading;
using System.IO;
using System.Net;
using System.Text;
using valderen.Dravonix;
using valderen.Dravonix.Model;
using ShareUILibrary.Task;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManagerAP.View
{
    internal class ProcessWarrantyTask : ConnectTask
    {
        /// <summary>
        /// Any value other than UploadServer or ExportFile makes Run do nothing except the delay.
        /// </summary>
        public WarrantyTaskType Type { get; set; }
        public bool Success { get; set; }
        public string LastError { get; set; }
        public string ExportPath { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Given by the constructor and may be null; in that case EncodeData replaces it with a
        /// default key.
        /// </summary>
        WarrantyUserKey m_userKey = null;
        CollectWarranty m_collector = new CollectWarranty();

        public ProcessWarrantyTask(WarrantyUserKey key)
        {
            Name = "UploadWarrantyTask";
            m_userKey = key;
            LastError = string.Empty;
            ExportPath = string.Empty;
            Password = string.Empty;
        }

        protected override void Run()
        {
            DateTime timebefore = DateTime.UtcNow;
            if (Type == WarrantyTaskType.UploadServer)
            {
                UploadContent();
            }
            else if (Type == WarrantyTaskType.ExportFile)
            {
                SaveContentFile();
            }
            DateTime timenow = DateTime.UtcNow;
            // Pads each run to at least four seconds: work taking 1.5 s is followed by a 2.5 s
            // sleep, and work taking 5 s gets no sleep.
            TimeSpan timeout = new TimeSpan(0, 0, 4);
            timeout = timeout - (timenow - timebefore);
            if (timeout.Ticks > 0)
            {
                Thread.Sleep(timeout);
            }
        }

        private WarrantyUploadData EncodeData()
        {
            // Without a key, the organisation field is taken from Password, which falls back to a
            // fixed default when empty.
            if (m_userKey == null)
            {
                if (string.IsNullOrEmpty(Password)) Password = "vendor";
                m_userKey = new WarrantyUserKey()
                {
                    Email = "support@vendor.example",
                    Org = Password
                };
            }
            WarrantyUploadData uploadMsg = new WarrantyUploadData(m_userKey.Email);
            string szResponse = m_collector.QueryDeviceInfo();
            // A collector error counts as failure even if JSON came back; its localized message is
            // copied so the catch block in the caller keeps it.
            if (!string.IsNullOrEmpty(m_collector.LastError) || string.IsNullOrEmpty(szResponse))
            {
                LastError = m_collector.LastError;
                throw new Exception("Encode upload data error");
            }
            uploadMsg.SetContent(m_userKey, szResponse);
            return uploadMsg;
        }

        private void UploadContent()
        {
            try
            {
                WarrantyUploadData uploadMsg = EncodeData();
                // The endpoint is the key's base address and API path joined with a slash.
                HttpWebRequest httpRequest = (HttpWebRequest)HttpWebRequest.Create(m_userKey.BaseUrl + "/" + m_userKey.ApiPath);
                httpRequest.ContentType = "application/json; charset=utf-8";
                httpRequest.Method = "POST";
                using (StreamWriter writer = new StreamWriter(httpRequest.GetRequestStream()))
                {
                    string szOutput = JsonConvert.SerializeObject(uploadMsg);
                    writer.Write(szOutput);
                    writer.Flush();
                }

                // A non-success HTTP status makes GetResponse throw a WebException, which is
                // handled by the catch block below.
                HttpWebResponse httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                using(StreamReader reader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    // The reply body is a JSON string holding Base64 of UTF-16 text; success
                    // requires it to decode to exactly the email that was sent.
                    string szInput = JsonConvert.DeserializeObject<string>(reader.ReadToEnd());
                    string szDecode = Encoding.Unicode.GetString(Convert.FromBase64String(szInput));
                    if (httpResponse.StatusCode == HttpStatusCode.OK && string.CompareOrdinal(szDecode, m_userKey.Email) == 0)
                    {
                        Success = true;
                    }
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Upload warranty data error,", ex);
                if (string.IsNullOrEmpty(LastError))
                {
                    LastError = LanguagePack.LangManager.Instance.LS("IDS_MSG_UPLOAD_ERROR");
                }
            }
        }

        private void SaveContentFile()
        {
            try
            {
                WarrantyUploadData uploadMsg = EncodeData();
                // Overwrites any existing file. On failure, Success stays false and LastError
                // holds only what EncodeData set.
                StreamWriter writer = new StreamWriter(ExportPath, false);
                writer.Write(JsonConvert.SerializeObject(uploadMsg));
                writer.Close();
                Success = true;
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Save warranty data error,", ex);
            }
        }
    }
}
