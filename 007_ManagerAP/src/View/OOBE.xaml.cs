/*
 * Steps the user through six intro pages by playing named storyboards, with the current page held
 * in m_currPageIndex. Next and Prev move one page, then refresh the arrow buttons and the skip
 * button's label. The skip button reads Finish on the last page. It ends the tour by unhooking the
 * language event and passing the current page to AfterOOBE.
 */
using LanguagePack;
using valderen.Dravonix;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ManagerAP.View
{
    /// <summary>
    /// Interaction logic for OOBE.xaml
    /// </summary>
    public partial class OOBE : UserControl
    {
        /// <summary>
        /// 當OOBE結束時會呼叫這個Function,並傳遞目前停留頁面
        /// </summary>
        /// <param name="PageIndex"></param>
        public delegate void FinishOOBEHandler(int PageIndex);
        /// <summary>
        /// Optional; CloseOOBE skips the call when it is null.
        /// </summary>
        public FinishOOBEHandler AfterOOBE { get; set; }

        //Page Index
        private const int FirstPage = 1;
        /// <summary>
        /// Pages are numbered 1 to 6; the Next and Prev guards keep m_currPageIndex within this
        /// range.
        /// </summary>
        private const int LastPage = 6;

        //curr page index
        private int m_currPageIndex = FirstPage;

        public OOBE()
        {
            InitializeComponent();

            LangManager.Instance.AddLanguageEvent(OnChangeLanguage);
        }

        /// <summary>
        /// Update language
        /// </summary>
        public void OnChangeLanguage(LanguageChangeEvent ChangeEvent)
        {
            tbPage1Title.Text = ChangeEvent.Link.LS("IDS_MSG_OOBE_TITLE1");
            tbPage2Title.Text = ChangeEvent.Link.LS("IDS_MSG_OOBE_TITLE2");
            tbPage3Title.Text = ChangeEvent.Link.LS("IDS_MSG_OOBE_TITLE3");
            tbPage4Title.Text = ChangeEvent.Link.LS("IDS_MSG_OOBE_TITLE4");
            tbPage5Title.Text = ChangeEvent.Link.LS("IDS_MSG_OOBE_TITLE5");
            tbPage6Title.Text = ChangeEvent.Link.LS("IDS_MSG_OOBE_TITLE6");

            UpdateButtonState();
        }

        public void UpdateButtonState()
        {
            if (m_currPageIndex == LastPage)
            {
                BtnSkip.Content = LangManager.Instance.LS("IDS_BUTTON_FINISH");
            }
            else
            {
                BtnSkip.Content = LangManager.Instance.LS("IDS_BUTTON_SKIP");
            }
        }

        //next
        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            if (m_currPageIndex >= LastPage)
            {
                //最後一頁禁止點選next
                return;
            }

            // The index is raised before the lookup, so moving from page 2 plays AniNextPage3.
            m_currPageIndex++;
            string sStoryboard = "AniNextPage" + m_currPageIndex.ToString();
            // The as cast yields null for a resource that is not a Storyboard; the page index has
            // still changed but nothing animates.
            Storyboard myStoryboard = this.FindResource(sStoryboard) as Storyboard;
            if (myStoryboard != null)
            {
                myStoryboard.Begin();
            }

            UpdateNaviButton();

            UpdateButtonState();
        }

        // Skip
        private void BtnSkip_Click(object sender, RoutedEventArgs e)
        {
            CloseOOBE();
        }

        /// <summary>
        /// 結束OOBE，將解除所有語言事件，當OOBE結束時會呼叫AfterOOBE
        /// </summary>
        private void CloseOOBE()
        {
            LangManager.Instance.RemoveEvent(OnChangeLanguage);

            //完成OOBE
            if (AfterOOBE != null)
            {
                // Receives the page showing when the tour closed, e.g. 3 if the user skipped from
                // the third page.
                AfterOOBE(m_currPageIndex);
            }
        }

        //prev
        private void BtnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (m_currPageIndex == FirstPage)
            {
                return;
            }

            // The storyboard is looked up before the decrement, so going back from page 3 plays
            // AniPrevPage3 and leaves the index at 2.
            string sStoryboard = "AniPrevPage" + m_currPageIndex.ToString();
            Storyboard myStoryboard = this.FindResource(sStoryboard) as Storyboard;
            if (myStoryboard != null)
            {
                myStoryboard.Begin();
            }

            m_currPageIndex--;

            UpdateNaviButton();

            UpdateButtonState();
        }

        /// <summary>
        /// 隱藏或呈現左右方向鍵
        /// </summary>
        private void UpdateNaviButton()
        {
            string sStoryboard = string.Empty;

            // Pages 1 and 6 each hide one arrow. Pages 2 and 5 bring an arrow back only if it is
            // fully transparent, as it is after leaving page 1 or 6. Pages 3 and 4 play nothing.
            if (m_currPageIndex <= FirstPage)
            {
                sStoryboard = "HideLeftNavi";
            }
            else if (m_currPageIndex >= LastPage)
            {
                sStoryboard = "HideRightNavi";
            }
            else if (m_currPageIndex == FirstPage + 1)
            {
                // Opacity 0 means the left arrow was hidden on page 1; arriving back from page 3
                // it is already visible, so no storyboard is replayed.
                if (BtnPrevPage.Opacity == 0)
                {
                    sStoryboard = "ShowLeftNavi";
                }
            }
            else if (m_currPageIndex == LastPage - 1)
            {
                if (BtnNextPage.Opacity == 0)
                {
                    sStoryboard = "ShowRightNavi";
                }
            }

            //Show or hide button
            if (!string.IsNullOrEmpty(sStoryboard))
            {
                Storyboard myStoryboard = this.FindResource(sStoryboard) as Storyboard;
                if (myStoryboard != null)
                {
                    myStoryboard.Begin();
                }
            }
        }
    }
}
