/*
 * Holds a file's name, path, size, format and resolution, and converts them to and from JSON. A
 * failed or empty parse yields a placeholder with an empty path, and IsValid reports that
 * placeholder as invalid.
 */
using System;
using Ghost.Droid.Core;
using Ghost.Shared.Util;
using Newtonsoft.Json;

namespace Ghost.Shared.Core
{
    public class FileMeta
    {
        Row.FormatEnum format;
        string name = string.Empty;
        /// <summary>
        /// -1 marks an unknown size, the same value the fallback in ConvertFromJson uses.
        /// </summary>
        long size = -1;
        string path = string.Empty;
        Resolution resolution = new Resolution();

        public FileMeta(string path, string name, long size, Row.FormatEnum format, Resolution resolution)
        {
            this.name = name;
            this.size = size;
            this.path = path;
            this.format = format;
            this.resolution = resolution;
        }

        /// <summary>
        /// Never returns null. Malformed JSON is caught and logged, and a document that
        /// deserializes to null also falls through to the placeholder. Because the only constructor
        /// takes parameters, Json.NET fills it by matching JSON property names to its parameter
        /// names.
        /// </summary>
        public static FileMeta ConvertFromJson(string json)
        {
            try
            {
                FileMeta meta = JsonConvert.DeserializeObject<FileMeta>(json);
                if (meta != null) { return meta; }
            }
            catch (Exception e)
            {
                Logger.Error("FileMeta", "Json conevrt to FileMeta, " + json + ", " + e.Message);
            }
            return new FileMeta(string.Empty, string.Empty, -1, Row.FormatEnum.File, Resolution.CreateEmpty());
        }

        /// <summary>
        /// Only an empty path makes the meta invalid. Name, size, format and resolution are not
        /// checked.
        /// </summary>
        public bool IsValid()
        {
            if (path == string.Empty) { return false; }
            return true;
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                path = value;
            }
        }

        public long Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;
            }
        }

        public Row.FormatEnum Format
        {
            get
            {
                return format;
            }
            set
            {
                format = value;
            }
        }

        public Resolution Resolution
        {
            get
            {
                return resolution;
            }
            set
            {
                resolution = value;
            }
        }

        public string ConvertToJson()
        {
            // Json.NET writes the public properties Name, Path, Size, Format and Resolution. The
            // private fields behind them are not serialized separately.
            return JsonConvert.SerializeObject(this);
        }
    }
}
