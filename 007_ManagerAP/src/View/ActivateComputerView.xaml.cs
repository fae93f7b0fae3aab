/*
 * Lets the user enable or disable activation for a chosen set of computers, checking the choice
 * against license seat counts. SetupComputer copies the caller's computers into m_vSelected. When
 * the grid loads, a QueryActivationTask is queued on TaskAgent, and its callback stores the
 * resulting LicenseInfo. UpdateActivateTitle then shows the total, remaining and selected counts.
 * The Enable and Disable buttons validate the selection before SaveActivation sends it through
 * OClient's system with the current account session. On success it re-queries the license and
 * tells the monitor UI. Language changes relabel the controls, and Release drops the language
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using LanguagePack;
using ShareUILibrary;
using valderen.Dravonix;
using valderen.Dravonix.License;
using valderen.Dravonix.Task;

namespace ManagerAP.View
{
    /// <summary>
    /// ActivateComputerView.xaml 的互動邏輯
    /// </summary>
    public partial class ActivateComputerView : UserControl
    {
        /// <summary>
        /// Computers to act on. SetupComputer fills this copy, so later changes to the caller's
        /// list do not alter it.
        /// </summary>
        private List<ComputerInfo>  m_vSelected = new List<ComputerInfo>();
        /// <summary>
        /// Result of the latest activation query. It is null until AfterQueryTask runs, and while
        /// it is null every license count reads as zero.
        /// </summary>
        private LicenseInfo         m_licInfo = null;


        public ActivateComputerView()
        {
            InitializeComponent();

            // This subscription stays until Release is called.
            LangManager.Instance.AddLanguageEvent( new LangManager.ChangeLanguageHandler(this.OnChangeLanguage) );
        }

        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            this.BtnEnable.Content  = ChangeEvent.Link.LS("IDS_BUTTON_ENABLE_ACTIVATION");
            this.BtnDisable.Content = ChangeEvent.Link.LS("IDS_BUTTON_DISABLE_ACTIVATION");
            this.BtnCancel.Content  = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");

            // The count labels embed localized prefixes, so they are rebuilt along with the
            // buttons.
            UpdateActivateTitle();
        }

        public void Release()
        {
            LangManager.Instance.RemoveEvent( new LangManager.ChangeLanguageHandler(OnChangeLanguage) );
        }

        /// <summary>
        /// The parameter is untyped. Null or anything other than a List&lt;ComputerInfo&gt; is
        /// ignored and leaves the previous selection in place.
        /// </summary>
        public void SetupComputer(Object param)
        {
            if( param == null )
                return;

            List<ComputerInfo> vComputer = param as List<ComputerInfo>;
            if( vComputer == null )
                return;

            // Replaces the selection rather than appending to it.
            this.m_vSelected.Clear();
            foreach(ComputerInfo info in vComputer)
                this.m_vSelected.Add(info);

            this.UpdateActivateTitle();
        }

        /// <summary>
        /// Remaining seats are license entries minus the activated count. For example, 10 entries
        /// with 7 activated shows total 10 and remain 3.
        /// </summary>
        private void UpdateActivateTitle()
        {
            int total = 0;
            int remain = 0;

            if( this.m_licInfo != null )
            {
                total = this.m_licInfo.Content.Count;
                remain = total - this.m_licInfo.ActivateCount;
            }

            tbLicCount.Text = String.Format("{0} : {1}", LangManager.Instance.LS("IDS_DLG_LIC_COUNT"), total.ToString());
            tbRemainCount.Text = String.Format("{0} : {1}", LangManager.Instance.LS("IDS_DLG_LICREMAIN_COUNT"), remain.ToString());
            tbSelectCount.Text = String.Format("{0} : {1}", LangManager.Instance.LS("IDS_DLG_SELECT_COUNT"), this.m_vSelected.Count.ToString());
        }

        /// <summary>
        /// Only refreshes the labels; no state changes here.
        /// </summary>
        private void SwitchEnable_Click(object sender, RoutedEventArgs e)
        {
            UpdateActivateTitle();
        }
        
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // The license counts are queried on load, so the labels show zeros until the task
            // finishes.
            RefreshLicenseInfo();
        }

        private void RefreshLicenseInfo()
        {
            QueryActivationTask query = new QueryActivationTask();
            // The finished task is handed back to AfterQueryTask, which reads its Info.
            query.TaskNotify += new OTask.FinishHandler(AfterQueryTask);
            TaskAgent.Instance.Add(query);
        }

        private void AfterQueryTask(OTask task)
        {
            // Any other task type is ignored.
            QueryActivationTask ac = task as QueryActivationTask;
            if( ac == null )
                return;

            this.m_licInfo = ac.Info;

            this.UpdateActivateTitle();
        }

        private void BtnEnable_Click(object sender, RoutedEventArgs e)
        {
            // The && short-circuits, so the count check runs only when something is selected, and
            // the user sees at most one alert.
            if( this.CheckSelectCount() && this.CheckEnableCount() )
            {
                this.SaveActivation(ComputerActivatePrefer.EnableActivation);
            }
        }

        private void BtnDisable_Click(object sender, RoutedEventArgs e)
        {
            if( this.CheckSelectCount() && this.CheckDisableCount() )
            {
                this.SaveActivation(ComputerActivatePrefer.DisableActivation);
            }
        }

        private bool CheckSelectCount()
        {
            bool fRet = false;

            if( this.m_vSelected.Count > 0 )
            {
                fRet = true;
            }
            else
            {
                this.StatusBanner.ShowAlertMessage( LangManager.Instance.LS("IDS_MSG_SELECT_ANY_TARGET") );
            }

            return fRet;
        }

        /// <summary>
        /// Passes only when the selection holds at least one NoActivation computer and that number
        /// fits the remaining seats. Computers in other states are not counted. For example, with
        /// remain 3 and 4 non-activated computers selected, the exceed alert is shown and the
        /// method returns false.
        /// </summary>
        private bool CheckEnableCount()
        {
            bool fRet = false;
            int remain = 0;
            
            if( this.m_licInfo != null )
                remain = this.m_licInfo.Content.Count - this.m_licInfo.ActivateCount;

            int checkActivateCount = 0;
            int checkNotActivateCount = 0;
            foreach(ComputerInfo info in this.m_vSelected)
            {
                if( info.ActivationResult == ComputerActivateResult.NoActivation )
                    checkNotActivateCount++;
                else if( info.ActivationResult == ComputerActivateResult.Activated )
                    checkActivateCount++;
            }

            if( checkNotActivateCount > 0 )
            {
                if( checkNotActivateCount <= remain )
                {
                    fRet = true;
                }
                else
                {
                    this.StatusBanner.ShowAlertMessage( LangManager.Instance.LS("IDS_MSG_ACTIVATE_EXCEED") );
                }
            }
            else
            {
                this.StatusBanner.ShowAlertMessage( LangManager.Instance.LS("IDS_MSG_SELECT_NOT_ACTIVATE") );
            }

            return fRet;
        }

        /// <summary>
        /// Passes when at least one selected computer is Activated; other states are ignored.
        /// </summary>
        private bool CheckDisableCount()
        {
            bool fRet = false;

            int checkActivateCount = 0;
            foreach(ComputerInfo info in this.m_vSelected)
            {
                if( info.ActivationResult == ComputerActivateResult.Activated )
                    checkActivateCount++;
            }
            if( checkActivateCount > 0 )
            {
                fRet = true;
            }
            else
            {
                this.StatusBanner.ShowAlertMessage( LangManager.Instance.LS("IDS_MSG_SELECT_ACTIVATE") );
            }

            return fRet;
        }

        /// <summary>
        /// The whole selection is sent with the chosen preference, not only the computers that
        /// passed the checks.
        /// </summary>
        private void SaveActivation(ComputerActivatePrefer prefer)
        {
            if( this.m_vSelected.Count <= 0 )
                return;

            // These early exits show no banner message.
            if( !OClient.Instance.CheckValid() )
                return;

            if( !PopupCreator.Instance.CheckAccountLogin() )
                return;

            try
            {
                IonyxSystem objSystem = OClient.Instance.System;
                if( objSystem == null )
                    return;

                AccountSession session = PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus ret = objSystem.UpdateActivation(session, this.m_vSelected, prefer);
                if( ret == SystemCmdStatus.Success )
                {
                    this.StatusBanner.ShowSuccessMessage( PopupCreator.Instance.GetAccountStatusMsg(SystemCmdStatus.Success) );

                    // After success, the license counts are re-queried and the monitor view is
                    // told relations changed, so both show the new state.
                    this.RefreshLicenseInfo();
                    ManagerWnd.Instance.GetWindow().MonitorUI.FinishModifyRelation();
                    
                    RuntimeLog.Instance.Log(LogStatus.Default, string.Format("Update activation, prefer:{0}, count:{1}.", prefer.ToString(), this.m_vSelected.Count.ToString()));
                }
                else if( ret == SystemCmdStatus.SessionNull )
                {
                    // A missing session opens the login prompt instead of showing an alert.
                    PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    string msg = PopupCreator.Instance.GetAccountStatusMsg(ret);
                    this.StatusBanner.ShowAlertMessage(msg);

                    RuntimeLog.Instance.Log(LogStatus.Critical, "Update activation error, msg: " + msg);
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged and passed to OClient, so none escape the click handler.
                RuntimeLog.Instance.Exception("Update activation error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.Activation);
        }
    }
}
