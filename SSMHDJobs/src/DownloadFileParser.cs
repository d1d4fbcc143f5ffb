/*
 * Reads a quoted, delimited export. Its first two lines hold metadata, the third holds the 34
 * column headers, then come data rows and a trailer line containing "Total Bins:". All state is
 * static, so one file is handled at a time. Setting FilePath clears every cache and parses
 * metadata and headers at once, while data rows and lanes are parsed lazily on first request.
 * Header parsing records the timestamp field order and separators that ParseDateTime needs for
 * rows. A failed parse leaves the matching cache null, which the getter returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

namespace SSMHDJobs {
    public static class DownloadFileParser
    {
        private static string _filePath;
        private static List<string> _lanes;
        private static DownloadFileMetadata _metadata;
        private static DownloadFileHeaders _headers;
        private static List<DownloadFileDataRow> _dataRows;
        /// <summary>
        /// Slot, within a date split on _dateSeparator, of the year [0], month [1] and day [2]; set
        /// by SetDateIndexArr from the timestamp header.
        /// </summary>
        private static int[] _dateIndexArr;
        private static char _dateSeparator;
        private static char _timeSeparator;

        public static string FilePath
        {
            get
            {
                return _filePath;
            }

            set
            {
                // Assigning the same path again keeps every cache; a new path drops them all and
                // re-reads metadata and headers immediately.
                if (value != _filePath)
                {
                    _filePath = value;
                    _metadata = null;
                    _headers = null;
                    _lanes = null;
                    _dataRows = null;

                    if (!ParseMetadataAndHeaders())
                        _metadata = null;
                }
            }
        }

        public static string CultureListSeparator
        {
            get
            {
                return CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            }
        }

        public static string FileListSeparator { get; private set; }

        public static string CultureDecimalSeparator
        {
            get
            {
                return CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            }
        }

        public static string FileDecimalSeparator { get; private set; }

        /// <summary>
        /// Both file separators start as the current culture's and are replaced once a file is
        /// read.
        /// </summary>
        static DownloadFileParser()
        {
            FileListSeparator = CultureListSeparator;
            FileDecimalSeparator = CultureDecimalSeparator;
        }

        public static DownloadFileMetadata GetMetadata()
        {
            // Null is returned on failure, and because the cache stays null every later call
            // retries the read.
            if (_metadata == null && !ParseMetadataAndHeaders())
                _metadata = null;

            return _metadata;
        }

        public static DownloadFileHeaders GetHeaders()
        {
            if (_headers == null && !ParseMetadataAndHeaders())
                _headers = null;

            return _headers;
        }

        public static List<DownloadFileDataRow> GetDataRows()
        {
            // Headers are parsed first when missing, since row timestamps depend on the date order
            // and separators taken from the timestamp header. If that fails, no rows are read and
            // null is returned.
            if(_dataRows == null)
            {
                if(_headers == null)
                {
                    if (ParseMetadataAndHeaders())
                    {
                        if (!ParseDataRows())
                            _dataRows = null;
                    }
                    else
                        _headers = null;
                }
                else
                {
                    if (!ParseDataRows())
                        _dataRows = null;
                }
            }

            return _dataRows;
        }

        /// <summary>
        /// Lanes come from the row pass, so a missing lane list reparses every row and replaces
        /// _dataRows. On failure both caches are cleared.
        /// </summary>
        public static List<string> GetLanes()
        {
            if (_lanes == null && !ParseDataRows())
            {
                _lanes = null;
                _dataRows = null;
            }

            return _lanes;
        }

        private static bool ParseMetadataAndHeaders()
        {
            bool success = false;

            string[] metadataAndHeaderStrings = ReadMetadataAndHeaders();
            if (metadataAndHeaderStrings != null)
                success = ParseMetadataAndHeaderStrings(metadataAndHeaderStrings);

            return success;
        }

        private static bool ParseDataRows()
        {
            bool success = true;

            try
            {
                _dataRows = new List<DownloadFileDataRow>();
                _lanes = new List<string>();

                // The three lines consumed by ReadMetadataAndHeaders are skipped here, so the loop
                // starts at the first data row.
                StreamReader sr = new StreamReader(FilePath);

                // First three lines are metadata and table headers
                sr.ReadLine();
                sr.ReadLine();
                sr.ReadLine();

                while (!sr.EndOfStream)
                {
                    DownloadFileDataRow dataRow = new DownloadFileDataRow();

                    string rawLine = sr.ReadLine();
                    // Blank lines are kept as rows flagged IsEmptyRow, with every other field left
                    // at its default, so the row order still matches the file.
                    if (string.IsNullOrEmpty(rawLine))
                    {
                        dataRow.IsEmptyRow = true;
                        _dataRows.Add(dataRow);
                    }
                    else
                    {
                        dataRow.IsEmptyRow = false;

                        // The trailer line ends the data; nothing after it is read.
                        if (rawLine.Contains("Total Bins:"))
                            break;

                        List<string> tokens = ParseAndCleanLine(rawLine);
                        // Lines that do not split into exactly 34 fields are skipped without
                        // failing the parse.
                        if (tokens.Count == 34)
                        {
                            ReplaceValuesWithDecimalSeparators(ref tokens);

                            // Create new dataRow
                            dataRow.LaneApproachName = tokens[0];
                            dataRow.Volume = int.Parse(tokens[1]);
                            dataRow.Occupancy = double.Parse(tokens[2]);
                            dataRow.Speed = double.Parse(tokens[3]);
                            dataRow.Speed85 = double.Parse(tokens[4]);

                            List<int> classBins = new List<int>();
                            // Columns 5–12 hold the eight class bins and 17–31 the fifteen speed
                            // bins. Any value containing "-" is stored as -1 instead of a count.
                            for (int iToken = 5; iToken < 13; iToken++)
                            {
                                if (!tokens[iToken].Contains("-"))
                                    classBins.Add(int.Parse(tokens[iToken]));
                                else
                                    classBins.Add(-1);
                            }

                            dataRow.ClassBins = classBins;
                            dataRow.Headway = double.Parse(tokens[13]);
                            dataRow.Gap = double.Parse(tokens[14]);
                            dataRow.Timestamp = ParseDateTime(tokens[15]);
                            dataRow.Interval = int.Parse(tokens[16]);

                            List<int> speedBins = new List<int>();
                            for (int iToken = 17; iToken < 32; iToken++)
                            {
                                if (!tokens[iToken].Contains("-"))
                                    speedBins.Add(int.Parse(tokens[iToken]));
                                else
                                    speedBins.Add(-1);
                            }

                            dataRow.SpeedBins = speedBins;
                            // The last two columns follow the same rule: a value with "-" becomes
                            // -1.
                            dataRow.Correct = tokens[32].IndexOf("-") == -1 ? int.Parse(tokens[32]) : -1;
                            dataRow.Wrong = tokens[33].IndexOf("-") == -1 ?  int.Parse(tokens[33]) : -1;

                            // Lane names are collected in order of first appearance, without
                            // duplicates.
                            if(!_lanes.Contains(dataRow.LaneApproachName))
                                _lanes.Add(dataRow.LaneApproachName);
                            
                            _dataRows.Add(dataRow);
                        }
                    }
                }

                sr.Close();
            }
            catch (Exception)
            {
                // Any parse or I/O error fails the whole pass; the callers then null out the
                // partially filled lists.
                success = false;
            }

            return success;
        }

        private static void GetDecimalSeparators(string token)
        {
            FileDecimalSeparator = "";

            // Takes the second-to-last character of the token as the file's decimal separator,
            // e.g. "12.5" gives "." and "12,5" gives ",".
            FileDecimalSeparator += token[token.Length - 2];
        }

        private static void ReplaceValuesWithDecimalSeparators(ref List<string> tokensList)
        {
            // Detected again for every row from the occupancy column (index 2). When it already
            // equals the culture's separator, no token is changed.
            GetDecimalSeparators(tokensList[2]);
            if (CultureDecimalSeparator == FileDecimalSeparator)
                return;

            for(int i = 0; i < tokensList.Count; i++)
            {
                // Only Occupancy, Speed, Speed85, Headway and Gap (indices 2, 3, 4, 13, 14) are
                // parsed as double; the integer columns are left untouched.
                if(i == 2 || i == 3 || i == 4 || i == 13 || i == 14)
                {
                    string token = tokensList[i];
                    token = token.Replace(FileDecimalSeparator, CultureDecimalSeparator);
                    tokensList[i] = token;
                }
            }
        }

        private static string[] ReadMetadataAndHeaders()
        {
            string[] metadataAndHeaderStrings = new string[3];

            try
            {
                using (StreamReader sr = new StreamReader(FilePath))
                {
                    // The list separator must be known before any line is tokenized, because
                    // ParseAndCleanLine splits on it.
                    string metadataDetectSeparatorString = sr.ReadLine();
                    FileListSeparator = DetectListSeparator(metadataDetectSeparatorString);

                    // The second line is appended to the first as one more quoted field, so both
                    // lines tokenize together as the eight-field metadata record.
                    metadataAndHeaderStrings[0] = metadataDetectSeparatorString + FileListSeparator + "\"" + sr.ReadLine() + "\"";

                    metadataAndHeaderStrings[1] = sr.ReadLine();

                    // The reader's buffer is dropped. For files over 1024 bytes, the stream moves
                    // to the last 1024 bytes so only the tail is scanned for the trailer. A
                    // partial first line there does no harm, since only the label is matched.
                    sr.DiscardBufferedData();
                    bool totalIntervalsFound = false;
                    // Searching for total intevals
                    if (sr.BaseStream.Length > 1024)
                        sr.BaseStream.Seek(-1024, SeekOrigin.End);
                    string line;
                    while ((line = sr.ReadLine()) != null)
                        if (line.Contains("Total Bins:"))
                        {
                            metadataAndHeaderStrings[2] = line;
                            totalIntervalsFound = true;
                            break;
                        }
                    // A file without the trailer counts as unreadable: the exception is caught
                    // below and null is returned.
                    if (totalIntervalsFound == false)
                        throw (new IOException("Failed to read total intervals"));
                }
            }
            catch (Exception)
            {
                metadataAndHeaderStrings = null;
            }

            return metadataAndHeaderStrings;
        }

        private static string DetectListSeparator(string line)
        {
            int i;
            // Takes the text between the first field's closing quote and the next opening quote,
            // e.g. "a";"b" gives ";". With no later quote it takes the rest of the line. With no
            // quoted field it falls back to the culture's list separator.
            if ((i = line.IndexOf('"')) >= 0)
            {
                line = line.Remove(0, i + 1);
                int j;
                if ((j = line.IndexOf('"')) >= 0)
                {
                    int k;
                    if ((k = line.IndexOf('"', j + 1)) > j)
                        return line.Substring(j + 1, k - (j + 1));
                    else
                        if (line.Length > j + 1)
                        return line.Substring(j + 1);
                }
            }

            return CultureInfo.CurrentCulture.TextInfo.ListSeparator;
        }

        private static bool ParseMetadataAndHeaderStrings(string[] metadataAndHeaderStrings)
        {
            bool success = false;

            string meta = metadataAndHeaderStrings[0];
            string header = metadataAndHeaderStrings[1];
            string totalInterval = metadataAndHeaderStrings[2];

            List<string> tokensHeader = ParseAndCleanLine(header);
            List<string> tokensMeta = ParseAndCleanLine(meta);

            // Both counts must match exactly, or nothing is set and false is returned; the column
            // positions below are fixed.
            if (tokensMeta.Count == 8 && tokensHeader.Count == 34)
            {
                _headers = new DownloadFileHeaders();

                _headers.LaneApproachName = tokensHeader[0];
                _headers.Volume = tokensHeader[1];
                _headers.Occupancy = tokensHeader[2];
                _headers.Speed = tokensHeader[3];
                _headers.Speed85 = tokensHeader[4];

                List<string> classBins = new List<string>();
                for (int i = 5; i < 13; i++)
                {
                    classBins.Add(tokensHeader[i]);
                }
                _headers.ClassBins = classBins;

                _headers.Headway = tokensHeader[13];
                _headers.Gap = tokensHeader[14];
                // The timestamp header also serves as the date format, so its field order and
                // separators are recorded before any timestamp is parsed.
                SetDateIndexArr(_headers.Timestamp = tokensHeader[15]);
                _headers.Interval = tokensHeader[16];

                List<string> speedBins = new List<string>();

                for (int i = 17; i < 32; i++)
                {
                    speedBins.Add(tokensHeader[i]);
                }

                _headers.SpeedBins = speedBins;
                _headers.Correct = tokensHeader[32];
                _headers.Wrong = tokensHeader[33];

                _metadata = new DownloadFileMetadata();

                // Units and day order come from case-insensitive substring checks on header text:
                // "kph" in the speed header means metric, "dd/mm" in the timestamp header means
                // day first.
                _metadata.FiledataIsMetric = _headers.Speed.ToLower().Contains("kph");
                _metadata.FileDateFormatIsDayFirst = _headers.Timestamp.ToLower().Contains("dd/mm");

                // 13 is length of the "Total Bins:" string
                int start = totalInterval.IndexOf("Total Bins:") + 13;
                int end = totalInterval.Length - start;
                string totalIntervalNumber = totalInterval.Substring(start, end);
                _metadata.TotalIntervals = int.Parse(totalIntervalNumber);

                // The path is split on backslashes, and the last segment containing ".csv" gives
                // the on-disk name with ".csv" removed. If no segment matches, the property stays
                // null.
                foreach (string s in FilePath.Split('\\'))
                    if (s.Contains(".csv"))
                        _metadata.FilenameOnDisk = s.Replace(".csv", "");

                // _metadata already exists here, so these dates go through the header-derived
                // format in ParseDateTime rather than the culture parse.
                _metadata.DownloadDate = ParseDateTime(tokensMeta[0]);
                _metadata.FilenameInMetadata = tokensMeta[1];
                _metadata.SerialNumber = tokensMeta[2];
                _metadata.Description = tokensMeta[3];
                _metadata.Location = tokensMeta[4];
                _metadata.FirstIntervalTimestamp = ParseDateTime(tokensMeta[5]);
                _metadata.LastIntervalTimestamp = ParseDateTime(tokensMeta[6]);
                _metadata.FwVersionString = tokensMeta[7];

                success = true;
            }

            return success;
        }

        private static List<string> ParseAndCleanLine(string rawLine)
        {
            List<string> stringList = new List<string>();

            // Format for all lines is: "rawContent1", "rawContent2", ...
            // Above gets converted to ~rawContent1~ ~rawContent2~ ...
            rawLine = rawLine.Replace("\"" + FileListSeparator + "\"", "~");

            // Split each rawContent into tokens by ~ (tilde)
            foreach (var rawContent in rawLine.Split('~'))
            {
                // For example, "x","y" with separator "," first becomes "x~y", and the cleanup
                // below turns its pieces into x and y.
                string token = rawContent.Replace("\0", "");
                // Remove '\0's and '\'s
                token = token.Replace("\"", "");
                // Trim whitespace
                token = token.Trim();

                stringList.Add(token);
            }

            return stringList;
        }

        private static void SetDateIndexArr(string dateTimeFormat)
        {
            // Each field's position in the format string decides its rank in the date. A missing
            // field gets a position beyond any real one (day 110, month 120, year 130), so it
            // ranks after the fields that are present.
            int yearIndex = dateTimeFormat.IndexOf("yy");
            int monthIndex = dateTimeFormat.IndexOf("MM");
            int dayIndex = dateTimeFormat.IndexOf("dd");

            if (yearIndex < 0)
                yearIndex = 130;
            if (monthIndex < 0)
                monthIndex = 120;
            if (dayIndex < 0)
                dayIndex = 110;

            _dateIndexArr = new int[3];

            // Each field's slot counts the fields written before it, so all start at 0.
            _dateIndexArr[0] = 0;
            _dateIndexArr[1] = 0;
            _dateIndexArr[2] = 0;

            // A field's slot equals the number of other fields appearing before it. For
            // "dd/MM/yyyy HH:mm:ss", day 0, month 3 and year 6 give [2, 1, 0].
            if (yearIndex > monthIndex || yearIndex > dayIndex)
            {
                _dateIndexArr[0] = 1;

                if(yearIndex > monthIndex && yearIndex > dayIndex)
                {
                    _dateIndexArr[0] = 2;
                }
            }

            if (monthIndex > yearIndex || monthIndex > dayIndex)
            {
                _dateIndexArr[1] = 1;

                if (monthIndex > yearIndex && monthIndex > dayIndex)
                {
                    _dateIndexArr[1] = 2;
                }
            }

            if (dayIndex > yearIndex || dayIndex > monthIndex)
            {
                _dateIndexArr[2] = 1;

                if (dayIndex > yearIndex && dayIndex > monthIndex)
                {
                    _dateIndexArr[2] = 2;
                }
            }

            // Default
            _dateSeparator = '/';
            _timeSeparator = ':';

            // The date separator is the character right after an early field: after the run of y's
            // when the year is not last, else two characters after MM. For "dd/MM/yyyy" that is
            // '/' at index 5; for "yyyy-MM-dd" it is '-' at index 4.
            if (_dateIndexArr[0] == 0 || _dateIndexArr[0] == 1)
            {
                int yearEnd = yearIndex;
                while (yearEnd < dateTimeFormat.Length && dateTimeFormat[yearEnd] == 'y')
                    yearEnd++;
                _dateSeparator = dateTimeFormat[yearEnd];
            }
            else if (_dateIndexArr[1] == 0 || _dateIndexArr[1] == 1)
                _dateSeparator = dateTimeFormat[monthIndex + 2];

            // The time separator is the character after HH, e.g. ':' at index 13 in "dd/MM/yyyy
            // HH:mm:ss". Without HH the default ':' is kept.
            int hourIndex = dateTimeFormat.IndexOf("HH");
            if (hourIndex >= 0)
                _timeSeparator = dateTimeFormat[hourIndex + 2];
        }

        private static DateTime ParseDateTime(string dateTime)
        {
            // Before any header has been parsed, the text is left to DateTime.Parse with the
            // current culture.
            if (_metadata == null)
                return DateTime.Parse(dateTime, CultureInfo.CurrentCulture);

            // Split by whitespace (assuming only one whitespace is used in date/time)
            string[] dTokens = dateTime.Split();

            // Eliminate additional unwanted whitespace
            List<string> dateTimeTokens = new List<string>();
            foreach (string str in dTokens)
                if (!string.IsNullOrEmpty(str))
                    dateTimeTokens.Add(str);

            // Should only have two tokens now (for date and time)
            string[] date = dateTimeTokens[0].Split(_dateSeparator);
            // Expects a date token and a time token with hours, minutes and seconds. This
            // splitting and indexing runs outside the try below.
            string[] time = dateTimeTokens[1].Split(_timeSeparator);

            // A two-digit year is prefixed with "20" before it is parsed.
            if (date[_dateIndexArr[0]].Length == 2)
                date[_dateIndexArr[0]] = "20" + date[_dateIndexArr[0]];

            try
            {
                // A non-numeric or out-of-range part gives the fixed fallback in the catch below
                // instead of an exception.
                return new DateTime(int.Parse(date[_dateIndexArr[0]]), int.Parse(date[_dateIndexArr[1]]), int.Parse(date[_dateIndexArr[2]]),
                int.Parse(time[0]), int.Parse(time[1]), int.Parse(time[2]), 0);
            }
            catch(Exception)
            {
                // Default
                return new DateTime(2000, 1, 1, 0, 0, 0, 0);
            }
        }
    }

    /// <summary>
    /// Filled from the two metadata lines, the header text and the trailer. The setters are
    /// protected internal, so code outside this assembly can set them only through a subclass.
    /// </summary>
    public class DownloadFileMetadata
    {
        public string FilenameInMetadata { get; protected internal set; }
        public string FilenameOnDisk { get; protected internal set; }
        public DateTime DownloadDate { get; protected internal set; }
        public string SerialNumber { get; protected internal set; }
        public string Description { get; protected internal set; }
        public string Location { get; protected internal set; }
        public DateTime FirstIntervalTimestamp { get; protected internal set; }
        public DateTime LastIntervalTimestamp { get; protected internal set; }
        public int TotalIntervals { get; protected internal set; }
        public bool FiledataIsMetric { get; protected internal set; }
        public bool FileDateFormatIsDayFirst { get; protected internal set; }
        public string FwVersionString { get; protected internal set; }

        public DownloadFileMetadata() { }
    }

    /// <summary>
    /// Holds the header text of all 34 columns, with the class and speed bin titles grouped into
    /// lists that line up with a data row's bins.
    /// </summary>
    public class DownloadFileHeaders
    {
        public string LaneApproachName { get; protected internal set; }
        public string Volume { get; protected internal set; }
        public string Occupancy { get; protected internal set; }
        public string Speed { get; protected internal set; }
        public string Speed85 { get; protected internal set; }
        public List<string> ClassBins { get; protected internal set; }
        public string Headway { get; protected internal set; }
        public string Gap { get; protected internal set; }
        public string Timestamp { get; protected internal set; }
        public string Interval { get; protected internal set; }
        public List<string> SpeedBins { get; protected internal set; }
        public string Correct { get; protected internal set; }
        public string Wrong { get; protected internal set; }

        public DownloadFileHeaders() { }
    }

    /// <summary>
    /// One parsed data line. Bin counts of -1 stand for fields that held "-", and rows flagged
    /// IsEmptyRow carry no other values.
    /// </summary>
    public class DownloadFileDataRow
    {
        public string LaneApproachName { get; protected internal set; }
        public int Volume { get; protected internal set; }
        public double Occupancy { get; protected internal set; }
        public double Speed { get; protected internal set; }
        public double Speed85 { get; protected internal set; }
        public List<int> ClassBins { get; protected internal set; }
        public double Headway { get; protected internal set; }
        public double Gap { get; protected internal set; }
        public DateTime Timestamp { get; protected internal set; }
        public int Interval { get; protected internal set; }
        public List<int> SpeedBins { get; protected internal set; }
        public int Correct { get; protected internal set; }
        public int Wrong { get; protected internal set; }
        public bool IsEmptyRow { get; protected internal set; }

        /// <summary>
        /// Divides each class bin by Volume, giving fractions rather than percentages, e.g. 25 of
        /// 100 gives 0.25. A zero Volume yields all zeros, and -1 bins come out negative.
        /// </summary>
        public List<double> GetClassesAsPercents()
        {
            List<double> percentClassBins = new List<double>();

            if(Volume == 0)
            {
                foreach (int i in ClassBins)
                    percentClassBins.Add(0);
            }
            else
            {
                foreach (int i in ClassBins)
                    percentClassBins.Add((double)i / (double)Volume);
            }

            return percentClassBins;
        }

        /// <summary>
        /// The same calculation applied to SpeedBins.
        /// </summary>
        public List<double> GetSpeedBinsAsPercents()
        {
            List<double> percentSpeedBins = new List<double>();

            if (Volume == 0)
            {
                foreach (int i in SpeedBins)
                    percentSpeedBins.Add(0);
            }
            else
            {
                foreach (int i in SpeedBins)
                    percentSpeedBins.Add((double)i / (double)Volume);
            }

            return percentSpeedBins;
        }

        /// <summary>
        /// Divides the double fields by Volume in place, e.g. Speed 4500 with Volume 100 becomes
        /// 45. Skipped when Volume is 0 or less; each further call divides again.
        /// </summary>
        public void AverageByVolume()
        {
            if (Volume > 0)
            {
                Occupancy /= Volume;
                Speed /= Volume;
                Speed85 /= Volume;
                Headway /= Volume;
                Gap /= Volume;
            }
        }
    }
}
