/*
 * Extends the MTK device model to decode PTSI sentences. The model-data reply sets the device name
 * field, and user-id reply 0 stores the device name as a context property and announces the
 * change. Every other sentence is passed to the MTK base parser. The return value tells the caller
 * whether the sentence was consumed.
 */
using System;
using LoggerLib;
using LoggerLib.MTK;
using LoggerLib.NMEA;
using System.Text;

namespace LoggerLib.TELDEVIA
{
    /// <summary>
    /// TELDEVIAModel
    /// 
    /// </summary>
    /// 
    public class TELDEVIAModel : MTKModel
    {
        /// <summary>
        /// Kept for SetProperty when a user-id reply arrives.
        /// </summary>
        private readonly DeviceContext dc;

        /// <summary>
        /// Initializes a new instance of the <see cref="TELDEVIAModel"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        public TELDEVIAModel(DeviceContext context)
            : base(context)
        {
            dc = context;
        }

        protected override bool analyseLoggerNmea(NMEAData sNmea)
        {
            int cmd;
            bool analysed = false;

            // Empty or missing sentences are reported as not analysed.
            if (sNmea == null || sNmea.Count <= 0) return analysed;

            if (sNmea[0].StartsWith("PTSI"))
            {
                analysed = true;

                if (LoggerLibUtils.IsDebug)
                {
                    int n = sNmea.Count;

                    StringBuilder sb = new StringBuilder(60);
                    for (int i = 0; i < n; i++) { sb.Append(sNmea[i]); sb.Append(','); }
                    LoggerLibUtils.debugInfo(sb.ToString());
                }

                // Takes the digits after the PTSI prefix, so PTSI005 gives 5. Non-numeric text
                // makes Convert.ToInt32 throw.
                cmd = Convert.ToInt32(sNmea[0].Substring(4));
                switch (cmd)
                {
                    case TELDEVIAConstants.TELDEVIA_CMD_DT_MODEL:
                        // A reply with any other field count is ignored but still counts as
                        // analysed.
                        if (sNmea.Count == 2)
                            device = sNmea[1];

                        break;
                    case TELDEVIAConstants.TELDEVIA_CMD_USER_ID_STR:
                        if (sNmea.Count == 3)
                        {
                            int msgId = -1;
                            // int.TryParse sets msgId to 0 on failure, so a non-numeric id is
                            // handled like id 0.
                            int.TryParse(sNmea[1], out msgId);
                            // Only message id 0 is acted on; other ids are consumed without
                            // effect.
                            switch (msgId)
                            {
                                case 0:
                                    dc.SetProperty("device-name", sNmea[2]);
                                    OnPropertyChanged(MTKProperty.DATA_DEVICE_NAME);
                                    break;
                            }
                        }
                        break;
                }
            }
            else
                analysed = base.analyseLoggerNmea(sNmea);

            return analysed;
        }
    }
}
