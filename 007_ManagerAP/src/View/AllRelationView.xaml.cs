/*
 * A WPF user control that lists the computer relations of one ComputerRelationType in a data grid
 * and lets the user check, reorder, delete, create and edit them, and assign computers to a
 * relation. The grid is bound to RelationCollection, which the constructor and RefreshAllRelation
 * fill only with relations whose Type equals m_type. Each server change goes through
 * OClient.Instance.Info with the current account session. On success it runs ProcModifyRelation,
 * then RefreshAllRelation, then RefreshMainwndRelation. ShowFunction switches between the list
 * (RelationGrid) and an editor (SelectClientGrid) whose picked and unpicked computer views are
 * filled by an async task. m_addNewRelation and m_modifyTarget are set before the editor opens and
 * decide what Save does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using valderen.Dravonix;
using valderen.Dravonix.Task;

namespace ManagerAP.View
{
    public partial class AllRelationView : UserControl
    {
        /// <summary>
        /// Set to true by ProcModifyRelation after every successful apply, delete, add or modify.
        /// Nothing in this control sets it back to false, so once true it stays true.
        /// </summary>
        public bool ModifyRelation { get; set; }

        /// <summary>
        /// ShowFunction handles only All, CreateNew and Modify; Default falls to its empty default
        /// branch and changes nothing.
        /// </summary>
        enum RelationFuncView
        {
            Default,
            All,
            CreateNew,
            Modify,
        }
        /// <summary>
        /// Fixed by the constructor. It filters which relations are listed, picks the caption and
        /// title strings, and is passed to the computer views and the relation checks on each
        /// computer.
        /// </summary>
        ComputerRelationType m_type = ComputerRelationType.Default;
        /// <summary>
        /// Items source of RelationDataGrid. The order of this collection is the order Apply writes
        /// into DisplayOrder, so Move calls here are what reorder relations.
        /// </summary>
        private ObservableCollection<RelationViewItem> RelationCollection = new ObservableCollection<RelationViewItem>();

        /// <summary>
        /// m_type is assigned before RefreshAllRelation runs because that method filters by it.
        /// Passing null for vRelation makes RefreshAllRelation query the server instead of using a
        /// given list.
        /// </summary>
        public AllRelationView(ComputerRelationType type,List<ComputerRelation> vRelation)
        {
            this.m_type = type;
            InitializeComponent();
            // Binding the empty collection before it is filled lets the grid pick up each later
            // Add through the collection's change notifications.
            RelationDataGrid.ItemsSource = RelationCollection;

            RelationGrid.Visibility = System.Windows.Visibility.Visible;
            SelectClientGrid.Visibility = System.Windows.Visibility.Collapsed;

            RefreshAllRelation(vRelation);
            // No row is checked yet, so the delete panel starts disabled and dimmed.
            EnableFunctionPanel(false);

            // Paired with RemoveEvent in Release, which must be called when the control is
            // discarded.
            LanguagePack.LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        /// <summary>
        /// Retranslates every caption. The description text always uses the group description key,
        /// whatever the type. The name text depends on m_type; any type other than Group, Location
        /// or Region leaves it as an empty string.
        /// </summary>
        public void OnChangeLanguage(LanguagePack.LanguageChangeEvent ChangeEvent)
        {
            string text_name = string.Empty;
            string text_desc = ChangeEvent.Link.LS("IDS_DLG_GROUP_DESC");

            switch (m_type)
            {
                case ComputerRelationType.Group:
                    text_name = ChangeEvent.Link.LS("IDS_DLG_GROUP_NAME");
                    break;

                case ComputerRelationType.Location:
                    text_name = ChangeEvent.Link.LS("IDS_DLG_LOCATION_NAME");
                    break;

                case ComputerRelationType.Region:
                    text_name = ChangeEvent.Link.LS("IDS_DLG_REGION_NAME");
                    break;

                default:
                    break;
            }

            tbColName.Text = text_name;
            tbColDesc.Text = text_desc;

            tbRelationNameTitle.Text = text_name;
            tbRelationDescTitle.Text = text_desc;

            // The computer-count column header reuses the monitor-computer button string.
            tbColCount.Text = ChangeEvent.Link.LS("IDS_BUTTON_MONITOR_COMPUTER");
            tbColModify.Text = ChangeEvent.Link.LS("IDS_BUTTON_EDIT");
            BtnApply.Content = ChangeEvent.Link.LS("IDS_BUTTON_APPLY");
            BtnSaveRelation.Content = ChangeEvent.Link.LS("IDS_BUTTON_SAVE");
            BtnCancelEdit.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");
            BtnCancel.Content = ChangeEvent.Link.LS("IDS_BUTTON_CLOSE");

            tbBtnDelete.Text = ChangeEvent.Link.LS("IDS_BUTTON_DELETE");

            tbAddPick.Text = ChangeEvent.Link.LS("IDS_BUTTON_ADD");
            tbDelPick.Text = ChangeEvent.Link.LS("IDS_BUTTON_DELETE");
        }

        #region"Select Control Function
        /// <summary>
        /// Header check box handler. When checked it marks every row and passes the row count
        /// directly, so UpdateSelectRecords skips its recount. When checked with an empty
        /// collection it does nothing, so the panel stays disabled. When unchecked it clears every
        /// row and disables the panel.
        /// </summary>
        private void SelectRecords_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton obj = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (obj == null)
            {
                return;
            }

            if (obj.IsChecked == true)
            {
                if (RelationCollection.Count > 0)
                {
                    foreach (RelationViewItem item in RelationCollection)
                    {
                        item.Selected = true;
                    }
                    UpdateSelectRecords(RelationCollection.Count);
                }
            }
            else
            {
                foreach (RelationViewItem item in RelationCollection)
                {
                    item.Selected = false;
                }
                UpdateSelectRecords(0);
            }
        }

        /// <summary>
        /// Row check box handler. CurrentItem is the row whose box was clicked. If several rows are
        /// highlighted and the clicked row is one of them, its new check state is copied to all
        /// highlighted rows. For example, with three rows highlighted, checking one checks all
        /// three. Otherwise only the clicked row changes, through its own binding.
        /// </summary>
        private void SelectOneRelation_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton obj = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (obj == null)
            {
                return;
            }

            RelationViewItem item = this.RelationDataGrid.CurrentItem as RelationViewItem;
            if (item == null)
            {
                return;
            }

            if (this.RelationDataGrid.SelectedItems.Count > 1)
            {
                bool bIncluded = false;
                foreach (object oitem in this.RelationDataGrid.SelectedItems)
                {
                    if (oitem == item)
                    {
                        bIncluded = true;
                        break;
                    }
                }
                if (bIncluded)
                {
                    bool selected = (obj.IsChecked == true);
                    foreach (object oitem in this.RelationDataGrid.SelectedItems)
                    {
                        RelationViewItem item2 = oitem as RelationViewItem;
                        if (item2 != null)
                        {
                            item2.Selected = selected;
                        }
                    }
                }
            }

            // Called with no argument so the checked rows are recounted from each item's Selected
            // flag.
            UpdateSelectRecords();
        }

        /// <summary>
        /// Any negative count (the default -1) means the count is recomputed from the Selected
        /// flags; a non-negative count is used as given. The function panel is enabled exactly when
        /// the count is above zero.
        /// </summary>
        private void UpdateSelectRecords(int count = -1)
        {
            int nCount = count;
            
            if (nCount < 0)
            {
                nCount = 0;
                foreach (RelationViewItem item in RelationCollection)
                {
                    if (item.Selected)
                        nCount++;
                }
            }

            if (nCount > 0)
            {
                EnableFunctionPanel(true);
            }
            else
            {
                EnableFunctionPanel(false);
            }
        }

        /// <summary>
        /// Disabling Functionpanel blocks its buttons, and the delete panel is dimmed to half
        /// opacity so the disabled state is visible.
        /// </summary>
        private void EnableFunctionPanel(bool bEnable)
        {
            Functionpanel.IsEnabled = bEnable;
            if (bEnable)
            {
                BtnDeletePanel.Opacity = 1.0;
            }
            else
            {
                BtnDeletePanel.Opacity = 0.5;
            }
        }

        #endregion

        #region"Relation control function
        //None async operation
        public void RefreshAllRelation(List<ComputerRelation> vRelation = null)
        {
            // The collection is cleared first, so a null result, a failed query or an exception
            // leaves the grid empty rather than stale. The server is queried only when no list is
            // passed and OClient reports a valid connection; RelationTracker is refreshed in the
            // same step. Exceptions are logged and handed to TakeExecption, not rethrown.
            RelationCollection.Clear();
            if (vRelation == null)
            {
                try
                {
                    if (OClient.Instance.CheckValid())
                    {
                        vRelation = OClient.Instance.Info.QueryAllComputerRelation();

                        //update tracker
                        Model.RelationTracker.Instance.RefreshDevice();
                    }
                }
                catch (Exception e)
                {
                    RuntimeLog.Instance.Exception("Refresh all Relation error,", e);
                    OClient.Instance.TakeExecption(e);
                }
            }
            if (vRelation != null && vRelation.Count > 0)
            {
                foreach (ComputerRelation relation in vRelation)
                {
                    // Only relations of this control's type are shown; they keep the order of the
                    // incoming list.
                    if (relation.Type == this.m_type)
                    {
                        RelationCollection.Add(new RelationViewItem(relation));
                    }
                }
            }
        }

        /// <summary>
        /// Clears the rows, releases both pick views and unsubscribes the language handler added in
        /// the constructor.
        /// </summary>
        public void Release()
        {
            RelationCollection.Clear();

            PickedComputerView.Release();
            UnPickedComputerView.Release();

            LanguagePack.LangManager.Instance.RemoveEvent(OnChangeLanguage);
        }

        /// <summary>
        /// Sends the whole list, not just changed rows, so both the new order and edited values
        /// reach the server in one call. Duplicate names are rejected locally before any connection
        /// or login check. SessionNull opens the login prompt; any other failure shows the status
        /// text and logs a warning, and Apply stays enabled for a retry.
        /// </summary>
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateRelationName())
            {
                StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_RELATION_EXISTS"));
                return;
            }

            if (!OClient.Instance.CheckValid())
                return;

            if (!PopupCreator.Instance.CheckAccountLogin())
                return;

            try
            {
                List<ComputerRelation> changedList = new List<ComputerRelation>();
                // DisplayOrder is rewritten from the current grid position. For example, if rows
                // A, B, C have C moved up once, the list becomes A, C, B and they are sent with
                // orders 0, 1, 2.
                for (int idx = 0; idx < RelationCollection.Count; ++idx)
                {
                    RelationCollection[idx].DisplayOrder = idx;
                    changedList.Add(RelationCollection[idx].Relation);
                }

                AccountSession session = PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus retStatus = OClient.Instance.Info.ApplyComputerRelation(session, changedList);
                if (retStatus == SystemCmdStatus.Success)
                {
                    //notify update relation
                    ProcModifyRelation();
                    StatusBanner.ShowSuccessMessage(PopupCreator.Instance.GetAccountStatusMsg(retStatus));
                    this.RefreshAllRelation();
                    this.RefreshMainwndRelation();
                    RuntimeLog.Instance.Log(LogStatus.Default, "Apply Relation property");
                    // Apply stays disabled until a move or a text change enables it again.
                    BtnApply.IsEnabled = false;
                    EnableFunctionPanel(false);
                }
                else if (retStatus == SystemCmdStatus.SessionNull)
                {
                    PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    string sMsg = PopupCreator.Instance.GetAccountStatusMsg(retStatus);
                    StatusBanner.ShowAlertMessage(sMsg);
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Apply Relation property error, msg: " + sMsg);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Apply Relation property error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }

        /// <summary>
        /// Returns false at the first name that appears twice among the rows and true otherwise.
        /// Rows with a null Relation are skipped. The dictionary uses the default string comparer,
        /// so names that differ only in letter case count as different.
        /// </summary>
        private bool ValidateRelationName()
        {
            bool ret = true;
            Dictionary<string, ComputerRelation> dictRelation = new Dictionary<string,ComputerRelation>();
            for(int idx=0;idx<RelationCollection.Count;++idx)
            {
                ComputerRelation relation = RelationCollection[idx].Relation;
                if (relation == null)
                    continue;

                if (!dictRelation.ContainsKey(relation.Name))
                {
                    dictRelation.Add(relation.Name, relation);
                }
                else
                {
                    ret = false;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Deletes the rows whose check box is set (their Selected flag), not the highlighted rows.
        /// With none checked it shows an alert and sends nothing. All checked relations go to the
        /// server in one DeleteComputerRelation call after the user confirms.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }

            if (!PopupCreator.Instance.CheckAccountLogin())
                return;


            try
            {
                List<ComputerRelation> removeList = new List<ComputerRelation>();
                foreach (RelationViewItem item in RelationCollection)
                {
                    if (!item.Selected)
                        continue;

                    removeList.Add(item.Relation);
                }
                if (removeList.Count == 0)
                {
                    StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_SELECT_ANY_TARGET"));
                    return;
                }

                // Only an explicit No cancels the delete; Yes goes on to the server call.
                if (MessageBox.Show(LanguagePack.LangManager.Instance.LS("IDS_MSG_ASK_DELETE_GROUP"), "DRAVONIX", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                    return;

                AccountSession session = PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus retStatus = OClient.Instance.Info.DeleteComputerRelation(session, removeList);

                if (retStatus == SystemCmdStatus.Success)
                {
                    //notify update relation
                    ProcModifyRelation();
                    this.RefreshAllRelation();
                    this.RefreshMainwndRelation();
                    RuntimeLog.Instance.Log(LogStatus.Default, "Delete Relation, count: " + removeList.Count);
                }
                else if (retStatus == SystemCmdStatus.SessionNull)
                {
                    PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    string sMsg = PopupCreator.Instance.GetAccountStatusMsg(retStatus);
                    StatusBanner.ShowAlertMessage(sMsg);
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Delete Relation error, msg:" + sMsg);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Delete Relation error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }

        /// <summary>
        /// Moves the highlighted row one place up; the top row stays where it is. The new order is
        /// local until Apply sends it. Apply is enabled even when no move happened.
        /// </summary>
        private void BtnMoveUp_Click(object sender, RoutedEventArgs e)
        {
            if((this.RelationDataGrid.SelectedItem as RelationViewItem)==null)
                return;

            int selIdx = this.RelationDataGrid.SelectedIndex;
            if (selIdx > 0)
            {
                RelationCollection.Move(selIdx, selIdx-1);
            }

            BtnApply.IsEnabled = true;
        }

        /// <summary>
        /// Moves the highlighted row one place down; the last row stays where it is. As with move
        /// up, Apply is enabled whether or not the row moved.
        /// </summary>
        private void BtnMoveDown_Click(object sender, RoutedEventArgs e)
        {
            if ((this.RelationDataGrid.SelectedItem as RelationViewItem) == null)
                return;

            int selIdx = this.RelationDataGrid.SelectedIndex;
            if (selIdx < RelationCollection.Count-1)
            {
                RelationCollection.Move(selIdx, selIdx+1);
            }

            BtnApply.IsEnabled = true;
        }
        #endregion

        #region"relation notification"
        /// <summary>
        /// Runs after every successful server change and before RefreshAllRelation. Add and modify
        /// then look up the relation ID by name in RelationTracker, so the download here must come
        /// before that lookup.
        /// </summary>
        private void ProcModifyRelation()
        {
            this.ModifyRelation = true;
            Model.RelationTracker.Instance.DownloadRelation();
            PopupCreator.Instance.RefreshClientConfigSelection();
        }

        /// <summary>
        /// Makes the main window's monitor and alarm views reload their relation data; the monitor
        /// view is told which relation type changed.
        /// </summary>
        private void RefreshMainwndRelation()
        {
            ManagerAP.ManagerWnd.Instance.GetWindow().MonitorUI.RefreshRelation(m_type);
            ManagerAP.ManagerWnd.Instance.GetWindow().AlarmUI.RefreshRelation();
        }
        #endregion

        #region"Functional View"
        /// <summary>
        /// All returns to the list and empties both pick views. CreateNew clears the input boxes
        /// and switches Save to add mode. Modify keeps the inputs that BtnShowModify_Click already
        /// filled. Both editor modes start InitialPickTable, whose results arrive later through
        /// AfterQueryComputerInfo.
        /// </summary>
        private void ShowFunction(RelationFuncView type)
        {
            switch (type)
            {
                case RelationFuncView.All:
                    RelationGrid.Visibility = System.Windows.Visibility.Visible;
                    SelectClientGrid.Visibility = System.Windows.Visibility.Collapsed;

                    this.PickedComputerView.Clear();
                    this.UnPickedComputerView.Clear();
                    break;

                case RelationFuncView.CreateNew:
                    TranslateFunctionView(type);

                    RelationGrid.Visibility = System.Windows.Visibility.Collapsed;
                    SelectClientGrid.Visibility = System.Windows.Visibility.Visible;

                    // Set before the query task is queued because AfterQueryComputerInfo reads it
                    // to choose the relation ID that splits the computers.
                    m_addNewRelation = true;
                    txInputRelationName.Text = string.Empty;
                    txInputRelationDesc.Text = string.Empty;

                    InitialPickTable();
                    break;

                case RelationFuncView.Modify:
                    TranslateFunctionView(type);

                    RelationGrid.Visibility = System.Windows.Visibility.Collapsed;
                    SelectClientGrid.Visibility = System.Windows.Visibility.Visible;

                    InitialPickTable();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the editor title from the mode and m_type. For any other type the title keeps its
        /// previous text.
        /// </summary>
        private void TranslateFunctionView(RelationFuncView type)
        {
            if (type == RelationFuncView.CreateNew)
            {
                switch (m_type)
                {
                    case ComputerRelationType.Group:
                        tbFunctionTitle.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_GROUP_CREATE_NEW");
                        break;

                    case ComputerRelationType.Location:
                        tbFunctionTitle.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_LOCATION_CREATE_NEW");
                        break;

                    case ComputerRelationType.Region:
                        tbFunctionTitle.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_REGION_CREATE_NEW");
                        break;

                    default:
                        break;
                }
            }
            else if (type == RelationFuncView.Modify)
            {
                switch (m_type)
                {
                    case ComputerRelationType.Group:
                        tbFunctionTitle.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_GROUP_MODIFY");
                        break;

                    case ComputerRelationType.Location:
                        tbFunctionTitle.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_LOCATION_MODIFY");
                        break;

                    case ComputerRelationType.Region:
                        tbFunctionTitle.Text = LanguagePack.LangManager.Instance.LS("IDS_DLG_REGION_MODIFY");
                        break;

                    default:
                        break;
                }
            }
        }
        #endregion

        #region"Add new Relation"
        /// <summary>
        /// Opens the editor in add mode.
        /// </summary>
        private void BtnAddNew_Click(object sender, RoutedEventArgs e)
        {
            ShowFunction(RelationFuncView.CreateNew);
        }

        /// <summary>
        /// Builds the new relation from the input boxes. DisplayOrder is one more than the last
        /// row's DisplayOrder, or 0 when the list is empty; for example, a last row with
        /// DisplayOrder 4 gives 5. After a successful add, the relation's ID is looked up by name
        /// in RelationTracker, which ProcModifyRelation has just reloaded. The computer assignments
        /// are then uploaded, and only after that is the list refreshed.
        /// </summary>
        private void DoAddNewRelation()
        {
            if (!OClient.Instance.CheckValid())
            {
                return;
            }
            if (!PopupCreator.Instance.CheckAccountLogin())
                return;

            try
            {
                ComputerRelation relation = new ComputerRelation();
                relation.Name = txInputRelationName.Text;
                relation.Type = m_type;
                relation.Description = txInputRelationDesc.Text;
                relation.DisplayOrder = 0;
                if (RelationCollection.Count > 0)
                {
                    relation.DisplayOrder = RelationCollection.Last().DisplayOrder + 1;
                }

                AccountSession session = PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus retStatus = OClient.Instance.Info.AddNewComputerRelation(session, relation);
                if (retStatus == SystemCmdStatus.Success)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, "Add new Relation, name: " + txInputRelationName.Text);

                    //notify update relation
                    ProcModifyRelation();

                    this.UploadRelation(Model.RelationTracker.Instance.Relation.QueryID(relation.Name));
                    this.RefreshAllRelation();
                    this.RefreshMainwndRelation();
                }
                else if (retStatus == SystemCmdStatus.SessionNull)
                {
                    PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    string sMsg = PopupCreator.Instance.GetAccountStatusMsg(retStatus);
                    StatusBanner.ShowAlertMessage(sMsg);
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Add new Relation error, msg: " + sMsg);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Add new Relation error,", ex);
                OClient.Instance.TakeExecption(ex);
            }            
        }
        #endregion

        #region"Modify Relation"

        /// <summary>
        /// The input text is written into the passed relation object before the server call. That
        /// object is the one held by the grid row (m_modifyTarget comes from item.Relation), so the
        /// row's object carries the new text even if the call fails. Only this one relation is sent
        /// through ApplyComputerRelation.
        /// </summary>
        private void DoModifyRelation(ComputerRelation relation)
        {
            if (relation == null)
            {
                return;
            }

            if (!OClient.Instance.CheckValid())
            {
                return;
            }
            if (!PopupCreator.Instance.CheckAccountLogin())
                return;

            relation.Name = txInputRelationName.Text;
            relation.Description = txInputRelationDesc.Text;

            try
            {
                List<ComputerRelation> changedList = new List<ComputerRelation>();
                changedList.Add(relation);

                AccountSession session = PopupCreator.Instance.GetAccountSession();
                SystemCmdStatus retStatus = OClient.Instance.Info.ApplyComputerRelation(session, changedList);
                if (retStatus == SystemCmdStatus.Success)
                {
                    RuntimeLog.Instance.Log(LogStatus.Default, "Modify Relation, name: " + txInputRelationName.Text);
                    
                    //notify update relation
                    ProcModifyRelation();

                    // Looked up by the possibly new name, which the tracker has just reloaded
                    // after the successful apply.
                    UploadRelation(Model.RelationTracker.Instance.Relation.QueryID(relation.Name));
                    this.RefreshAllRelation();
                    this.RefreshMainwndRelation();
                }
                else if (retStatus == SystemCmdStatus.SessionNull)
                {
                    PopupCreator.Instance.ShowAccountLogin();
                }
                else
                {
                    string sMsg = PopupCreator.Instance.GetAccountStatusMsg(retStatus);
                    StatusBanner.ShowAlertMessage(sMsg);
                    RuntimeLog.Instance.Log(LogStatus.Warning, "Add new Relation error, msg: " + sMsg);
                }
            }
            catch (Exception ex)
            {
                RuntimeLog.Instance.Exception("Add new Relation error,", ex);
                OClient.Instance.TakeExecption(ex);
            }
        }
        #endregion

        #region "Modify target"
        /// <summary>
        /// Editor mode state. m_addNewRelation selects add or modify on Save. m_modifyTarget is the
        /// relation being edited, set only by BtnShowModify_Click and cleared after a modify save.
        /// </summary>
        private bool m_addNewRelation = false;
        private ComputerRelation m_modifyTarget = null;

        private void BtnBackAll_Click(object sender, RoutedEventArgs e)
        {
            ShowFunction(RelationFuncView.All);
        }

        /// <summary>
        /// An empty name is ignored and the editor stays open. In add mode the name must not
        /// resolve to an ID above 0 in RelationTracker. In modify mode that check runs only when
        /// the name was changed, so saving an unchanged name is allowed. After the add or modify
        /// call the view always returns to the list; server failures are reported by the Do methods
        /// themselves.
        /// </summary>
        private void BtnSaveRelation_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txInputRelationName.Text))
            {
                return;
            }

            if (m_addNewRelation)
            {
                //validate relation name
                if (Model.RelationTracker.Instance.Relation.QueryID(txInputRelationName.Text) > 0)
                {
                    StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_RELATION_EXISTS"));
                    return;
                }

                DoAddNewRelation();
            }
            else
            {
                if (m_modifyTarget != null && m_modifyTarget.Name != txInputRelationName.Text)
                {
                    if (Model.RelationTracker.Instance.Relation.QueryID(txInputRelationName.Text) > 0)
                    {
                        StatusBanner.ShowAlertMessage(LanguagePack.LangManager.Instance.LS("IDS_MSG_RELATION_EXISTS"));
                        return;
                    }
                }

                DoModifyRelation(m_modifyTarget);
                m_modifyTarget = null;
            }

            this.ShowFunction(RelationFuncView.All);
        }

        /// <summary>
        /// Edit button handler for the current row. The inputs are filled before
        /// ShowFunction(Modify) because that mode, unlike CreateNew, does not reset them.
        /// </summary>
        private void BtnShowModify_Click(object sender, RoutedEventArgs e)
        {
            RelationViewItem item = this.RelationDataGrid.CurrentItem as RelationViewItem;
            if (item == null)
            {
                return;
            }
            m_addNewRelation = false;
            m_modifyTarget = item.Relation;

            txInputRelationName.Text = item.Relation.Name;
            txInputRelationDesc.Text = item.Relation.Description;
            ShowFunction(RelationFuncView.Modify);
        }
        #endregion

        #region "Pick Table"
        /// <summary>
        /// Queues a QueryInfo computer task on TaskAgent and returns at once;
        /// AfterQueryComputerInfo fills the pick views when the task reports back. If GenTask
        /// returns null, nothing is queued and the views stay as they are.
        /// </summary>
        public void InitialPickTable()
        {
            Task.ComputerControlTask cmdtask = Task.ComputerControlTask.GenTask(Task.ComputerCommandType.QueryInfo);
            if (cmdtask != null)
            {
                cmdtask.TaskNotify = AfterQueryComputerInfo;
                TaskAgent.Instance.Add(cmdtask);
            }
        }

        /// <summary>
        /// Splits all queried computers into picked and unpicked by whether CheckRelation matches
        /// this type and relation ID. When adding, or when there is no modify target, the fixed
        /// value -2 is passed as the ID. A null task or a null computer list leaves both views
        /// untouched.
        /// </summary>
        private void AfterQueryComputerInfo(OTask task)
        {
            Task.ComputerControlTask cmdTask = task as Task.ComputerControlTask;
            if (cmdTask == null)
            {
                return;
            }

            if (cmdTask.vComputerInfo == null)
            {
                return;
            }

            //Separate table
            int relationID = -2;
            if (!m_addNewRelation && m_modifyTarget != null)
            {
                relationID = m_modifyTarget.RelationID;
            }

            List<ComputerInfo> pickList = new List<ComputerInfo>();
            List<ComputerInfo> unPickList = new List<ComputerInfo>();
            foreach (ComputerInfo info in cmdTask.vComputerInfo)
            {
                if (info.CheckRelation(m_type, relationID))
                {
                    pickList.Add(info);
                }
                else
                {
                    unPickList.Add(info);
                }
            }
            this.PickedComputerView.InitialComputer(m_type, pickList, true);
            this.UnPickedComputerView.InitialComputer(m_type, unPickList, false);       
        }

        /// <summary>
        /// Moves the computers cut from the picked view into the unpicked view; an empty cut
        /// changes nothing.
        /// </summary>
        private void BtnDelPick_Click(object sender, RoutedEventArgs e)
        {
            List<PickComputerItem> cutList = this.PickedComputerView.CutComputer();
            if (cutList.Count > 0)
            {
                this.UnPickedComputerView.AddComputer(cutList);
            }            
        }

        /// <summary>
        /// Moves the computers cut from the unpicked view into the picked view; an empty cut
        /// changes nothing.
        /// </summary>
        private void BtnAddPick_Click(object sender, RoutedEventArgs e)
        {
            List<PickComputerItem> cutList = this.UnPickedComputerView.CutComputer();
            if (cutList.Count > 0)
            {
                this.PickedComputerView.AddComputer(cutList);
            }   
        }

        /// <summary>
        /// Sends only the computers whose relation data actually changed. These are picked
        /// computers for which TryUpdateRelation returns true and unpicked computers for which
        /// TryRemoveRelation(m_type, relationID, 0) returns true. When none changed, no server call
        /// is made. A failed status is only logged with the relation's translated name and is not
        /// shown in the status banner.
        /// </summary>
        private void UploadRelation(int relationID)
        {
            //Compare relation
            List<ComputerInfo> sendList = new List<ComputerInfo>();
            var pickList = this.PickedComputerView.GetComputer();
            for (int idx = 0; idx < pickList.Count; ++idx)
            {
                if (!pickList[idx].TryUpdateRelation(m_type, relationID))
                {
                    continue;
                }
                sendList.Add(pickList[idx]);
            }

            var unPickList = this.UnPickedComputerView.GetComputer();
            for (int idx = 0; idx < unPickList.Count; ++idx)
            {
                if (!unPickList[idx].TryRemoveRelation(m_type, relationID, 0))
                {
                    continue;
                }
                sendList.Add(unPickList[idx]);
            }

            //update server
            if (sendList.Count > 0)
            {
                if (!OClient.Instance.CheckValid())
                {
                    return;
                }

                try
                {
                    AccountSession session = PopupCreator.Instance.GetAccountSession();
                    SystemCmdStatus retStatus = OClient.Instance.Info.UpdateAllComputer(session, sendList);
                    if (retStatus != SystemCmdStatus.Success)
                    {
                        RuntimeLog.Instance.Log(LogStatus.Warning, "Save computer relation failed name: " + Model.RelationTracker.Instance.Relation.TranslateName(relationID));
                    }              
                }
                catch (Exception ex)
                {
                    RuntimeLog.Instance.Exception("Save computer relation relation error,", ex);
                    OClient.Instance.TakeExecption(ex);
                }
            }
        }
        #endregion
        /// <summary>
        /// Enables Apply whenever any bound text box changes while a grid row is highlighted; it
        /// does not check which row or field changed.
        /// </summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (this.RelationDataGrid.SelectedItem != null)
            {
                this.BtnApply.IsEnabled = true;
            }
        }

        /// <summary>
        /// Closes the Option popup through PopupCreator.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            PopupCreator.Instance.Close(PopupViewType.Option);
        }
    }
}
