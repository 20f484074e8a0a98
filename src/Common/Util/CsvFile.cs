using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace TestSyncLibrary.Common.Util
{
    /// <summary>
    /// How a CSV file is split into fields.
    /// </summary>
    public class CsvDefinition
    {
        /// <summary>
        /// Character between fields; ',' unless set.
        /// </summary>
        public char FieldSeparator { get; set; } = ',';
    }

    /// <summary>
    /// One data line of a CSV file, its fields named by the header line.
    /// </summary>
    public class CSVRecord
    {
        /// <summary>
        /// One named value of the line.
        /// </summary>
        public class CsvField
        {
            /// <summary>Header of the column.</summary>
            public string Name { get; set; }

            /// <summary>Value in this line.</summary>
            public string Value { get; set; }
        }

        /// <summary>
        /// The fields in column order.
        /// </summary>
        public List<CsvField> Field { get; } = new List<CsvField>();

        /// <summary>
        /// Value of the first column with this header, or null when there is none.
        /// </summary>
        public string this[string name] => Field.FirstOrDefault(field => field.Name == name)?.Value;
    }

    /// <summary>
    /// Reads CSV files whose first line holds the column headers.
    /// </summary>
    public static class CsvFile
    {
        /// <summary>
        /// Reads the file at path and returns one record per non-empty line after the header.
        /// A field may be enclosed in double quotes, inside which the separator is plain text
        /// and "" stands for one quote. A line shorter than the header leaves the missing fields
        /// empty; values beyond the header are dropped.
        /// </summary>
        public static IEnumerable<CSVRecord> Read(string path, CsvDefinition definition)
        {
            List<string> headers = null;
            foreach (string line in File.ReadLines(path))
            {
                if (line.Length == 0)
                {
                    continue;
                }
                List<string> values = Split(line, definition.FieldSeparator);
                if (headers == null)
                {
                    headers = values;
                    continue;
                }
                var record = new CSVRecord();
                for (int i = 0; i < headers.Count; i++)
                {
                    record.Field.Add(new CSVRecord.CsvField { Name = headers[i], Value = i < values.Count ? values[i] : string.Empty });
                }
                yield return record;
            }
        }

        private static List<string> Split(string line, char separator)
        {
            var values = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        current.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == separator)
                {
                    values.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            values.Add(current.ToString());
            return values;
        }
    }
}
