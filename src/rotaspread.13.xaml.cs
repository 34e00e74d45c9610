using System.Collections.Generic;
using Xamarin.Forms;

namespace HomeCareLogger.Views
{
    /// <summary>
    /// The lists GetStructures fills for the absence and non-contract pages, and the manual entry
    /// of a rota call (mode 5, view 11) that the slot popup in HandleReturn opens.
    /// </summary>
    public partial class rotaspread : ContentPage
    {
        public static List<string> absences = new List<string>();
        public static List<PayRate> payrates = new List<PayRate>();

        int m_rotaid;
        int m_nStart;
        // -1 until a contract is chosen for a manual entry.
        int m_contractid = -1;
        bool m_bConfirm;
        int m_nGridView;
        StackLayout manualLayout;
        // Made here: the slot popup sets its text before InitData builds the rest of the view.
        Label viewTitle = new Label { FontAttributes = FontAttributes.Bold, TextColor = Color.Black };
        Label m_contract, numResult, m_employee, m_notes, m_actualNumber;
        Label m_actualNumberText, m_employeeText, m_notesText;

        /// <summary>
        /// Finds a call that this page has loaded, by its rota id, and gives its title.
        /// </summary>
        class DataAccess
        {
            public string szTitle = "";
            public ClientRecord client;
            public ClientCall call;

            public bool GetRotaEntry(int rotaid)
            {
                foreach (ClientRecord cr in m_rs.lcr)
                {
                    foreach (ClientCall cc in cr.cc)
                    {
                        if (cc.docid == rotaid)
                        {
                            client = cr;
                            call = cc;
                            szTitle = cr.szClient + " " + cc.dtSt + " - " + cc.dtEn;
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// View 11 fills the manual-entry fields from the call with m_rotaid; the grid views keep
        /// the data they already hold.
        /// </summary>
        void InitData(int nView)
        {
            if (nView != 11)
                return;
            if (manualLayout == null)
            {
                m_contract = new Label { TextColor = Color.Black };
                numResult = new Label { TextColor = Color.Black };
                m_employeeText = new Label { Text = "Carer", TextColor = Color.Black };
                m_employee = new Label { TextColor = Color.Black };
                m_actualNumberText = new Label { Text = "Visit Time", TextColor = Color.Black };
                m_actualNumber = new Label { TextColor = Color.Black };
                m_notesText = new Label { Text = "Notes", TextColor = Color.Black };
                m_notes = new Label { TextColor = Color.Black };
                Button back = CreateButton("Back");
                back.Clicked += (s, e) =>
                {
                    m_nView = m_nGridView;
                    m_nMode = m_nGridView == 2 ? 1 : 0;
                    Content = MainLayout;
                };
                manualLayout = new StackLayout
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10),
                    Children = { viewTitle, m_contract, numResult, m_employeeText, m_employee, m_actualNumberText, m_actualNumber, m_notesText, m_notes, back }
                };
            }
            DataAccess da = new DataAccess();
            if (da.GetRotaEntry(m_rotaid))
            {
                m_contractid = da.call.contractid;
                m_contract.Text = da.client.szClient;
                numResult.Text = da.call.dtDay.Split(' ')[0];
                m_employee.Text = da.call.szEmployee;
                m_actualNumber.Text = da.call.dtSt + " - " + da.call.dtEn;
                m_notes.Text = da.call.szNotes;
            }
        }

        /// <summary>
        /// Shows view 11 in place of the grids; Back returns to the grid view (and its mode) it came from.
        /// </summary>
        void UpdateData(int nView)
        {
            if (nView != 11)
                return;
            // The slot popup opens from the grids of views 0 and 2; view 2 shows the client layout.
            if (Content != manualLayout)
                m_nGridView = ClientLayout.IsVisible ? 2 : 0;
            Content = manualLayout;
        }
    }
}
