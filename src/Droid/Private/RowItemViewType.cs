/*
 * Maps a wrapped list item to one view-type value: date, error and space items map directly, and
 * message rows are split by direction and format. Image and video rows parse the row contents into
 * file metadata and grade the media resolution against the RowItemViewLength thresholds, so the
 * chosen type depends on the current screen width. Media whose width-to-height ratio exceeds 1.25
 * is graded by width, the rest by height, and media that would be too thin after scaling to the
 * high size gets a crop type. Invalid metadata, or a flow or format outside the listed cases,
 * yields Error. Nothing is cached, and every Get call recomputes the value.
 */
using Ghost.Shared.Core;
using Ghost.Shared.Util;

namespace Ghost.Droid.Private
{
    public class RowItemViewType
    {
        private readonly RowItemWrapper itemWrapper;

        public RowItemViewType(RowItemWrapper itemWrapper)
        {
            this.itemWrapper = itemWrapper;
        }

        /// <summary>
        /// The checks run in the order date, error, space, row, so the first part present decides
        /// the value. The wrapper constructors set only one part each, and an item with none set,
        /// such as one built from a null row, falls through to Error.
        /// </summary>
        public Type Get()
        {
            if (itemWrapper.IsDate())
            {
                return Type.Date;
            }
            else if (itemWrapper.IsError())
            {
                return Type.Error;
            }
            else if (itemWrapper.IsSpace())
            {
                return Type.Space;
            }
            else if (itemWrapper.IsRow())
            {
                return GetRowType();
            }

            return Type.Error;
        }


        /// <summary>
        /// Example on a 1080-pixel screen (HighWidth 756, MidWidth 529, LowHeight 420): a 1600x900
        /// image has ratio 1.78, above 1.25. Its height when scaled to 756 wide is about 425, not
        /// below 420, and 1600 is at least 756, so the result is High_Wrap_Fit for the row's
        /// direction.
        /// </summary>
        private Type FindViewTypeOnImage(Row row)
        {
            FileMeta meta = FileMeta.ConvertFromJson(row.Contents);
            // Invalid metadata is logged with the raw contents and returns Error regardless of
            // direction.
            if (!meta.IsValid())
            {
                Logger.Write("Invalid " + row.Contents);
                return Type.Error;
            }

            Resolution resolution = meta.Resolution;

            // A row without a valid resolution gets a direction-specific No_Resolution type
            // instead of Error.
            if (!resolution.IsValid())
            {
                Logger.Write("no result invalid " + row.Contents);
                if (row.Flow == Row.FlowEnum.InBound)
                {
                    return Type.ImageInBound_No_Resolution;
                }
                else if (row.Flow == Row.FlowEnum.OutBound)
                {
                    return Type.ImageOutBound_No_Resolution;
                }
            }


            float height = resolution.Height;
            float width = resolution.Width;
            float ratio = width / height;

            // Wide media, with a ratio strictly above 1.25, is graded by its width. A ratio of
            // exactly 1.25, square media and tall media take the height-graded branch below.
            if (ratio > RowItemViewLength.BaseRatio())
            {
                // Tests whether the media, scaled to HighWidth, would be at least LowHeight tall;
                // (1 / ratio) × HighWidth is that scaled height. If it is not, the media is too
                // thin to show whole and gets the crop type.
                if ((1 / ratio) * RowItemViewLength.HighWidth() >= RowItemViewLength.LowHeight())
                {
                    // Grades by the media's own pixel width, not the scaled one. Example on a
                    // 1080-pixel screen: 600x400 has ratio 1.5, its scaled height 756 / 1.5 = 504
                    // passes, and 600 is below 756 but at least 529, so Mid_Wrap_Fit.
                    if (width >= RowItemViewLength.HighWidth())
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.ImageInBound_High_Wrap_Fit;

                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.ImageOutBound_High_Wrap_Fit;
                        }
                    }
                    else if (width >= RowItemViewLength.MidWidth())
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.ImageInBound_Mid_Wrap_Fit;
                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.ImageOutBound_Mid_Wrap_Fit;
                        }
                    }
                    else
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.ImageInBound_Low_Wrap_Fit;
                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.ImageOutBound_Low_Wrap_Fit;
                        }
                    }
                }
                else
                {
                    // Example on a 1080-pixel screen: 3000x500 has ratio 6, and 756 / 6 = 126 is
                    // below LowHeight 420, so it ends here with High_Low_Crop.
                    if (row.Flow == Row.FlowEnum.InBound)
                    {
                        return Type.ImageInBound_High_Low_Crop;
                    }
                    else if (row.Flow == Row.FlowEnum.OutBound)
                    {
                        return Type.ImageOutBound_High_Low_Crop;
                    }
                }
            }
            else
            {
                // Mirrors the wide case: ratio × HighHeight is the width the media would have when
                // scaled to HighHeight, and it must reach LowWidth. Example on a 1080-pixel
                // screen: 1000x1500 has ratio 0.667, 945 × 0.667 = 630 is at least 420, and 1500
                // is at least 945, so Wrap_High_Fit.
                if (ratio * RowItemViewLength.HighHeight() >= RowItemViewLength.LowWidth())
                {
                    if (height >= RowItemViewLength.HighHeight())
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.ImageInBound_Wrap_High_Fit;

                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.ImageOutBound_Wrap_High_Fit;
                        }
                    }
                    else if (height >= RowItemViewLength.MidHeight())
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.ImageInBound_Wrap_Mid_Fit;
                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.ImageOutBound_Wrap_Mid_Fit;
                        }
                    }
                    else
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.ImageInBound_Wrap_Low_Fit;
                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.ImageOutBound_Wrap_Low_Fit;
                        }
                    }
                }
                else
                {
                    // Covers tall, narrow media. For example, 300x2000 on a 1080-pixel screen
                    // gives 0.15 × 945 ≈ 142, which is below LowWidth 420, so Low_High_Crop.
                    if (row.Flow == Row.FlowEnum.InBound)
                    {
                        return Type.ImageInBound_Low_High_Crop;
                    }
                    else if (row.Flow == Row.FlowEnum.OutBound)
                    {
                        return Type.ImageOutBound_Low_High_Crop;
                    }
                }
            }

            // unknown resolution!
            return Type.Error;
        }

        /// <summary>
        /// Uses the same metadata parsing, ratio test, thresholds and branch order as
        /// FindViewTypeOnImage, returning the Video-prefixed values. A change to the grading in one
        /// method needs the same change in the other, or images and videos of equal size will be
        /// typed differently.
        /// </summary>
        private Type FindViewTypeOnVideo(Row row)
        {
            FileMeta meta = FileMeta.ConvertFromJson(row.Contents);
            if (!meta.IsValid())
            {
                Logger.Write("Invalid " + row.Contents);
                return Type.Error;
            }

            Resolution resolution = meta.Resolution;

            if (!resolution.IsValid())
            {
                Logger.Write("no result invalid " + row.Contents);
                if (row.Flow == Row.FlowEnum.InBound)
                {
                    return Type.VideoInBound_No_Resolution;
                }
                else if (row.Flow == Row.FlowEnum.OutBound)
                {
                    return Type.VideoOutBound_No_Resolution;
                }
            }


            float height = resolution.Height;
            float width = resolution.Width;
            float ratio = width / height;

            if (ratio > RowItemViewLength.BaseRatio())
            {
                if ((1 / ratio) * RowItemViewLength.HighWidth() >= RowItemViewLength.LowHeight())
                {
                    if (width >= RowItemViewLength.HighWidth())
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.VideoInBound_High_Wrap_Fit;

                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.VideoOutBound_High_Wrap_Fit;
                        }
                    }
                    else if (width >= RowItemViewLength.MidWidth())
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.VideoInBound_Mid_Wrap_Fit;
                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.VideoOutBound_Mid_Wrap_Fit;
                        }
                    }
                    else
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.VideoInBound_Low_Wrap_Fit;
                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.VideoOutBound_Low_Wrap_Fit;
                        }
                    }
                }
                else
                {
                    if (row.Flow == Row.FlowEnum.InBound)
                    {
                        return Type.VideoInBound_High_Low_Crop;
                    }
                    else if (row.Flow == Row.FlowEnum.OutBound)
                    {
                        return Type.VideoOutBound_High_Low_Crop;
                    }
                }
            }
            else
            {
                if (ratio * RowItemViewLength.HighHeight() >= RowItemViewLength.LowWidth())
                {
                    if (height >= RowItemViewLength.HighHeight())
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.VideoInBound_Wrap_High_Fit;

                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.VideoOutBound_Wrap_High_Fit;
                        }
                    }
                    else if (height >= RowItemViewLength.MidHeight())
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.VideoInBound_Wrap_Mid_Fit;
                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.VideoOutBound_Wrap_Mid_Fit;
                        }
                    }
                    else
                    {
                        if (row.Flow == Row.FlowEnum.InBound)
                        {
                            return Type.VideoInBound_Wrap_Low_Fit;
                        }
                        else if (row.Flow == Row.FlowEnum.OutBound)
                        {
                            return Type.VideoOutBound_Wrap_Low_Fit;
                        }
                    }
                }
                else
                {
                    if (row.Flow == Row.FlowEnum.InBound)
                    {
                        return Type.VideoInBound_Low_High_Crop;
                    }
                    else if (row.Flow == Row.FlowEnum.OutBound)
                    {
                        return Type.VideoOutBound_Low_High_Crop;
                    }
                }
            }

            // unknown resolution!
            return Type.Error;
        }

        /// <summary>
        /// Direction is tested before format. Text, file and audio rows map straight to fixed
        /// values, while image and video rows go through resolution grading, which tests the
        /// direction again. A flow other than InBound or OutBound, or a format outside the five
        /// listed, returns Error.
        /// </summary>
        private Type GetRowType()
        {
            Row row = itemWrapper.GetRow();

            if (row.Flow == Row.FlowEnum.InBound)
            {
                if (row.Format == Row.FormatEnum.Text)
                {
                    return Type.TextInBound;
                }
                else if (row.Format == Row.FormatEnum.File)
                {
                    return Type.FileInBound;
                }
                else if (row.Format == Row.FormatEnum.Image)
                {
                    return FindViewTypeOnImage(row);
                }
                else if (row.Format == Row.FormatEnum.Audio)
                {
                    return Type.AudioInBound;
                }
                else if (row.Format == Row.FormatEnum.Video)
                {
                    return FindViewTypeOnVideo(row);
                }
            }
            else if (row.Flow == Row.FlowEnum.OutBound)
            {
                if (row.Format == Row.FormatEnum.Text)
                {
                    return Type.TextOutBound;
                }
                else if (row.Format == Row.FormatEnum.File)
                {
                    return Type.FileOutBound;
                }
                else if (row.Format == Row.FormatEnum.Audio)
                {
                    return Type.AudioOutBound;
                }
                else if (row.Format == Row.FormatEnum.Image)
                {
                    return FindViewTypeOnImage(row);
                }
                else if (row.Format == Row.FormatEnum.Video)
                {
                    return FindViewTypeOnVideo(row);
                }
            }

            return Type.Error;
        }


        /// <summary>
        /// In the image and video names, High, Mid or Low before Wrap marks width-graded wide
        /// media, and after Wrap marks height-graded tall media. High_Low_Crop is wide media too
        /// thin at full width, and Low_High_Crop is tall media too narrow at full height.
        /// No_Resolution is for metadata without a valid resolution, and each image and video value
        /// has an InBound and an OutBound form.
        /// </summary>
        public enum Type
        {
            Date,
            Space,
            Error,

            // Text
            TextInBound,
            TextOutBound,

            //Image
            ImageInBound_High_Wrap_Fit,
            ImageInBound_Wrap_High_Fit,
            ImageInBound_Mid_Wrap_Fit,
            ImageInBound_Wrap_Mid_Fit,
            ImageInBound_Low_Wrap_Fit,
            ImageInBound_Wrap_Low_Fit,
            ImageInBound_High_Low_Crop,
            ImageInBound_Low_High_Crop,
            ImageInBound_No_Resolution,

            ImageOutBound_High_Wrap_Fit,
            ImageOutBound_Wrap_High_Fit,
            ImageOutBound_Mid_Wrap_Fit,
            ImageOutBound_Wrap_Mid_Fit,
            ImageOutBound_Low_Wrap_Fit,
            ImageOutBound_Wrap_Low_Fit,
            ImageOutBound_High_Low_Crop,
            ImageOutBound_Low_High_Crop,
            ImageOutBound_No_Resolution,

            //Video
            VideoInBound_High_Wrap_Fit,
            VideoInBound_Wrap_High_Fit,
            VideoInBound_Mid_Wrap_Fit,
            VideoInBound_Wrap_Mid_Fit,
            VideoInBound_Low_Wrap_Fit,
            VideoInBound_Wrap_Low_Fit,
            VideoInBound_High_Low_Crop,
            VideoInBound_Low_High_Crop,
            VideoInBound_No_Resolution,

            VideoOutBound_High_Wrap_Fit,
            VideoOutBound_Wrap_High_Fit,
            VideoOutBound_Mid_Wrap_Fit,
            VideoOutBound_Wrap_Mid_Fit,
            VideoOutBound_Low_Wrap_Fit,
            VideoOutBound_Wrap_Low_Fit,
            VideoOutBound_High_Low_Crop,
            VideoOutBound_Low_High_Crop,
            VideoOutBound_No_Resolution,

            FileInBound,
            FileOutBound,
            AudioInBound,
            AudioOutBound
        }
    }
}
