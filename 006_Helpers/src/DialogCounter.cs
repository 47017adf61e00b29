/*
 * Plain record of counters, flags and timestamps; both dates default to the moment the instance is
 * created.
 */
using System;

namespace PDFSettings
{
    public class DialogCounter
    {
        public  Boolean HasRateUs = false;

        public int AppOpenedCount = 0;

        public int DialogShowedCount = 0;

        public DateTime UpdateTime = DateTime.Now;

        public DateTime ShowedDate = DateTime.Now;

        public Boolean SetDefualtAppDontShow = false;
        public bool HasShowedAfterUpdated = false;
    }
}
