/*
 * Holds one of a message row, a date marker, a space or an error as a single list item. Each
 * constructor sets one part and leaves the rest null. The Is methods test which part is set, and
 * the Get methods return that part, or null for parts not set. GetItemType gives a coarse kind
 * that ignores direction and media size.
 */
using Ghost.Shared.Core;

namespace Ghost.Droid.Private
{
    public class RowItemWrapper
    {
        private readonly Row row;
        private readonly Date date;
        private readonly Space space;
        private readonly Error error;


        /// <summary>
        /// Starts true in every constructor; nothing in this class reads or changes it afterwards.
        /// </summary>
        public bool DateVisible { get; set; }

        /// <summary>
        /// A null argument leaves every part null, so all Is checks return false and GetItemType
        /// returns Error.
        /// </summary>
        public RowItemWrapper(Row row)
        {
            this.row = row;
            DateVisible = true;
        }

        public RowItemWrapper(Date date)
        {
            this.date = date;
            DateVisible = true;
        }

        public RowItemWrapper(Space space)
        {
            this.space = space;
            DateVisible = true;
        }

        public RowItemWrapper(Error error)
        {
            this.error = error;
            DateVisible = true;
        }

        public bool IsRow()
        {
            if (row != null)
            {
                return true;
            }

            return false;
        }

        public bool IsDate()
        {
            if (date != null)
            {
                return true;
            }

            return false;
        }


        public bool IsSpace()
        {
            if (space != null)
            {
                return true;
            }

            return false;
        }

        public bool IsError()
        {
            if (error != null)
            {
                return true;
            }

            return false;
        }

        public Row GetRow()
        {
            return row;
        }

        public Date GetDate()
        {
            return date;
        }

        public Space GetSpace()
        {
            return space;
        }

        public Error GetError()
        {
            return error;
        }

        /// <summary>
        /// Parts are checked in the order row, date, space, error. A row whose format is none of
        /// the five listed falls through to the final Error, as does a wrapper with no part set.
        /// </summary>
        public ItemType GetItemType()
        {
            if (row != null)
            {
                if (row.Format == Row.FormatEnum.Text)
                {
                    return ItemType.Text;
                }
                else if (row.Format == Row.FormatEnum.Image)
                {
                    return ItemType.Image;
                }
                else if (row.Format == Row.FormatEnum.Video)
                {
                    return ItemType.Video;
                }
                else if (row.Format == Row.FormatEnum.Audio)
                {
                    return ItemType.Audio;
                }
                else if (row.Format == Row.FormatEnum.File)
                {
                    return ItemType.File;
                }
            }
            else if (date != null)
            {
                return ItemType.Date;
            }
            else if (space != null)
            {
                return ItemType.Space;
            }
            else if (error != null)
            {
                return ItemType.Error;
            }

            return ItemType.Error;
        }

        public enum ItemType
        {
            Date,
            Space,
            Error,
            Text,
            Image,
            Video,
            Audio,
            File
        }
    }
}
