using System.Runtime.InteropServices;

namespace SimplePiano
{
    /// <summary>
    /// Wraps one NLED_SETTINGS_INFO struct. The properties only change this cached copy, and
    /// nothing reaches the LED driver until SetLedState is called. This means a field set after
    /// that call has no effect until the next call.
    /// </summary>
    public class CLedControl
    {
	    [DllImport("Coredll", EntryPoint="NLedSetDevice")]
        //Parameters - DeviceID and struct of info. This controls leds 
	    private static extern bool NLedSetDevice (int deviceId, ref NLED_SETTINGS_INFO info);

        private NLED_SETTINGS_INFO mLedInfo = new NLED_SETTINGS_INFO();
        /// <summary>
        /// Every call passes info id 2 (NLED_SETTINGS_INFO_ID), whichever LED number is set.
        /// </summary>
        private int mDeviceID = 2;

        #region Properties
        public int LedNum
        {
            get { return mLedInfo.LedNum; }
            set { mLedInfo.LedNum = value; }
        }

        public int OffOnBlink
        {
            get { return mLedInfo.OffOnBlink; }
            set { mLedInfo.OffOnBlink = value; }
        }

        public int TotalCycleTime
        {
            get { return mLedInfo.TotalCycleTime; }
            set { mLedInfo.TotalCycleTime = value; }
        }

        public int OnTime
        {
            get { return mLedInfo.OnTime; }
            set { mLedInfo.OnTime = value; }
        }

        public int OffTime
        {
            get { return mLedInfo.OffTime; }
            set { mLedInfo.OffTime = value; }
        }

        public int MetaCycleOn
        {
            get { return mLedInfo.MetaCycleOn; }
            set { mLedInfo.MetaCycleOn = value; }
        }

        public int MetaCycleOff
        {
            get { return mLedInfo.MetaCycleOff; }
            set { mLedInfo.MetaCycleOff = value; }
        }

        //bool for the call to the dll for success or failure sent in case a boolean is required
        public bool SetLedState()
        {
            // Returns what the native NLedSetDevice call reported, so false means the driver
            // rejected the settings.
            return updateLedStatus();
        }
        #endregion

        //update LED services through dll
        private bool updateLedStatus()
        {
            return NLedSetDevice(mDeviceID, ref mLedInfo);
        }
    }
}
