/*
 * A settings page for a shared rotaspread: the constructor loads a time range, the expand and
 * working flags and the zoom size into controls, and each button writes them back. Save, the two
 * zoom buttons and Cancel on a first opening all pop the page, then give the rotaspread its date
 * range, working flag and expand flag, and call Refresh. Zooming also changes nSize by 10 and
 * stores it as text under "RotaSize" in the application properties.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace HomeCareLogger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class refresh : ContentPage
    {
        rotaspread m_rs;
        int m_nView;
        bool m_bActive;
        bool m_bFirst;

        public refresh(DateTime st, DateTime en, rotaspread rs, int nView, bool bActive, bool bFirst)
        {
            InitializeComponent();

            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            m_rs = rs;
            m_bFirst = bFirst;

            // Only the start's date is kept, and both times are later added to it, so the end date
            // of en is dropped: a range ending at 02:00 the next day comes back ending at 02:00 on
            // the start day.
            DateFrom.Date = st.Date;
            FromTime.Time = new TimeSpan(st.Hour, st.Minute, st.Second);
            ToTime.Time = new TimeSpan(en.Hour, en.Minute, en.Second);

            m_nView = nView;
            m_bActive = bActive;
            swExpand.IsToggled = m_rs.expand;

            // In view 0 the expand switch is hidden but still read on save, so expand keeps the
            // value loaded here.
            if (m_nView == 0)
            {
                lblExpand.IsVisible = false;
                swExpand.IsVisible = false;
            }

            // Zoom buttons hide at the 20 and 40 bounds: at 30 both show, and after one zoom in to
            // 40 only zoom out shows on the next opening.
            if (m_rs.nSize <= 20)
            {
                btnZoomOut.IsVisible = false;
            }
            if (m_rs.nSize >= 40)
            {
                btnZoomIn.IsVisible = false;
            }
            swActive.IsToggled = bActive;
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnZoomIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnZoomOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        }

        void Save_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();

            m_rs.setdate(DateFrom.Date + FromTime.Time, DateFrom.Date + ToTime.Time);
            m_rs.m_bShowWorking = swActive.IsToggled;

            // Copies the switch state into expand.
            if (swExpand.IsToggled == false)
            {
                m_rs.expand = false;
            }
            else
            {
                m_rs.expand = true;
            }


            m_rs.Refresh();
        }

        void ZoomIn_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
            m_rs.nSize += 10;

            m_rs.setdate(DateFrom.Date + FromTime.Time, DateFrom.Date + ToTime.Time);
            m_rs.m_bShowWorking = swActive.IsToggled;

            Application.Current.Properties["RotaSize"] = m_rs.nSize.ToString();

            if (swExpand.IsToggled == false)
            {
                m_rs.expand = false;
            }
            else
            {
                m_rs.expand = true;
            }
            m_rs.Refresh();
        }

        void ZoomOut_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
            m_rs.nSize -= 10;

            m_rs.setdate(DateFrom.Date + FromTime.Time, DateFrom.Date + ToTime.Time);
            m_rs.m_bShowWorking = swActive.IsToggled;
            Application.Current.Properties["RotaSize"] = m_rs.nSize.ToString();

            if (swExpand.IsToggled == false)
            {
                m_rs.expand = false;
            }
            else
            {
                m_rs.expand = true;
            }
            m_rs.Refresh();
        }
        void Cancel_Tapped(object sender, EventArgs e)
        {

            // On a first opening, Cancel still applies the values shown; otherwise it only closes
            // the page and leaves the rotaspread unchanged.
            if (m_bFirst == true)
            {
                Navigation.PopAsync();

                m_rs.setdate(DateFrom.Date + FromTime.Time, DateFrom.Date + ToTime.Time);
                m_rs.m_bShowWorking = swActive.IsToggled;


                if (swExpand.IsToggled == false)
                {
                    m_rs.expand = false;
                }
                else
                {
                    m_rs.expand = true;
                }
                m_rs.Refresh();
            }
            else
            {
                Navigation.PopAsync();
            }

        }
    }
}
