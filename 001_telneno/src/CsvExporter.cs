/*
 * Writes a DataTable as comma-separated text to a TextWriter, one line per row, with an optional
 * first line of column names. Every header name and cell goes through one routine that blanks
 * nulls, formats dates with the configured pattern and quotes values containing separators.
 */
using System;
using System.Data;
using System.IO;

namespace telneno
{
    public class CsvExporter
    {
        /// <summary>
        /// Format pattern for DateTime cells that need no quoting; the default gives
        /// year-month-day, then hours, minutes, seconds and milliseconds.
        /// </summary>
        private string m_sDateTimeFormat;
        private string m_sDateFormat;

        public CsvExporter()
        {
            m_sDateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
            m_sDateFormat = "yyyy-MM-dd";
        }

        public string DateTimeFormat { get => m_sDateTimeFormat; set => m_sDateTimeFormat = value; }
        public string DateFormat { get => m_sDateFormat; set => m_sDateFormat = value; }

        /// <summary>
        /// Export DataTable as comma separated values.
        /// </summary>
        public void Export(DataTable oTable, TextWriter oWriter, bool bWriteHeader)
        {
            if (bWriteHeader)
            {
                var arHeader = new string[oTable.Columns.Count];
                for (int i = 0; i < oTable.Columns.Count; i++) { arHeader[i] = GetWritableValue(oTable.Columns[i].ColumnName); }
                oWriter.WriteLine(String.Join(",", arHeader));
            }

            for (int i = 0; i < oTable.Rows.Count; i++)
            {
                var arRow = new string[oTable.Columns.Count];
                for (int j = 0; j < oTable.Columns.Count; j++) { arRow[j] = GetWritableValue(oTable.Rows[i][j]); }
                oWriter.WriteLine(String.Join(",", arRow));
            }
        }

        private string GetWritableValue(object oObjectValue)
        {
            // A value whose text contains a comma, double quote, CR or LF is wrapped in quotes
            // with each inner quote doubled, so He said "x" becomes "He said ""x""". Such values
            // skip the date formatting.
            string sValue;
            // Null and DBNull both become an empty field, so they cannot be told apart in the
            // output.
            if (oObjectValue == null || oObjectValue == DBNull.Value) { sValue = ""; }
            else if (oObjectValue.ToString().IndexOfAny(new[] { ',', '"', '\r', '\n' }) == -1)
            {
                if (oObjectValue is DateTime) { sValue = ((DateTime)oObjectValue).ToString(m_sDateTimeFormat); }
                else if (oObjectValue is DateTime) { sValue = ((DateTime)oObjectValue).ToString(m_sDateFormat); }
                else { sValue = oObjectValue.ToString(); }
            }
            else { sValue = "\"" + oObjectValue.ToString().Replace("\"", "\"\"") + "\""; }
            return sValue;
        }
    }
}
