/*
 * Assigns one or more computers to a group, location or region, the kind being fixed when the
 * control is built. The constructor fills the combo box with the existing relations of that kind
 * and remembers their highest display order. SetupComputer must be called with a
 * List<ComputerInfo> before Save can do anything, and it stores clones of those computers. Save
 * takes either the chosen relation's ID or one created on the server by DoAddNewRelation, writes
 * that ID into every clone, and uploads them all. It then refreshes the monitor, alarm, option and
 * client-config views so they show the new assignment.
 */
namespace ManagerAP.View {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    using valderen.Dravonix;

    using ManagerAP.Model;
    using valderen.Dravonix.Task;
    using LanguagePack;

    /// <summary>
    /// PickRelationView.xaml 的互動邏輯
    /// </summary>
    public partial class PickRelationView : UserControl {

        /// <summary>
        /// Highest DisplayOrder among the relations loaded into the combo box, starting from zero;
        /// DoAddNewRelation places a new relation one past it.
        /// </summary>
        private int m_maxDisplayOrder;
        /// <summary>
        /// Clones of the computers handed to SetupComputer; Save edits and uploads these copies,
        /// not the caller's objects, and does nothing while this list is empty.
        /// </summary>
        private List<ComputerInfo> m_vSelected = new List<ComputerInfo>();
        /// <summary>
        /// Set once in the constructor; it picks the caption keys, which relations are listed, the
        /// type passed to TryUpdateRelation and which popup CloseView closes.
        /// </summary>
        private ComputerRelationType m_type;

        public PickRelationView(ComputerRelationType type) {
            m_type = type;
            InitializeComponent();
            // Must follow InitializeComponent, because it fills cbSelectRelation, which only
            // exists once the XAML is loaded.
            SetupRelationComboBox();
            //language
            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        /// <summary>
        /// Only the two radio captions depend on the relation type, and any other type leaves them
        /// as they are; the Save and Close captions are set in every case.
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent) {
            switch (m_type) {
                case ComputerRelationType.Group:
                    this.rbPickRelation.Content = ChangeEvent.Link.LS("IDS_DLG_GROUP_ADDTO");
                    this.rbCreateRelation.Content = ChangeEvent.Link.LS("IDS_DLG_GROUP_CREATE_NEW");;
                    break;
                case ComputerRelationType.Location:
                    this.rbPickRelation.Content = ChangeEvent.Link.LS("IDS_DLG_LOCATION_ADDTO");
                    this.rbCreateRelation.Content = ChangeEvent.Link.LS("IDS_DLG_LOCATION_CREATE_NEW");
                    break;
                case ComputerRelationType.Region:
                    this.rbPickRelation.Content = ChangeEvent.Link.LS("IDS_DLG_REGION_ADDTO");
                    this.rbCreateRelation.Content = ChangeEvent.Link.LS("IDS_DLG_REGION_CREATE_NEW");
                    break;
            }
            this.BtnSave.Content = ChangeEvent.Link.LS("IDS_BUTTON_SAVE");
            this.BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
        }

        /// <summary>
        /// Returns quietly on null or on anything that is not a List&lt;ComputerInfo&gt;; calling
        /// it again appends, so a computer passed twice is uploaded twice.
        /// </summary>
        public void SetupComputer(object param) {
            if (param == null) {
                return;
            }
            List<ComputerInfo> vList = param as List<ComputerInfo>;
            if (vList == null) {
                return;
            }
            foreach (var info in vList) {
                m_vSelected.Add(info.Clone()); //clone one
            }
        }

        private void SetupRelationComboBox() {
            List<ComputerRelation> vRelation = RelationTracker.Instance.Relation.GetRelation(m_type, true);
            foreach (var relation in vRelation) {
                // With display orders 1, 3 and 2 this leaves 3; an empty list or only negative
                // orders leave 0.
                if (relation.DisplayOrder > m_maxDisplayOrder) {
                    m_maxDisplayOrder = relation.DisplayOrder;
                }
            }
            cbSelectRelation.ItemsSource = vRelation;
            // SelectedValue then yields the RelationID, which BtnSave_Click casts to int.
            cbSelectRelation.SelectedValuePath = "RelationID";
            //the first one select
            int index = 0;
            // With two or more relations the second one is preselected, with exactly one the
            // first, and with none nothing is selected.
            if (vRelation.Count > 1) {
                index = 1;
            }
            if (index < vRelation.Count) {
                cbSelectRelation.SelectedItem = vRelation[index];
            }

        }

        // 儲存 
        private void BtnSave_Click(object sender, RoutedEventArgs e) {
            // Checks run in order: selection, client validity, then login, which can make the
            // account window visible.
            if (m_vSelected.Count <= 0) {
                return;
            }
            if (!OClient.Instance.CheckValid()) {
                return;
            }
            if (!PopupCreator.Instance.CheckAccountLogin()) {
                return;
            }
            // If neither radio button is checked, 0 is written as the relation ID.
            int nRelationID = 0;
            if (rbPickRelation.IsChecked == true) {
                nRelationID = (int)cbSelectRelation.SelectedValue;
            }else if (rbCreateRelation.IsChecked == true) { // need to check first
                // Returns 0 for an empty or existing name, a failed check or a server error;
                // returning early leaves the clones unchanged.
                nRelationID = DoAddNewRelation();
                if (nRelationID <= 0) {
                    return;
                }
            }
            //try update the relation id, server side will check if is the same
            foreach (var nInfo in m_vSelected) {
                // Only the local clones change here; nothing reaches the server until
                // UploadRelation.
                nInfo.TryUpdateRelation(m_type, nRelationID);
            }
            // The refresh calls below run whether or not the upload succeeded.
            UploadRelation();
            ManagerWnd.Instance.GetWindow().MonitorUI.FinishModifyRelation();
            ManagerWnd.Instance.GetWindow().AlarmUI.RefreshRelation();
            PopupCreator.Instance.ReloadAllRelationView(m_type);
            PopupCreator.Instance.RefreshClientConfigSelection();
        }

        private void UploadRelation() {
            try {
                AccountSession session = PopupCreator.Instance.GetAccountSession();
                //upload all
                SystemCmdStatus actStatus = OClient.Instance.Info.UpdateAllComputer(session, m_vSelected);
                if (actStatus == SystemCmdStatus.Success) {
                    RelationTracker.Instance.RefreshDevice(); //invke refresh with server
                    ManagerWnd.Instance.GetWindow().ShowMessage(false, PopupCreator.Instance.GetAccountStatusMsg(SystemCmdStatus.Success));
                    // The view closes only on success, so after a timeout or an error it stays
                    // open and Save can be pressed again.
                    CloseView();
                    RuntimeLog.Instance.Log(LogStatus.Success, "Save computer relation, count: " + m_vSelected.Count);
                } else if (actStatus == SystemCmdStatus.SessionTimeout) {
                    PopupCreator.Instance.ShowAccountLogin();
                } else {
                    string sMessage = PopupCreator.Instance.GetAccountStatusMsg(actStatus);
                    ManagerWnd.Instance.GetWindow().ShowMessage(true, sMessage);
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Save computer relation error, msg: " + sMessage);
                }
            } catch (Exception err) {
                // Exceptions are logged and handed to OClient, and the view stays open.
                RuntimeLog.Instance.Exception("Save computer relation error,", err);
                OClient.Instance.TakeExecption(err);
            }
        }

        private int DoAddNewRelation() {
            int nSelectID = 0;
            if (!OClient.Instance.CheckValid()) {
                return nSelectID;
            }
            if (!PopupCreator.Instance.CheckAccountLogin()) {
                return nSelectID;
            }
            try {
                if (string.IsNullOrEmpty(txInputRelationName.Text)) {
                    return nSelectID;
                }
                // A positive ID from the name lookup means the name is already taken, so no
                // duplicate is created.
                int nid = RelationTracker.Instance.Relation.QueryID(txInputRelationName.Text);
                if (nid > 0) { //exist
                    ManagerWnd.Instance.GetWindow().ShowMessage(true, LangManager.Instance.LS("IDS_MSG_RELATION_EXISTS"));
                    return nSelectID;
                }
                ComputerRelation newRelation = new ComputerRelation();
                newRelation.Name = txInputRelationName.Text;
                newRelation.Type = m_type;
                // With a highest loaded order of 3, the new relation gets 4.
                newRelation.DisplayOrder = m_maxDisplayOrder + 1;
                AccountSession session = PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus actStatus = OClient.Instance.Info.AddNewComputerRelation(session, newRelation);
                if (actStatus == SystemCmdStatus.Success) {
                    RuntimeLog.Instance.Log(LogStatus.Success, "Add new relation, name: " + txInputRelationName.Text);
                    // The cache is downloaded again so that the ID assigned by the server can be
                    // looked up by the new name.
                    RelationTracker.Instance.DownloadRelation(); //force the cache be refreshed
                    nSelectID = RelationTracker.Instance.Relation.QueryID(newRelation.Name);
                } else if (actStatus == SystemCmdStatus.SessionTimeout) {
                    PopupCreator.Instance.ShowAccountLogin();
                } else {
                    string sMessage = PopupCreator.Instance.GetAccountStatusMsg(actStatus);
                    ManagerWnd.Instance.GetWindow().ShowMessage(true, sMessage);
                    RuntimeLog.Instance.Log(LogStatus.Critical, "Add new relation error, msg: " + sMessage);
                }
            } catch (Exception err) {
                RuntimeLog.Instance.Exception("Add new relation error,", err);
                OClient.Instance.TakeExecption(err);
            }
            return nSelectID;
        }

        //取消
        private void BtnCancel_Click(object sender, RoutedEventArgs e) {
            CloseView();
        }

        /// <summary>
        /// Goes through PopupCreator, so its Closing handler decides whether the window is hidden
        /// or removed.
        /// </summary>
        private void CloseView() {
            switch (m_type) {
                case ComputerRelationType.Group:
                    PopupCreator.Instance.Close(PopupViewType.PickGroup);
                    break;
                case ComputerRelationType.Location:
                    PopupCreator.Instance.Close(PopupViewType.PickLocation);
                    break;
                case ComputerRelationType.Region:
                    PopupCreator.Instance.Close(PopupViewType.PickRegion);
                    break;
            }
        }
    }

}
