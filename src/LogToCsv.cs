/*
 * Defines one battery reading as a time plus preformatted strings, and appends a list of readings
 * to a CSV file. A header line is written first when the file is new or empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace EC调试助手
{
    public class LogEntry
    {
        public DateTime Timestamp { get; set; }
        public string PowerStatus { get; set; }
        public string CurrentVoltage { get; set; }
        public string RemainingCapacity { get; set; }
        public string FullChargeCapacity { get; set; }
        public string rsoc { get; set; }
    }

    public class LogToCsv
    {
        public static void SaveLogsToCsv(List<LogEntry> logEntries, string filePath)
        {
            // Opens in append mode as UTF-8. The writer creates a missing file, so the check below
            // sees it as existing with zero length and writes the header; a non-empty file gets
            // only rows.
            using (StreamWriter writer = new StreamWriter(filePath, true, Encoding.UTF8))
            {
                // 写入CSV的表头（如果是首次写入）
                if (!File.Exists(filePath) || new FileInfo(filePath).Length == 0)
                {
                    writer.WriteLine("Timestamp,PowerStatus,CurrentVoltage,RemainingCapacity,FullChargeCapacity,rsoc");
                }

                // 写入日志数据
                foreach (var entry in logEntries)
                {
                    // Fields follow the header's order, and the timestamp uses DateTime's default
                    // culture-dependent text.
                    string line = $"{entry.Timestamp},{entry.PowerStatus},{entry.CurrentVoltage},{entry.RemainingCapacity},{entry.FullChargeCapacity},{entry.rsoc}";
                    writer.WriteLine(line);
                }

            }
        }
    }
}
