// Stand-in for Android.Database.ICursor and MatrixCursor: rows of a query result held in memory.
using System;
using System.Collections.Generic;

namespace Android.Database
{
    public interface ICursor : IDisposable
    {
        int Count { get; }
        bool MoveToFirst();
        bool MoveToNext();
        int GetColumnIndex(string columnName);
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        long GetLong(int columnIndex);
        bool IsNull(int columnIndex);
        void Close();
    }

    public partial class MatrixCursor : Java.Lang.Object, ICursor
    {
        private readonly string[] columns;
        private readonly List<object[]> rows = new List<object[]>();
        private int position = -1;

        public MatrixCursor(string[] columnNames)
        {
            columns = columnNames;
        }

        public void AddRow(object[] columnValues)
        {
            // The row's length is not checked against the columns here, where Android's
            // MatrixCursor throws IllegalArgumentException; a short row fails later in Get.
            rows.Add(columnValues);
        }

        public int Count => rows.Count;

        public bool MoveToFirst()
        {
            position = 0;
            return rows.Count > 0;
        }

        public bool MoveToNext()
        {
            position = Math.Min(position + 1, rows.Count);
            return position < rows.Count;
        }

        public int GetColumnIndex(string columnName)
        {
            // Only an exact, case-sensitive match counts here, where Android's cursor ignores
            // case.
            return Array.IndexOf(columns, columnName);
        }

        public int GetColumnIndexOrThrow(string columnName)
        {
            int index = GetColumnIndex(columnName);
            if (index < 0)
            {
                throw new ArgumentException("column '" + columnName + "' does not exist");
            }
            return index;
        }

        private object Get(int columnIndex)
        {
            if (columnIndex < 0 || columnIndex >= columns.Length || position < 0 || position >= rows.Count)
            {
                throw new IndexOutOfRangeException("Cursor index out of bounds: row " + position + ", column " + columnIndex);
            }
            return rows[position][columnIndex];
        }

        public string GetString(int columnIndex)
        {
            object value = Get(columnIndex);
            return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        public long GetLong(int columnIndex)
        {
            object value = Get(columnIndex);
            return value == null ? 0 : Convert.ToInt64(value);
        }

        public bool IsNull(int columnIndex)
        {
            return Get(columnIndex) == null;
        }

        public void Close()
        {
        }

        public override void Dispose()
        {
            Close();
        }
    }
}
