using System;
using System.Threading;

namespace HomeCareLogger.Views
{
    /// <summary>
    /// The inactivity log-out. run loops for the life of the app; once a login has called start,
    /// m_nTimeOut seconds with no user action set home.ip.m_bLogOut, so the next action
    /// (home.ActivityOccurred) returns to the start page and clears the login.
    /// </summary>
    public class Waiter
    {
        static bool m_bStarted;
        static bool m_bRunning;

        public static void start()
        {
            home.ip.m_dtLastAction = DateTime.Now;
            m_bStarted = true;
        }

        public static void run()
        {
            if (m_bRunning)
                return;
            m_bRunning = true;
            while (true)
            {
                Thread.Sleep(1000);
                home ip = home.ip;
                if (m_bStarted && ip != null && App.mp.m_nLoginID != 0 &&
                    (DateTime.Now - ip.m_dtLastAction).TotalSeconds > App.mp.m_nTimeOut)
                {
                    ip.m_bLogOut = true;
                    m_bStarted = false;
                }
            }
        }
    }
}
