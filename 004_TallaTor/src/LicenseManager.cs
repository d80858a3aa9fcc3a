/*
 * Keeps the answer to whether the suite may run in the shared LicenseStatus, which AllowUse reads.
 * When IsCommercialVersion is true, Initialize looks for key values under the current user's
 * Software, company and License Key registry path, and confirms them by HTTP GET to a remote
 * validation endpoint with the key and a processor id, reading the status and use_count elements
 * of the XML reply. Otherwise it records a trial start date, checks a 1080 day limit and starts a
 * timer that alternately hides a warning tooltip for an hour and shows it for a minute. Initialize
 * must run before AllowUse; CleanUp stops the timer.
 */
using System;
using System.IO;
using System.Management;
using System.Net;
using System.Threading;
using System.Windows;
using System.Xml;
using Microsoft.Win32;

namespace TallaTor
{
    internal static class LicenseManager
    {
        /// <summary>
        /// Created by CreateLicenseWarningTimer and set back to null by DestroyLicenseWarningTimer;
        /// the callback checks for null before using it.
        /// </summary>
        static private Timer m_LicenseWarningTimer = null;
        /// <summary>
        /// Timer periods in milliseconds: 3600000 is the hour the warning stays hidden and 60000
        /// the minute it stays shown; ShowHideWarningMessage switches between them.
        /// </summary>
        static private int m_nLicenseWarningHideTime = 3600000;
        static private int m_nLicenseWarningShowTime = 60000;

        /// <summary>
        /// Created in Initialize only on the non-commercial path; ShowHideWarningMessage takes a
        /// null Parent to mean the tooltip is hidden.
        /// </summary>
        static private FlexToolTip m_LicenseWarningToolTip;

        /// <summary>
        /// Registry names: entries live under HKEY_CURRENT_USER at m_strSoftwareBranchName, then
        /// m_strCompanyName, then either the start-date subkey or the license-key subkey, whose
        /// values are named m_strKeyValueName followed by a number, such as Key1.
        /// </summary>
        static private string m_strStartDate = "Start Date";

        static private string m_strSoftwareBranchName = "Software";
        static private string m_strCompanyName = "MiraDor";
        static private string m_strLicenseKeyName = "License Key";
        static private string m_strKeyValueName = "Key";

        /// <summary>
        /// Read only through IsCommercialVersion, which chooses between the key-checking path and
        /// the trial path throughout the class.
        /// </summary>
        static private bool m_bIsCommercialVersion = false;
        /// <summary>
        /// Shared result written by the validation, search and trial methods; whichever of them
        /// runs last decides what AllowUse returns.
        /// </summary>
        static private LICENSE_STATUS m_nLicenseStatus = LICENSE_STATUS.LICENSE_UNKNOWN;


        #region Methods to ensure license

        /// <summary>
        /// On the commercial path, a failed search shows a message chosen by the status it left and
        /// returns false. Statuses with no case here, such as FAIL_CONNECT_SERVER or
        /// LICENSE_INVALIDMACHINE, return false without a message from this switch. If no key value
        /// exists and nothing set the status earlier, it is still LICENSE_UNKNOWN and the expired
        /// message appears.
        /// </summary>
        static internal bool Initialize()
        {
            if (IsCommercialVersion())
            {
                string keyFound;

                if (!SearchInstalledLicenseKey(out keyFound))
                {
                    switch (LicenseStatus)
                    {
                        case LICENSE_STATUS.LICENSE_USED_COUNT_EXCEED_MAX:
                            ShowExceedPermittedNumberMessage();
                            break;
                        case LICENSE_STATUS.LICENSE_UNKNOWN:
                        case LICENSE_STATUS.LICENSE_KEY_INVALID:
                        case LICENSE_STATUS.LICENSE_KEY_NOT_FOUND:
                            ShowLicenseExpiredMessage();
                            break;
                        case LICENSE_STATUS.LICENSE_VALIDLICENSE_KEY_BUT_NOT_REGISTERED:
                            ShowLicenseNotRegisteredMessage();
                            break;
                    }
                    return false;
                }
                // The found key is checked again; if the reply is SUCCESS once more,
                // LICENSE_SUCCESS replaces any use_count-based status the search left, such as
                // LICENSE_USED_COUNT_EXCEED_MAX.
                if (IsLicenseKeyValid(ref keyFound))
                {
                    LicenseStatus = LICENSE_STATUS.LICENSE_SUCCESS;
                }
            }
            else
            {
                // Trial path: the start date is created before it is loaded, so the first run
                // finds today's date. The method returns true even when the trial has expired, so
                // callers must consult AllowUse.
                CreateLicenseWarningTimer();


                m_LicenseWarningToolTip = new FlexToolTip();
                m_LicenseWarningToolTip.Arrow = true;

                CreateRegistryKeyForTrialVersion();
                LoadRegistryKeyForTrialVersion();
            }

            return true;
        }
        /// <summary>
        /// Stops and disposes the warning timer and drops the tooltip; a second call does nothing
        /// more because both steps check for null first.
        /// </summary>
        static internal void CleanUp()
        {
            DestroyLicenseWarningTimer();

            if (m_LicenseWarningToolTip != null)
            {
                m_LicenseWarningToolTip = null;
            }
        }
        /// <summary>
        /// Does nothing when a timer already exists; the first tick comes after one hour and
        /// repeats hourly until ShowHideWarningMessage changes the period.
        /// </summary>
        static internal void CreateLicenseWarningTimer()
        {
            if (m_LicenseWarningTimer == null)
            {
                TimerCallback csDelegate = new TimerCallback(LicenseWarningTimer_Elapsed);
                m_LicenseWarningTimer = new Timer(csDelegate);
                m_LicenseWarningTimer.Change(m_nLicenseWarningHideTime, m_nLicenseWarningHideTime);
            }
        }
        static internal void DestroyLicenseWarningTimer()
        {
            if (m_LicenseWarningTimer == null)
            {
                return;
            }

            // A due time and period of -1 (Timeout.Infinite) stop further ticks before disposal.
            // Clearing the field lets a late callback bail out and lets CreateLicenseWarningTimer
            // build a new timer.
            m_LicenseWarningTimer.Change(-1, -1);
            m_LicenseWarningTimer.Dispose();
            m_LicenseWarningTimer = null;
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the tooltip work is posted to the main window's
        /// dispatcher at Input priority instead of touching WPF objects here.
        /// </summary>
        static internal void LicenseWarningTimer_Elapsed(Object sender)
        {
            if (m_LicenseWarningTimer == null)
            {
                return;
            }
            TallaTorDockingManager.MDIParent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input,
                new Action(() => { ShowHideWarningMessage(); }));
        }
        /// <summary>
        /// Toggles the warning. A tooltip without a parent is hidden, so it is shown and the timer
        /// is set to tick after one minute; a shown tooltip is hidden and the timer goes back to
        /// one hour. The cycle is therefore an hour hidden, then a minute shown.
        /// </summary>
        static internal void ShowHideWarningMessage()
        {
            if (m_LicenseWarningToolTip.Parent == null)
            {
                // 如果MDIFrame没有显示，则不显示
                Rect rcBounds = TallaTorDockingManager.MDIParent.MDIFrame.Bounds;
                // Empty frame bounds mean the frame is not on screen. The timer keeps its hourly
                // period, so the next attempt comes an hour later.
                if (rcBounds.IsEmpty)
                {
                    return;
                }

                // 显示相关信息
                string csWarningMessage = "This application is created using a non-commercial version of TallaTor Suite by MiraDor Software Company. It is illegal to use it for commercial purpose.\n\nPlease contact support@uisuite.example for any question.";


                // 显示Tooltip，警告非法使用License
                m_LicenseWarningToolTip.Arrow = false;
                m_LicenseWarningToolTip.Icon = System.Windows.Media.Imaging.BitmapFrame.Create(TallaTorUtil.GetWarningIcon());
                m_LicenseWarningToolTip.ToolTipTitle = "Warning!";
                m_LicenseWarningToolTip.ToolTipText = csWarningMessage;
                Size size = m_LicenseWarningToolTip.CalculateSize();

                // Centres the tooltip in the frame: bounds of 1000 by 600 and a tooltip of 300 by
                // 100 give (350, 250).
                Point ptCenter = new Point(rcBounds.Width / 2 - size.Width / 2, rcBounds.Height / 2 - size.Height / 2);

                m_LicenseWarningToolTip.Show(csWarningMessage, ptCenter);

                m_LicenseWarningTimer.Change(m_nLicenseWarningShowTime, m_nLicenseWarningShowTime);
            }
            else
            {
                m_LicenseWarningToolTip.Hide();
                m_LicenseWarningTimer.Change(m_nLicenseWarningHideTime, m_nLicenseWarningHideTime);
            }
        }

        static internal LICENSE_STATUS LicenseStatus
        {
            get { return m_nLicenseStatus; }
            set { m_nLicenseStatus = value; }
        }
        /// <summary>
        /// Only LICENSE_SUCCESS and TRIAL_VERSION_VALID permit use; every other status refuses,
        /// including LICENSE_UNKNOWN before Initialize has run.
        /// </summary>
        static internal bool AllowUse()
        {
            switch (LicenseStatus)
            {
                case LICENSE_STATUS.LICENSE_SUCCESS:
                case LICENSE_STATUS.TRIAL_VERSION_VALID:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Modal: returns only after the user closes the box.
        /// </summary>
        static internal void ShowLicenseNotRegisteredMessage()
        {
            string strMessage = "The license key has not been registered.\n\nPlease register the license key before you use the TallaTor Suite.";

            MessageBox.Show(strMessage, "Unlicensed Application", MessageBoxButton.OK,
                    MessageBoxImage.Error);
        }
        static internal void ShowLicenseExpiredMessage()
        {
            string strMessage = "This application was created using an unlicensed version of\nthe TallaTor Suite by MiraDor Software Company.\n\nPlease contact your software supplier in order to resolve\nthe licensing issue.";

            MessageBox.Show(strMessage, "Unlicensed Application", MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        static internal void ShowExceedPermittedNumberMessage()
        {
            string strMessage = "The permitted license number of the TallaTor Suite has been exceeded.\n\nPlease contact your software supplier in order to resolve\nthe licensing issue.";

            MessageBox.Show(strMessage, "Exceed Permitted License Number", MessageBoxButton.OK,
                MessageBoxImage.Error);
        }

        /// <summary>
        /// Queries WMI Win32_Processor instances and returns a query-string fragment that carries
        /// the ProcessorID. With several instances the last one wins. With none the result is null,
        /// which string concatenation treats as empty, so the request then carries the key alone.
        /// </summary>
        static internal string GetMachineID()
        {
            ManagementClass mc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection mcInstances = mc.GetInstances();
            string machineID = null;
            foreach (ManagementObject obj in mcInstances)
            {
                machineID = "&uniqueMachineId=" + obj["ProcessorID"].ToString();
            }
            return machineID;
        }

        /// <summary>
        /// Registers only a key the server reports as valid but unused, meaning use_count 0, which
        /// GetLicenseKeyStatus maps to LICENSE_VALIDLICENSE_KEY_BUT_NOT_REGISTERED. Any other
        /// status returns false without sending a REGISTER request.
        /// </summary>
        static internal bool RegisterLicense(ref string csLicenseKey)
        {
            GetLicenseKeyStatus(ref csLicenseKey);

            if (LicenseStatus != LICENSE_STATUS.LICENSE_VALIDLICENSE_KEY_BUT_NOT_REGISTERED)
            {
                return false;
            }

            string machineID = GetMachineID();
            string url = "https://www.plimus.com/jsp/validateKey.jsp?action=REGISTER&productId=YOUR_PRODUCT_ID&key=";
            url += csLicenseKey + machineID;

            // No try block surrounds this request, so a WebException from GetResponse reaches the
            // caller.
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            Stream responseStream = httpWebResponse.GetResponseStream();
            XmlDocument xmlDocument = new XmlDocument();
            // A null resolver stops XmlDocument from fetching external DTDs or entities named in
            // the reply.
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(responseStream);

            // Success means the first status element's text compares equal to SUCCESS; a reply
            // with no status element counts as failure.
            XmlNodeList xmlNodeList_status = xmlDocument.GetElementsByTagName("status");
            bool bSuccessfullyRegistered = false;
            if (xmlNodeList_status.Count > 0)
            {
                XmlNode xmlNode_Status = xmlNodeList_status.Item(0);
                if (xmlNode_Status.InnerText.CompareTo("SUCCESS") == 0)
                {
                    bSuccessfullyRegistered = true;
                }
            }

            XmlNodeList xmlNodeList_use_count = xmlDocument.GetElementsByTagName("use_count");
            if (xmlNodeList_use_count.Count > 0)
            {
                XmlNode xmlNode_use_count = xmlNodeList_use_count.Item(0);
                Int32 nUseCount = Convert.ToInt32(xmlNode_use_count.InnerText);
            }

            responseStream.Close();
            httpWebResponse.Close();

            return bSuccessfullyRegistered;
        }

        /// <summary>
        /// Requires IsLicenseKeyValid to succeed first, which also sets LicenseStatus to
        /// LICENSE_SUCCESS; the UNREGISTER reply is then read the same way as in RegisterLicense.
        /// </summary>
        static internal bool UnregisterLicense(ref string csLicenseKey)
        {
            if (!IsLicenseKeyValid(ref csLicenseKey))
            {
                return false;
            }

            string machineID = GetMachineID();
            string url = "https://www.plimus.com/jsp/validateKey.jsp?action=UNREGISTER&productId=YOUR_PRODUCT_ID&key=";
            url += csLicenseKey + machineID;

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

            HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            Stream responseStream = httpWebResponse.GetResponseStream();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(responseStream);

            XmlNodeList xmlNodeList_status = xmlDocument.GetElementsByTagName("status");
            bool bSuccessfullyUnregistered = false;
            if (xmlNodeList_status.Count > 0)
            {
                XmlNode xmlNode_Status = xmlNodeList_status.Item(0);
                if (xmlNode_Status.InnerText.CompareTo("SUCCESS") == 0)
                {
                    bSuccessfullyUnregistered = true;
                }
            }

            XmlNodeList xmlNodeList_use_count = xmlDocument.GetElementsByTagName("use_count");
            if (xmlNodeList_use_count.Count > 0)
            {
                XmlNode xmlNode_use_count = xmlNodeList_use_count.Item(0);
                Int32 nUseCount = Convert.ToInt32(xmlNode_use_count.InnerText);
            }

            responseStream.Close();
            httpWebResponse.Close();

            return bSuccessfullyUnregistered;
        }

        /// <summary>
        /// Each registry level is opened only after its name appears in the parent's subkey list,
        /// so these OpenSubKey calls get only names that exist. Any missing level returns false
        /// with csLicenseKeyFound null.
        /// </summary>
        static internal bool SearchInstalledLicenseKey(out string csLicenseKeyFound)
        {
            bool bKeyFound = false;
            csLicenseKeyFound = null;
            string[] keysUsername = Registry.CurrentUser.GetSubKeyNames();

            if (Array.IndexOf(keysUsername, m_strSoftwareBranchName) != -1)
            {
                RegistryKey keySoftware = Registry.CurrentUser.OpenSubKey(m_strSoftwareBranchName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                string[] keysSoftware = keySoftware.GetSubKeyNames();

                if (Array.IndexOf(keysSoftware, m_strCompanyName) != -1)
                {
                    RegistryKey keyCompany = keySoftware.OpenSubKey(m_strCompanyName);
                    string[] keysCompany = keyCompany.GetSubKeyNames();

                    if (Array.IndexOf(keysCompany, m_strLicenseKeyName) != -1)
                    {
                        RegistryKey keyLicenseKey = keyCompany.OpenSubKey(m_strLicenseKeyName);

                        string[] csKeyNames = keyLicenseKey.GetValueNames();
                        // Each stored value is checked with the server in turn. The first valid
                        // one is returned after GetLicenseKeyStatus refines LicenseStatus from
                        // use_count, so a valid key costs two requests and an invalid one costs
                        // one.
                        foreach (string csKeyName in csKeyNames)
                        {
                            object sw = keyLicenseKey.GetValue(csKeyName);
                            if (sw != null)
                            {
                                string licenseKey = sw.ToString();
                                // A key that fails validation leaves LicenseStatus as it was,
                                // unless the connection fails; that sets FAIL_CONNECT_SERVER and
                                // shows a message for each such value.
                                if (IsLicenseKeyValid(ref licenseKey))
                                {
                                    bKeyFound = true;
                                    GetLicenseKeyStatus(ref licenseKey);
                                    if (bKeyFound)
                                    {
                                        csLicenseKeyFound = licenseKey;
                                        break;
                                    }
                                }
                            }
                        }
                        keyLicenseKey.Close();
                    }
                    keyCompany.Close();
                }
                keySoftware.Close();
            }

            return bKeyFound;
        }

        /// <summary>
        /// Presets TRIAL_VERSION_VALID, so when the start-date subkey is absent the trial counts as
        /// valid.
        /// </summary>
        static internal void LoadRegistryKeyForTrialVersion()
        {
            if (IsCommercialVersion())
            {
                return;
            }

            LicenseStatus = LICENSE_STATUS.TRIAL_VERSION_VALID;

            DateTime dateDayOfEvaluation = new DateTime();
            dateDayOfEvaluation = new DateTime(DateTime.MinValue.Ticks);

            string[] keysUsername = Registry.CurrentUser.GetSubKeyNames();
            if (Array.IndexOf(keysUsername, m_strSoftwareBranchName) != -1)
            {
                RegistryKey keySoftware = Registry.CurrentUser.OpenSubKey(m_strSoftwareBranchName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                string[] keysSoftware = keySoftware.GetSubKeyNames();

                if (Array.IndexOf(keysSoftware, m_strCompanyName) != -1)
                {
                    RegistryKey keyCompany = keySoftware.OpenSubKey(m_strCompanyName);
                    string[] keysCompany = keyCompany.GetSubKeyNames();

                    if (Array.IndexOf(keysCompany, m_strStartDate) != -1)
                    {
                        RegistryKey keyStartDate = keyCompany.OpenSubKey(m_strStartDate);
                        // Expects the QWord written by CreateRegistryKeyForTrialVersion, because
                        // the long unboxing cast needs exactly that kind; FromBinary reverses the
                        // ToBinary used when writing.
                        dateDayOfEvaluation = DateTime.FromBinary((long)keyStartDate.GetValue("value"));
                        keyStartDate.Close();

                        DateTime dateTrialExpire = dateDayOfEvaluation.AddDays(1080);   // 1080天到期
                        DateTimeOffset time = DateTimeOffset.Now;
                        // Expired when now is past the start plus 1080 days, or earlier than the
                        // start date, such as after the clock is set back. A start 1000 days ago
                        // is valid, one 1081 days ago has expired, and a start dated tomorrow
                        // counts as expired.
                        if (time.DateTime > dateTrialExpire || DateTimeOffset.Now.DateTime < dateDayOfEvaluation)
                        {
                            LicenseStatus = LICENSE_STATUS.TRIAL_VERSION_EXPIRED;
                            ShowLicenseExpiredMessage();
                        }
                        else
                        {
                            LicenseStatus = LICENSE_STATUS.TRIAL_VERSION_VALID;
                        }
                    }
                    keyCompany.Close();
                }

                keySoftware.Close();

            }
        }
        /// <summary>
        /// Builds the Software, company and start-date path as needed and opens existing keys
        /// writable. The start date is written only when its subkey is missing, so the first run's
        /// date persists across later launches.
        /// </summary>
        static internal void CreateRegistryKeyForTrialVersion()
        {
            RegistryKey keySoftware;

            string[] keysUsername = Registry.CurrentUser.GetSubKeyNames();
            if (Array.IndexOf(keysUsername, m_strSoftwareBranchName) == -1)   // 没有“Software”
            {
                keySoftware = Registry.CurrentUser.CreateSubKey(m_strSoftwareBranchName);
            }
            else
            {
                keySoftware = Registry.CurrentUser.OpenSubKey(m_strSoftwareBranchName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            string[] keysSoftware = keySoftware.GetSubKeyNames();
            RegistryKey keyCompany;
            if (Array.IndexOf(keysSoftware, m_strCompanyName) == -1)   // 没有公司名
            {
                keyCompany = keySoftware.CreateSubKey(m_strCompanyName);
            }
            else
            {
                keyCompany = keySoftware.OpenSubKey(m_strCompanyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            string[] keysCompany = keyCompany.GetSubKeyNames();

            if (Array.IndexOf(keysCompany, m_strStartDate) == -1)        // 没有StartDate
            {
                RegistryKey keyStartDate = keyCompany.CreateSubKey(m_strStartDate);
                // Stored as a QWord holding DateTime.ToBinary of the local clock, which
                // LoadRegistryKeyForTrialVersion reads back.
                keyStartDate.SetValue("value", DateTimeOffset.Now.DateTime.ToBinary(), RegistryValueKind.QWord);
                keyStartDate.Close();
            }


            keyCompany.Close();
            keySoftware.Close();
        }


        /// <summary>
        /// Sends a VALIDATE request and maps the reply into LicenseStatus instead of returning a
        /// value. Status texts other than the three listed leave LicenseStatus untouched.
        /// </summary>
        static internal void GetLicenseKeyStatus(ref string csLicenseKey)
        {
            string machineID = GetMachineID();

            string url = "https://www.plimus.com/jsp/validateKey.jsp?action=VALIDATE&productId=YOUR_PRODUCT_ID&key=";
            url += csLicenseKey + machineID;

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);

            try
            {
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(responseStream);

                // 如果license有效（已经授权激活）返回Success
                XmlNodeList xmlNodeList_status = xmlDocument.GetElementsByTagName("status");
                if (xmlNodeList_status.Count > 0)
                {
                    XmlNode xmlNode_status = xmlNodeList_status.Item(0);
                    if (xmlNode_status.InnerText.CompareTo("SUCCESS") == 0)
                    {
                        LicenseStatus = LICENSE_STATUS.LICENSE_SUCCESS;
                    }
                    else if (xmlNode_status.InnerText.CompareTo("ERROR_INVALIDKEY") == 0)
                    {
                        LicenseStatus = LICENSE_STATUS.LICENSE_KEY_INVALID;
                    }
                    else if (xmlNode_status.InnerText.CompareTo("ERROR_INVALIDMACHINE") == 0)
                    {
                        LicenseStatus = LICENSE_STATUS.LICENSE_INVALIDMACHINE;
                    }
                }

                // When use_count is present it overrides the status text: 0 gives
                // LICENSE_VALIDLICENSE_KEY_BUT_NOT_REGISTERED and any other number gives
                // LICENSE_USED_COUNT_EXCEED_MAX. A SUCCESS reply with use_count 2 therefore ends
                // as LICENSE_USED_COUNT_EXCEED_MAX. Non-numeric text makes Convert.ToInt32 throw a
                // FormatException, which is not caught here.
                XmlNodeList xmlNodeList_use_count = xmlDocument.GetElementsByTagName("use_count");
                if (xmlNodeList_use_count.Count > 0)
                {
                    XmlNode xmlNode_use_count = xmlNodeList_use_count.Item(0);
                    Int32 nUseCount = Convert.ToInt32(xmlNode_use_count.InnerText);
                    if (nUseCount == 0)
                    {
                        LicenseStatus = LICENSE_STATUS.LICENSE_VALIDLICENSE_KEY_BUT_NOT_REGISTERED;
                    }
                    else
                    {
                        LicenseStatus = LICENSE_STATUS.LICENSE_USED_COUNT_EXCEED_MAX;
                    }
                }

                responseStream.Close();
                httpWebResponse.Close();
            }
            catch (WebException)
            {
                // Only WebException is handled, by recording FAIL_CONNECT_SERVER and telling the
                // user; XML and number-parsing errors still propagate.
                LicenseStatus = LICENSE_STATUS.FAIL_CONNECT_SERVER;
                MessageBox.Show("Can not connect to the server!", "Error", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Sends the same VALIDATE request as GetLicenseKeyStatus but reads only the status.
        /// SUCCESS gives true and LICENSE_SUCCESS; anything else gives false and leaves
        /// LicenseStatus as before, unless the connection fails. The key passed by ref is not
        /// changed.
        /// </summary>
        static internal bool IsLicenseKeyValid(ref string csLicenseKey)
        {
            bool bValid = false;
            string machineID = GetMachineID();

            string url = "https://www.plimus.com/jsp/validateKey.jsp?action=VALIDATE&productId=YOUR_PRODUCT_ID&key=";
            url += csLicenseKey + machineID;

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            try
            {
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                Stream responseStream = httpWebResponse.GetResponseStream();
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(responseStream);

                // 如果license有效（已经授权激活）返回Success
                XmlNodeList xmlNodeList = xmlDocument.GetElementsByTagName("status");
                if (xmlNodeList.Count > 0)
                {
                    XmlNode xmlNode = xmlNodeList.Item(0);
                    if (xmlNode.InnerText.CompareTo("SUCCESS") == 0)
                    {
                        LicenseStatus = LICENSE_STATUS.LICENSE_SUCCESS;
                        bValid = true;
                    }
                }

                responseStream.Close();
                httpWebResponse.Close();

            }
            catch (WebException)
            {
                LicenseStatus = LICENSE_STATUS.FAIL_CONNECT_SERVER;
                MessageBox.Show("Can not connect to the server!", "Error", MessageBoxButton.OK);
            }
            return bValid;
        }

        /// <summary>
        /// Walks the same registry path with write access and deletes the first value whose data
        /// equals csLicenseKey; later duplicates stay. A missing level makes it return without
        /// doing anything.
        /// </summary>
        static internal void DeleteLicenseKey(string csLicenseKey)
        {
            string[] keysUsername = Registry.CurrentUser.GetSubKeyNames();

            if (Array.IndexOf(keysUsername, SoftwareBranchName) != -1)
            {
                RegistryKey keySoftware = Registry.CurrentUser.OpenSubKey(SoftwareBranchName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                string[] keysSoftware = keySoftware.GetSubKeyNames();

                if (Array.IndexOf(keysSoftware, CompanyName) != -1)
                {
                    RegistryKey keyCompany = keySoftware.OpenSubKey(CompanyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                    string[] keysCompany = keyCompany.GetSubKeyNames();

                    if (Array.IndexOf(keysCompany, LicenseKeyName) != -1)
                    {
                        RegistryKey keyLicenseKey = keyCompany.OpenSubKey(LicenseKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);

                        string[] csKeyNames = keyLicenseKey.GetValueNames();
                        foreach (string csKeyName in csKeyNames)
                        {
                            object sw = keyLicenseKey.GetValue(csKeyName);
                            if (sw != null)
                            {
                                string licenseKey = sw.ToString();
                                if (licenseKey.CompareTo(csLicenseKey) == 0)
                                {
                                    keyLicenseKey.DeleteValue(csKeyName);
                                    break;
                                }
                            }
                        }
                        keyLicenseKey.Close();
                    }
                    keyCompany.Close();
                }
                keySoftware.Close();
            }
        }
        /// <summary>
        /// Makes sure the registry path exists, then stores csLicenseKey under the next numbered
        /// value name, unless an equal value is already present.
        /// </summary>
        static internal void CreateLicenseKey(string csLicenseKey)
        {
            // 找到LicenseKeyName为“License Key”字段
            string[] keysUsername = Registry.CurrentUser.GetSubKeyNames();
            RegistryKey keySoftware;
            if (Array.IndexOf(keysUsername, SoftwareBranchName) == -1)   // 没有“Software”
            {
                keySoftware = Registry.CurrentUser.CreateSubKey(SoftwareBranchName);
            }
            else
            {
                keySoftware = Registry.CurrentUser.OpenSubKey(SoftwareBranchName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            string[] keysSoftware = keySoftware.GetSubKeyNames();
            RegistryKey keyCompany;
            if (Array.IndexOf(keysSoftware, CompanyName) == -1)   // 没有公司名
            {
                keyCompany = keySoftware.CreateSubKey(CompanyName);
            }
            else
            {
                keyCompany = keySoftware.OpenSubKey(CompanyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            string[] keysCompany = keyCompany.GetSubKeyNames();
            RegistryKey keyLicenseKey;
            if (Array.IndexOf(keysCompany, LicenseKeyName) == -1)        // 没有LicenseKeyName
            {
                keyLicenseKey = keyCompany.CreateSubKey(LicenseKeyName);
            }
            else
            {
                keyLicenseKey = keyCompany.OpenSubKey(LicenseKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            Int32 nMaxIndex = 0;
            string[] keysLicenseKey = keyLicenseKey.GetValueNames();
            bool bHasSameLicenseKey = false;
            foreach (string csKeyName in keysLicenseKey)
            {
                object sw = keyLicenseKey.GetValue(csKeyName);
                if (sw != null)
                {
                    string licenseKey = sw.ToString();
                    if (licenseKey.CompareTo(csLicenseKey) == 0)
                    {
                        bHasSameLicenseKey = true;
                        break;
                    }

                    // Value names are expected to be KeyValueName plus a number. The prefix is cut
                    // off by its length, so Key12 yields 12, while a name with no number after the
                    // prefix makes Convert.ToInt32 throw.
                    string csRealKeyName = csKeyName.Substring(KeyValueName.Length);
                    Int32 nIndex = Convert.ToInt32(csRealKeyName);
                    nMaxIndex = Math.Max(nMaxIndex, nIndex);
                }
            }

            if (!bHasSameLicenseKey)
            {
                // The next name is one past the largest index seen: with Key1 and Key3 stored it
                // writes Key4, and with no values it writes Key1.
                nMaxIndex++;
                string csIndex = KeyValueName + nMaxIndex.ToString();
                keyLicenseKey.SetValue(csIndex, csLicenseKey, RegistryValueKind.String);
            }

            keyLicenseKey.Close();
            keyCompany.Close();
            keySoftware.Close();
        }


        /// <summary>
        /// Read-only views of the registry names, used by DeleteLicenseKey and CreateLicenseKey.
        /// </summary>
        static internal string SoftwareBranchName
        {
            get
            {
                return m_strSoftwareBranchName;
            }
        }
        static internal string CompanyName
        {
            get
            {
                return m_strCompanyName;
            }
        }
        static internal string LicenseKeyName
        {
            get
            {
                return m_strLicenseKeyName;
            }
        }
        static internal string KeyValueName
        {
            get
            {
                return m_strKeyValueName;
            }
        }

        static internal bool IsCommercialVersion()
        {
            return m_bIsCommercialVersion;
        }

        #endregion
    }
}
