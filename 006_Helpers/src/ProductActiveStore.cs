/*
 * Holds product activation details and a stored record of signed data with its checksum and update
 * time, as plain settable properties with empty-string defaults for text.
 */
using System;

namespace PDFSettings
{
    public class ProductActiveInfo
    {
        public string DeviceId { set; get; }=string.Empty;

        public string Version { set; get; } = string.Empty;

        public string SerialNumber { set; get; } = string.Empty;
        public int ActiveStatue { set; get; }

        public string ProductCode { set; get; } = string.Empty;

        public Int64 TrailStart { set; get; }

        public Int64 TrailEnd { set; get; }
    }

    public class ProductActiveStore {
        
        public string SignData { set; get; } = string.Empty;
        public string CheckSum { set; get; } = string.Empty;

        public DateTime UpdateTime { set; get; }
    }
}
