/*
 * Keeps rows in memory and parses strings that describe row actions and contents. RowList keeps
 * rows newest Timestamp first and looks them up by database ID when stored, otherwise by RowKey.
 * RowActionType and RowContentsType match a type string against enum member names to derive a Row
 * state, format or reply string. ActionPair and RowPair each bundle a value with its type or key.
 */
using System;
using Ghost.Shared.Util;
using System.Collections.Generic;
using System.Collections;

namespace Ghost.Shared.Core
{

    public class RowList : IEnumerable
    {
        /// <summary>
        /// Set stores the caller's list object directly, and List() hands out that same object.
        /// </summary>
        private List<Row> list = new List<Row>();

        public void Set(List<Row> list)
        {
            this.list = list;
        }

        /// <summary>
        /// Returns a new list in reverse order; the stored list is not changed.
        /// </summary>
        public List<Row> Reverse ()
        {
            List<Row> reverse = new List<Row>();
            foreach(Row row in list)
            {
                reverse.Insert(0, row);
            }

            return reverse;
        }

        public List<Row> List()
        {
            return list;
        }

        /// <summary>
        /// Inserts before the first row whose Timestamp is not newer, so equal timestamps go ahead
        /// of existing ones, the opposite of PeerList.Add. For example, [30,20,10] plus a new 20
        /// gives [30,new 20,20,10].
        /// </summary>
        public void Add(Row row)
        {
            int index = 0;
            foreach (Row item in list)
            {
                if (row.Timestamp >= item.Timestamp)
                {
                    break;
                }
                index++;
            }
            list.Insert(index, row);
        }

        /// <summary>
        /// Uses ID once the row is stored; unsaved rows (ID -1) are matched by RowKey. Only the
        /// first match is removed.
        /// </summary>
        public bool Remove(Row row)
        {
            if (row.ID != -1)
            {
                return Remove(row.ID);
            }

            return Remove(row.RowKey);
        }

        public bool Remove(int ID)
        {
            int index = 0;

            bool noitem = true;

            foreach (Row row in list)
            {
                if (row.ID == ID)
                {
                    noitem = false;
                    break;
                }
                index++;
            }

            if (noitem == false)
            {
                list.RemoveAt(index);
                return true;
            }

            return false;
        }

        public bool Remove(string rowKey)
        {
            int index = 0;

            bool noitem = true;

            foreach (Row row in list)
            {
                if (row.RowKey == rowKey)
                {
                    noitem = false;
                    break;
                }
                index++;
            }

            if (noitem == false)
            {
                list.RemoveAt(index);
                return true;
            }

            return false;
        }

        public Row Find(string rowKey)
        {
            foreach (Row row in list)
            {
                if (row.RowKey == rowKey)
                {
                    return row;
                }
            }

            return null;
        }

        public bool Contains(string rowKey)
        {
            foreach (Row row in list)
            {
                if (row.RowKey == rowKey)
                {
                    return true;
                }
            }

            return false;
        }

        public bool Contains(int ID)
        {
            foreach (Row row in list)
            {
                if (row.ID == ID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same ID-or-RowKey choice as Remove(Row).
        /// </summary>
        public bool Contains(Row row)
        {
            if (row.ID != -1)
            {
                return Contains(row.ID);
            }

            return Contains(row.RowKey);
        }

        /// <summary>
        /// Yields from the stored list, so changing it during enumeration throws.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            foreach (Row row in list)
            {
                yield return row;
            }

        }

    }

    /// <summary>
    /// Pairs a contents string with its RowActionType; both are fixed at construction.
    /// </summary>
    public class ActionPair
    {
        private readonly string contents;
        private readonly RowActionType actionType;

        public ActionPair(string contents, RowActionType actionType)
        {
            this.contents = contents;
            this.actionType = actionType;
        }

        public string Contents()
        {
            return contents;
        }

        public RowActionType ActionType()
        {
            return actionType;
        }
    }

    public class RowActionType
    {
        private readonly string type;

        public RowActionType(string type)
        {
            this.type = type;
        }

        public enum ActionEnum
        {
            Seen = 0,
            AloneSyn = 1,
            AloneAck = 2,
        };

        /// <summary>
        /// Unknown strings fall back to Seen.
        /// </summary>
        public ActionEnum Action()
        {
            if (type == ActionEnum.AloneSyn.ToString())
            {
                return ActionEnum.AloneSyn;
            }
            else if (type == ActionEnum.AloneAck.ToString())
            {
                return ActionEnum.AloneAck;
            }
            else if (type == ActionEnum.Seen.ToString())
            {
                return ActionEnum.Seen;
            }

            return ActionEnum.Seen;
        }

        /// <summary>
        /// AloneSyn maps to Remove, AloneAck to Alone and Seen to Seen; any unknown string gives
        /// Remove.
        /// </summary>
        public Row.StateEnum State()
        {
            if (type == ActionEnum.AloneSyn.ToString())
            {
                return Row.StateEnum.Remove;
            }
            else if (type == ActionEnum.AloneAck.ToString())
            {
                return Row.StateEnum.Alone;
            }
            else if (type == ActionEnum.Seen.ToString())
            {
                return Row.StateEnum.Seen;
            }

            return Row.StateEnum.Remove;
        }

        /// <summary>
        /// Only AloneSyn produces a reply, the string "AloneAck"; all other types return null.
        /// </summary>
        public string Ack()
        {
            if (type == ActionEnum.AloneSyn.ToString())
            {
                return ActionEnum.AloneAck.ToString();
            }

            return null;
        }

        public string ToTypeString()
        {
            return type;
        }
    }


    public class RowContentsType
    {
        private readonly string type;

        public RowContentsType(string type)
        {
            this.type = type;
        }

        /// <summary>
        /// Matches an enum name exactly, so "Image" gives Image; unknown strings give Text.
        /// </summary>
        public Row.FormatEnum Format()
        {
            if (type == Row.FormatEnum.Text.ToString())
            {
                return Row.FormatEnum.Text;
            }
            else if (type == Row.FormatEnum.File.ToString())
            {
                return Row.FormatEnum.File;
            }
            else if (type == Row.FormatEnum.Audio.ToString())
            {
                return Row.FormatEnum.Audio;
            }
            else if (type == Row.FormatEnum.Image.ToString())
            {
                return Row.FormatEnum.Image;
            }
            else if (type == Row.FormatEnum.Video.ToString())
            {
                return Row.FormatEnum.Video;
            }

            return Row.FormatEnum.Text;
        }

        /// <summary>
        /// Same split as Row.IsStorageFormat, but on the raw string; Text and unknown strings give
        /// false.
        /// </summary>
        public bool IsStorageFormat()
        {
            if (type == Row.FormatEnum.Text.ToString())
            {
                return false;
            }
            else if (type == Row.FormatEnum.File.ToString())
            {
                return true;
            }
            else if (type == Row.FormatEnum.Audio.ToString())
            {
                return true;
            }
            else if (type == Row.FormatEnum.Image.ToString())
            {
                return true;
            }
            else if (type == Row.FormatEnum.Video.ToString())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always InBound, whatever the type string.
        /// </summary>
        public Row.FlowEnum Flow()
        {
            return Row.FlowEnum.InBound;
        }

        /// <summary>
        /// Text starts as Completed; every other type string starts as Flowing.
        /// </summary>
        public Row.StateEnum State()
        {
            if (type == Row.FormatEnum.Text.ToString())
            {
                return Row.StateEnum.Completed;  //Because, this is stored into DB
            }

            return Row.StateEnum.Flowing;
        }

        public string ToTypeString()
        {
            return type;
        }
    }

    /// <summary>
    /// Holds a row together with a key byte array, keeping the array reference exactly as passed
    /// in.
    /// </summary>
    public class RowPair
    {
        private readonly Ghost.Shared.Core.Row row;
        private readonly byte[] aesKey;

        public RowPair(Ghost.Shared.Core.Row row, byte[] aesKey)
        {
            this.row = row;
            this.aesKey = aesKey;
        }

        public Ghost.Shared.Core.Row GetRow()
        {
            return row;
        }

        public byte[] GetAESKey()
        {
            return aesKey;
        }
    }
}
