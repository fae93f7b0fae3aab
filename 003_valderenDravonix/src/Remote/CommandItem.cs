/*
 * Carries one remote configuration command as a WCF data contract and renders it as a localized
 * one-line summary. TranslateCommand switches on Command and passes Value, Message or Param to
 * small formatting helpers. Each helper looks its label up through LangManager.Instance.LS and
 * joins it with the command's data. IsValid is the test the command manager uses to tell a real
 * command item from an empty placeholder.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel.Discovery;
using LanguagePack;

namespace valderen.Dravonix.Remote
{
    [DataContract]
    public class CommandItem
    {
        [DataMember]
        public int CommandID { get; set; }
        [DataMember]
        public ClientConfigType Command { get; set; }
        [DataMember]
        public int Value { get; set; }
        [DataMember]
        public string Message { get; set; }
        [DataMember]
        public string Param { get; set; }
        [DataMember]
        public AlertActionType Action { get; set; }
        /// <summary>
        /// RunAfterLoading has no DataMember attribute, so DataContractSerializer leaves it out of
        /// the serialized form and it never crosses the wire.
        /// </summary>
        public bool RunAfterLoading { get; set; }

        /// <summary>
        /// The DataContractSerializer does not run constructors, so a deserialized item with
        /// missing members keeps them null. Only items built in code get these empty-string
        /// defaults.
        /// </summary>
        public CommandItem()
        {
            // An empty string rather than null lets the formatters print a bare label. It also
            // lets string.IsNullOrEmpty checks on Param treat a new item as having no file.
            Message = string.Empty;
            Param = string.Empty;
        }

        public bool IsValid()
        {
            // Both parts are required. CommandID 0 with Brightness is invalid, and CommandID 5
            // with Default is invalid. CommandID 5 with Brightness is valid.
            if (CommandID > 0 && ClientConfigType.Default != Command)
            {
                return true;
            }
            return false;
        }

        private string ConvertPercent(string csKeyId, int value)
        {
            // For example, Value 30 produces the localized label, then " : 30%".
            return string.Format("{0} : {1}%", LangManager.Instance.LS(csKeyId), value);
        }

        private string ConverOption(string csKeyId, int option)
        {
            // Only exactly 0 maps to the off text. Any other value, including negatives, shows the
            // on text.
            string csOption = (0 == option?LangManager.Instance.LS("IDS_DLG_REMOTE_OFF"):
                LangManager.Instance.LS("IDS_DLG_REMOTE_ON"));
            return string.Format("{0} : {1}", LangManager.Instance.LS(csKeyId), csOption);
        }

        private string ConvertMessage(string csKeyId, string message)
        {
            return string.Format("{0} : {1}", LangManager.Instance.LS(csKeyId), message);
        }

        private string ConvertMessageParam(string csKeyId, string message, string param)
        {
            // The command text and its parameter are separated by " / ", giving "label : message /
            // param".
            return string.Format("{0} : {1} / {2}", LangManager.Instance.LS(csKeyId), message, param);
        }

        public string TranslateCommand()
        {
            // Any Command value without a case below, including Default, falls through and returns
            // this empty string.
            string csRet = string.Empty;
            switch (Command)
            {
                case ClientConfigType.LowComputerPower:
                    csRet = ConvertPercent("IDS_DLG_REMIND_LOW_POWER", Value);
                    break;
                case ClientConfigType.CriticalComputerPower:
                    csRet = ConvertPercent("IDS_ACTION_HIBERNATE", Value);
                    break;

                case ClientConfigType.Brightness:
                    csRet = ConvertPercent("IDS_ACTION_BRIGHTNESS", Value);
                    break;
                case ClientConfigType.SendMessage:
                    csRet = ConvertMessage("IDS_TABLE_MESSAGE", Message);
                    break;

                case ClientConfigType.ReadingLight:
                    csRet = ConverOption("IDS_DLG_REMOTE_READLIGHT", Value);
                    break;
                case ClientConfigType.Speaker:
                    csRet = ConverOption("IDS_DLG_REMOTE_SPEAKER", Value);
                    break;
                case ClientConfigType.Touch:
                    csRet = ConverOption("IDS_DLG_REMOTE_TOUCH", Value);
                    break;
                case ClientConfigType.ExecuteShell:
                    csRet = ConvertMessageParam("IDS_DLG_REMOTE_COMMANDLINE", Message, Param);
                    break;
                case ClientConfigType.ConnectNewServer:
                    csRet = ConvertMessageParam("IDS_DLG_SERVER_ADDRESS", Message, Param);
                    break;

                case ClientConfigType.DownloadBIOS:
                case ClientConfigType.DownloadEC:
                case ClientConfigType.DownloadUPower:
                    csRet = ConvertMessage("IDS_DLG_REMOTE_UPDATE", Message);
                    break;
                case ClientConfigType.DownloadDravonix:
                    csRet = ConvertMessage("IDS_DLG_REMOTE_UPDATE", Message);
                    break;

                case ClientConfigType.LostConnection:
                    // The label is followed by the translated Value in parentheses, then the
                    // free-text Message.
                    csRet = string.Format("{0}({1}) : {2}",
                        LangManager.Instance.LS("IDS_ALARM_TYPE_LOSTCONNECT"),
                        TranslateUtil.TranslateLostText(Value), Message);
                    break;
                case ClientConfigType.LowBatteryCapacity:
                    csRet = ConvertMessage("IDS_ALARM_TYPE_LOW_BAT_POWER", Message);
                    break;
                case ClientConfigType.HighChargeCycle:
                    // Value is printed bare in parentheses, with no unit and no Message.
                    csRet = string.Format("{0}({1})", LangManager.Instance.LS("IDS_ALARM_TYPE_CYCLE"), Value);
                    break;
                case ClientConfigType.LowBatteryAttenuation:
                    // Value is printed as a percentage in parentheses, followed by Message.
                    csRet = string.Format("{0}({1}%) : {2}", LangManager.Instance.LS("IDS_ALARM_TYPE_ATTENUATION"), Value, Message);
                    break;
                case ClientConfigType.LowDiskLifespan:
                    // Value is printed with a " GB" suffix in parentheses.
                    csRet = string.Format("{0}({1} GB)", LangManager.Instance.LS("IDS_TABLE_DISK_CAPACITY"), Value);
                    break;
                case ClientConfigType.LowDiskCapacity:
                    csRet = string.Format("{0}({1}%) : {2}", LangManager.Instance.LS("IDS_TABLE_DISK_LIFESPAN"), Value, Message);
                    break;
                case ClientConfigType.RemoteControl:
                    csRet = ConvertMessage("IDS_DLG_REMOTE_CONTROL", Message);
                    break;
                case ClientConfigType.RemoteUpdate:
                    csRet = ConvertMessage("IDS_DLG_REMOTE_UPDATE", Message);
                    break;
                case ClientConfigType.Recovery:
                    string csTranslate = string.Empty;
                    RecoveryOption option = RecoveryOption.Default;
                    // Enum.Parse throws on a null, empty or unknown name, so the catch below logs
                    // it and csRet stays empty. A numeric string such as "7" parses even when no
                    // member has that value. It then matches no inner case and produces the label
                    // with an empty option text.
                    try
                    {
                        option = (RecoveryOption)Enum.Parse(typeof(RecoveryOption), Param);
                        switch (option)
                        {
                            case RecoveryOption.Backup:
                                csTranslate = LangManager.Instance.LS("IDS_DLG_COVER_BACKUP");
                                break;
                            case RecoveryOption.LatestRecovery:
                                csTranslate = LangManager.Instance.LS("IDS_DLG_COVER_LATEST");
                                break;
                            case RecoveryOption.OriginalRecovery:
                                csTranslate = LangManager.Instance.LS("IDS_DLG_COVER_ORIGINAL");
                                break;
                        }
                        // Parsed options without a case, such as Default, still reach this line
                        // with csTranslate empty.
                        csRet = ConvertMessage("IDS_DLG_RECOVERY", csTranslate);
                    }
                    catch (Exception ex)
                    {
                        // The exception is only logged, so the caller receives an empty summary
                        // and no error.
                        RuntimeLog.Instance.Exception("Parse recovery option error,", ex);
                    }
                    break;
            }

            return csRet;
        }
    }
}
