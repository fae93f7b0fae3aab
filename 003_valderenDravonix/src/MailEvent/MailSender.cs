/*
 * Sends one notification mail per call. SendMail wraps the virtual Send and turns any exception
 * into a logged error and a false result. Pop3PostMan implements Send with System.Net.Mail,
 * authenticating with the sender account and a decrypted password.
 */
using System;
using valderen.Dravonix.Relation;


namespace valderen.Dravonix.MailEvent
{
    class eMailPostman
    {
        public eMailPostman()
        {

        }

             
        public bool SendMail(Alarm2SmtpInfoItem mailsetting, string mailcontent)
        {
            bool bSend = false;

            try
            {
                Send(mailsetting, mailcontent);
                bSend = true;
            }
            catch (Exception err)
            {
                RuntimeLog.Instance.Exception("SMTP send mail error,", err);
            }

            return bSend;
        }

        /// <summary>
        /// The base does nothing, so SendMail on a plain eMailPostman returns true without sending
        /// anything.
        /// </summary>
        protected virtual void Send(Alarm2SmtpInfoItem mailsetting, string mailcontent) { }
 

    }


    class Pop3PostMan : eMailPostman
    {
        protected override void Send(Alarm2SmtpInfoItem mailsetting, string mailcontent)
        {
            System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(mailsetting.Server, mailsetting.ServerPort);
            // The later Credentials assignment replaces the default credentials. Mono's
            // SmtpClient refuses default credentials, so the line is skipped there.
            if (Type.GetType("Mono.Runtime") == null)
                client.UseDefaultCredentials = true;
            client.DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network;
            client.EnableSsl = Convert.ToBoolean(mailsetting.EnableSsl);

            // The user name is the part of SendAccount before the first '@'; an account without
            // '@' is used whole.
            string[] temp = mailsetting.SendAccount.Split('@');
            string password = CollectUtil.Decrypt(mailsetting.SendPassword);


            client.Credentials = new System.Net.NetworkCredential(temp[0].ToString(), password);

            System.Net.Mail.MailMessage mm = new System.Net.Mail.MailMessage();
            mm.From = new System.Net.Mail.MailAddress(mailsetting.SendAccount);
            mm.To.Add(mailsetting.Receiver);

            mm.Body = mailcontent;
            // The body is HTML because MailEventFormat emits font and br tags.
            mm.IsBodyHtml = true;
            mm.Subject = "Valderen Dravonix 2.0 Event Message Alert";

            // Any SMTP failure throws out of Send and is caught by SendMail.
            client.Send(mm);
            client.Dispose();
            Console.WriteLine(string.Format("Send Mail test!{0}", DateTime.UtcNow.ToString()));
        }

    }

}
