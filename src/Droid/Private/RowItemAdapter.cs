/*
 * Keeps a RecyclerView timeline as one flat list of wrappers holding rows, day headers and
 * spacers, ordered newest first as Add's search assumes, with each day's header placed after that
 * day's rows. Set rebuilds the list from scratch, while Add, Remove and the Update methods edit it
 * in place and send position-level notifications so only touched items rebind. Within a run of
 * rows with the same Flow in the same minute, only the entry nearest index 0 shows its time, and
 * spacers separate runs. Binding reads the wrapper at the holder's position and passes an optional
 * payload, and image and video views call back into OpenImageVideo to open a gallery.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Ghost.Droid.Gallery;
using Ghost.Shared.Core;
using Ghost.Shared.Util;
using Newtonsoft.Json;
using static Android.Support.V7.Widget.RecyclerView;
using static Ghost.Droid.Private.RowItemViewType;
using static Ghost.Shared.Core.Row;

namespace Ghost.Droid.Private
{
    public class RowItemAdapter : Adapter
    {
        /// <summary>
        /// Used only to start the gallery activity.
        /// </summary>
        private readonly Context context;
        /// <summary>
        /// The only source for ItemCount and binding. Each edit must be paired with a notify call,
        /// or a later NotifyDataSetChanged, so that the positions the view holds stay valid.
        /// </summary>
        private List<RowItemWrapper> list = new List<RowItemWrapper>();

        public RowItemAdapter(Context context)
        {
            this.context = context;
        }

        /// <summary>
        /// Rebuilds the whole list from rowList, which must already be newest first because nothing
        /// is sorted here. Between consecutive rows it adds the previous row's day header on a day
        /// change, a spacer on a Flow or minute change, and otherwise hides the later row's time.
        /// Example: out 10:05, out 10:05, in 10:04 on one day, then a row from the day before,
        /// gives row, row (time hidden), spacer, row, header, row, header.
        /// </summary>
        public void Set(List<Row> rowList)
        {
            list.Clear();

            Row lastRow = null;

            foreach (Row row in rowList)
            {
                bool dateVisible = true;

                if (lastRow != null)
                {
                    if (!Date.IsSameDate(row.Timestamp, lastRow.Timestamp))
                    {
                        // The header carries lastRow's day because it closes lastRow's group, not
                        // the incoming row's.
                        list.Add(new RowItemWrapper(new Date(lastRow.Timestamp)));
                    }
                    else if (lastRow.Flow != row.Flow)
                    {
                        list.Add(new RowItemWrapper(new Space()));
                    }
                    else if (!Date.IsSameMin(row.Timestamp, lastRow.Timestamp))
                    {
                        list.Add(new RowItemWrapper(new Space()));
                    }
                    else
                    {
                        dateVisible = false;
                    }
                }

                RowItemWrapper wrapper = new RowItemWrapper(row) { DateVisible = dateVisible };
                list.Add(wrapper);

                lastRow = row;
            }

            // The oldest group is closed by its own header too. An empty rowList leaves the list
            // empty.
            if (lastRow != null)
            {
                list.Add(new RowItemWrapper(new Date(lastRow.Timestamp)));
            }

            // A full refresh, since every position may have changed.
            NotifyDataSetChanged();
        }

        /// <summary>
        /// Places each row by timestamp against what is already in the list, so rowList needs no
        /// order. Per-item notifications are off, and one refresh follows.
        /// </summary>
        public void AddBulk(List<Row> rowList)
        {
            foreach (Row row in rowList)
                Add(row, false);

            NotifyDataSetChanged();
        }

        /// <summary>
        /// Walks from newest to oldest and stops at the first row no newer than row, or at the
        /// header of row's own day, so row lands as the oldest of that day's group. addDate marks a
        /// row whose day has no header yet. Example: with [A day D 10:05, header D], B (D 10:06)
        /// stops at A with index 0, C (D 10:00) passes A and stops at the header with index 1, and
        /// E from the next day stops at A with addDate true.
        /// </summary>
        public void Add(Row row, bool notify = true)
        {
            int index = 0;
            bool addDate = false;

            foreach (RowItemWrapper wrapper in list)
            {
                if (wrapper.IsRow())
                {
                    Row rowItem = wrapper.GetRow();

                    // Equal timestamps stop here too, so a row tied with an existing one goes
                    // above it.
                    if (rowItem.Timestamp <= row.Timestamp)
                    {
                        if (Date.IsSameDate(rowItem.Timestamp, row.Timestamp))
                        {
                            addDate = false;
                        }
                        else
                        {
                            addDate = true;
                        }
                        break;
                    }
                }
                else if (wrapper.IsDate())
                {
                    // A same-day header here means every row of that day seen so far was newer, so
                    // row joins as the group's oldest and needs no new header.
                    if (wrapper.GetDate().IsSameDate(row.Timestamp))
                    {
                        addDate = false;
                        break;
                    }
                }
                else if (wrapper.IsSpace())
                {
                    // nothing
                }
                else
                {
                    Logger.Write("exception");
                }

                // Counts every wrapper, so index is a list position and not a row count.
                index++;
            }

            // Walking off the end means row is older than every row and its day has no header, so
            // one is added after it. An empty list also ends here and yields row plus its header.
            if (index >= list.Count)
            {
                if (addDate)
                {
                    Logger.Write("exception!!!");
                }

                Logger.Write("last");
                addDate = true;
            }

            InsertRow(row, index, addDate, notify);
        }

        /// <summary>
        /// Inserts every wrapper at the same index, so they end up in reverse argument order:
        /// InsertToList(i, n, A, B) leaves B at i and A at i + 1. Callers therefore pass the
        /// older-side entry first. With notify off, the caller must refresh the view itself, as
        /// AddBulk does.
        /// </summary>
        private void InsertToList(int index, bool notify, params RowItemWrapper[] wrapperList)
        {
            foreach (RowItemWrapper wrapper in wrapperList)
            {
                list.Insert(index, wrapper);
            }

            if (notify)
            {
                NotifyItemRangeInserted(index, wrapperList.Length);
            }
        }

        /// <summary>
        /// Puts row at index and adds whatever header or spacer the grouping rules need. A new day
        /// gets row followed by its header. A slot at a header or spacer is settled by the entry
        /// above, and a slot at a row compares row with that older row.
        /// </summary>
        private void InsertRow(Row row, int index, bool addDate, bool notify)
        {
            if (addDate)
            {
                // After the reversal in InsertToList, this gives row followed by its day header.
                InsertToList(index, notify, new RowItemWrapper(new Date(row.Timestamp)), new RowItemWrapper(row));
            }
            else
            {
                // The slot holds a header or spacer, so row becomes the oldest of the group above;
                // it hides its time only if the row above is from the same sender and minute.
                if (list.Count > index && !list[index].IsRow())
                {
                    bool dateVisible = true;
                    bool addSpace = false;

                    // With no row above (index 0, or a header above), the time stays visible and
                    // no spacer is added.
                    if (index - 1 >= 0 && list[index - 1].IsRow())
                    {
                        Row prev = list[index - 1].GetRow();
                        if (prev.Flow == row.Flow && Date.IsSameMin(row.Timestamp, prev.Timestamp))
                        {
                            dateVisible = false;
                        }
                        else
                        {
                            addSpace = true;
                        }
                    }

                    RowItemWrapper wrapper = new RowItemWrapper(row) { DateVisible = dateVisible };
                    if (addSpace)
                    {
                        // The reversed insertion puts the spacer between the differing row above
                        // and row.
                        InsertToList(index, notify, wrapper, new RowItemWrapper(new Space()));
                    }
                    else
                    {
                        InsertToList(index, notify, wrapper);
                    }
                }
                else
                {
                    // index points at an existing row from the same day that is no newer than row,
                    // so row goes directly above it.
                    Row currItem = list[index].GetRow();
                    if (currItem.Flow != row.Flow)
                    {
                        // A different Flow starts a new run: row, then a spacer, then currItem.
                        InsertToList(index, notify, new RowItemWrapper(new Space()), new RowItemWrapper(row));
                    }
                    else
                    {
                        if (!Date.IsSameMin(row.Timestamp, currItem.Timestamp))
                        {
                            // Same Flow but a different minute also starts a new run, split by a
                            // spacer.
                            InsertToList(index, notify, new RowItemWrapper(new Space()), new RowItemWrapper(row));
                        }
                        else
                        {
                            // row heads currItem's run, so currItem, now pushed to index + 1,
                            // hides its time.
                            InsertToList(index, notify, new RowItemWrapper(row));
                            UpdateDateVisible(index + 1, false, notify);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A linear search by ID over row wrappers only. It returns the list position, or -1, which
        /// every caller treats as nothing to do.
        /// </summary>
        private int FindIndex(int rowID)
        {
            int index = 0;

            foreach (RowItemWrapper wrapper in list)
            {
                if (wrapper.IsRow() && wrapper.GetRow().ID == rowID)
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Decides whether row's day header must go as well. That happens only when row is followed
        /// by a header and has either nothing or another header before it, which makes it the last
        /// row of its day. Every other branch only logs, and RemoveRow then repairs spacers and
        /// time visibility. An unknown ID removes nothing.
        /// </summary>
        public void Remove(Row row)
        {
            int index = FindIndex(row.ID);
            if (index == -1)
            {
                Logger.Write("no foind intem");
                return;
            }

            bool removeDate = false;

            RowItemWrapper current = list[index];

            int nextIndex = index + 1;
            if (nextIndex < list.Count)
            {
                RowItemWrapper next = list[nextIndex];
                if (next.IsDate())
                {
                    int prevIndex = index - 1;
                    if (prevIndex < 0)
                    {
                        removeDate = true;
                        Logger.Write("remove ok no item");
                    }
                    else
                    {
                        RowItemWrapper prev = list[prevIndex];
                        if (prev.IsDate())
                        {
                            removeDate = true;
                            Logger.Write("remove ok only item");
                        }
                        else if (prev.IsRow())
                        {
                            if (Date.IsSameDate(prev.GetRow().Timestamp, current.GetRow().Timestamp))
                            {
                                Logger.Write("no remove by prev is row");
                            }
                            else
                            {
                                Logger.Write("exception different date");
                            }
                        }
                        else if (prev.IsSpace())
                        {
                            Logger.Write("prev is space");
                        }
                        else
                        {
                            Logger.Write("exception critical by prev : " + prev.GetItemType());
                        }
                    }
                }
                else if (next.IsRow())
                {
                    Logger.Write("no remove by next is row");
                }
                else if (next.IsSpace())
                {
                    Logger.Write("no remove by next is space");
                }
                else
                {
                    Logger.Write("exception critical by next : " + next.GetItemType());
                }
            }
            else
            {
                Logger.Write("exception warning no date, no head");
            }

            // RemoveRow reads the neighbours again, so it also handles the cases that were only
            // logged above.
            RemoveRow(index, removeDate);
        }

        /// <summary>
        /// Removes size consecutive entries and always notifies, unlike InsertToList.
        /// </summary>
        private void RemoveFromList(int index, int size)
        {
            list.RemoveRange(index, size);
            NotifyItemRangeRemoved(index, size);
        }

        /// <summary>
        /// Callers pass the index as it stands after their inserts or removals have shifted
        /// positions.
        /// </summary>
        private void UpdateDateVisible(int index, bool visible, bool notify)
        {
            list[index].DateVisible = visible;

            if (notify)
            {
                NotifyItemChanged(index);
            }
        }

        /// <summary>
        /// Removes the row at index together with any header or spacer it would leave stranded,
        /// choosing by the entry after it (older side) and the entry before it (newer side). With
        /// removeDate set, row and the header that follows it go together.
        /// </summary>
        private void RemoveRow(int index, bool removeDate)
        {
            if (removeDate)
            {
                RemoveFromList(index, 2);
            }
            else
            {
                // row is the oldest of its run, with a spacer after it.
                if (list.Count > index + 1 && list[index + 1].IsSpace())
                {
                    if (index - 1 >= 0 && list[index - 1].IsRow())
                    {
                        // The row above belongs to the same run, so only row goes and the spacer
                        // now closes that row's run.
                        RemoveFromList(index, 1);
                    }
                    else if (index - 1 >= 0 && list[index - 1].IsSpace())
                    {
                        // Row sits alone between two spacers: with rows on both sides from the
                        // same sender and minute, both spacers go and the lower row hides its
                        // time; another sender or minute keeps one spacer.
                        bool mergeRow = false;
                        bool removeSpace = true;

                        // Both neighbouring rows are needed for the comparison. Without them,
                        // removeSpace stays true and both spacers go.
                        if (index - 2 >= 0 && list[index - 2].IsRow() &&
                            list.Count > index + 2 && list[index + 2].IsRow())
                        {

                            RowItemWrapper prev = list[index - 2];
                            RowItemWrapper next = list[index + 2];

                            if (prev.GetRow().Flow == next.GetRow().Flow)
                            {
                                if (Date.IsSameMin(prev.GetRow().Timestamp, next.GetRow().Timestamp))
                                {
                                    mergeRow = true;
                                }
                                else
                                {
                                    removeSpace = false;
                                }
                            }
                            else
                            {
                                removeSpace = false;
                            }
                        }

                        // Starts at the spacer above. Removing 3 takes both spacers and row, while
                        // removing 2 keeps the spacer that followed row.
                        RemoveFromList(index - 1, removeSpace ? 3 : 2);

                        if (mergeRow)
                        {
                            // After removal from index - 1, the row that was at index + 2 sits at
                            // index - 1 and joins the run above, so it hides its time.
                            UpdateDateVisible(index - 1, false, true);
                        }
                    }
                    else
                    {
                        // row heads the list or a day group, so it goes together with the spacer
                        // after it, and the next run becomes the group's first.
                        RemoveFromList(index, 2);
                    }
                }
                else if (list.Count > index + 1 && list[index + 1].IsDate())
                {
                    if (index - 1 >= 0 && list[index - 1].IsSpace())
                    {
                        // A spacer left right before a header would separate nothing, so it goes
                        // together with row.
                        RemoveFromList(index - 1, 2);
                    }
                    else if (index == 0)
                    {
                        // The first entry is also the last row of its day, so row and its header
                        // go.
                        RemoveFromList(index, 2);
                    }
                    else if (index - 1 >= 0 && list[index - 1].IsDate())
                    {
                        // Header above and header below means row was the day's only row, so both
                        // row and its header go.
                        RemoveFromList(index, 2);
                    }
                    else if (index - 1 >= 0 && list[index - 1].IsRow())
                    {
                        // A row above keeps the day populated, so the header stays.
                        RemoveFromList(index, 1);
                    }
                }
                else if (list.Count > index + 1 && list[index + 1].IsRow())
                {
                    // row heads a run whose next member hides its time. If row was showing its
                    // time, the next row, now at index, takes it over.
                    bool raiseVisible = false;

                    if (list[index].DateVisible)
                    {
                        raiseVisible = true;
                    }

                    RemoveFromList(index, 1);

                    if (raiseVisible)
                    {
                        UpdateDateVisible(index, true, true);
                    }
                }
                else
                {
                    // Nothing follows, or the next entry is none of the three kinds, so only row
                    // goes.
                    RemoveFromList(index, 1);
                }
            }
        }

        /// <summary>
        /// Replaces the wrapper for a row already in the list without moving it. Time visibility is
        /// carried over because it depends on the neighbours, not on the row. A full rebind
        /// follows, and unknown IDs are ignored.
        /// </summary>
        public void Update(Row row)
        {
            int index = FindIndex(row.ID);
            if (index == -1)
            {
                return;
            }

            RowItemWrapper wrapper = new RowItemWrapper(row) { DateVisible = list[index].DateVisible };
            list[index] = wrapper;

            NotifyItemChanged(index);
        }

        /// <summary>
        /// Notifies each row position with a RepeatTrigger payload, which BindViewHoder hands to
        /// the holder's Update. Headers and spacers are skipped.
        /// </summary>
        public void UpdateAll()
        {
            int index = 0;

            foreach (RowItemWrapper wrapper in list)
            {
                if (wrapper.IsRow())
                {
                    NotifyItemChanged(index, new RepeatTrigger());
                }

                index++;
            }
        }

        public void UpdateTimer()
        {
            int index = 0;

            foreach (RowItemWrapper wrapper in list)
            {
                if (wrapper.IsRow())
                {
                    // Only rows at Alone or later are refreshed, relying on the declared
                    // order of Row.StateEnum.
                    if (wrapper.GetRow().State >= Row.StateEnum.Alone)
                    {
                        NotifyItemChanged(index, new RepeatTrigger());
                    }
                }

                index++;
            }
        }

        /// <summary>
        /// Works like Update, but the holder receives the CompressPercent payload together with the
        /// new row.
        /// </summary>
        public void UpdateCompress(Row row, float percent)
        {
            int index = FindIndex(row.ID);
            if (index == -1)
            {
                return;
            }

            RowItemWrapper wrapper = new RowItemWrapper(row) { DateVisible = list[index].DateVisible };
            list[index] = wrapper;

            NotifyItemChanged(index, new CompressPercent(percent));
        }

        /// <summary>
        /// Same as UpdateCompress, with a TransferPercent payload instead.
        /// </summary>
        public void UpdateTransfer(Row row, float percent)
        {
            int index = FindIndex(row.ID);
            if (index == -1)
            {
                return;
            }

            RowItemWrapper wrapper = new RowItemWrapper(row) { DateVisible = list[index].DateVisible };
            list[index] = wrapper;

            NotifyItemChanged(index, new TransferPercent(percent));
        }

        public override int ItemCount
        {
            get
            {
                return list.Count;
            }
        }

        /// <summary>
        /// RowItemViewType maps a wrapper to one Type value. OnCreateViewHolder switches on the
        /// same enum, so the two must stay in step.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            RowItemViewType rowType = new RowItemViewType(list[position]);
            return (int)rowType.Get();
        }

        /// <summary>
        /// Reads the wrapper at the holder's adapter position rather than the position argument,
        /// and skips holders that have none. Rows get the payload and their time visibility, and
        /// headers and error entries get their data. Spacers, and holders that are not
        /// RowItemViewHolder, are left unbound.
        /// </summary>
        private void BindViewHoder(ViewHolder holder, Java.Lang.Object payload)
        {
            if (holder is RowItemViewHolder rowHolder)
            {
                if (holder.AdapterPosition == NoPosition)
                {
                    return;
                }

                RowItemWrapper wrapper = list[holder.AdapterPosition];

                if (wrapper.IsRow())
                {
                    rowHolder.Update(wrapper.GetRow(), payload, wrapper.DateVisible);
                }
                else if (wrapper.IsDate())
                {
                    rowHolder.Update(wrapper.GetDate());
                }
                else if (wrapper.IsError())
                {
                    rowHolder.Update(wrapper.GetError());
                }
            }
        }

        /// <summary>
        /// Only the first payload is used. An empty list means a full bind with a null payload.
        /// </summary>
        public override void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads)
        {
            if (payloads.Count > 0)
                BindViewHoder(holder, payloads[0]);
            else
                BindViewHoder(holder, null);
        }

        public override void OnBindViewHolder(ViewHolder holder, int position)
        {
            BindViewHoder(holder, null);
        }

        /// <summary>
        /// Each Type gets a view for its kind and Flow, and images and videos also get their
        /// resolution layout. Image and video views receive OpenImageVideo as their open callback,
        /// and unknown values fall back to an error view.
        /// </summary>
        public override ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            switch ((Type)viewType)
            {
                case Type.Date:
                    return new RowItemViewHolder(new DateItemView(parent.Context));
                case Type.Error:
                    return new RowItemViewHolder(new ErrorItemView(parent.Context));
                case Type.Space:
                    return new RowItemViewHolder(new SpaceItemView(parent.Context));

                case Type.TextInBound:
                    return new RowItemViewHolder(new RowItemTextView(parent.Context, FlowEnum.InBound));
                case Type.TextOutBound:
                    return new RowItemViewHolder(new RowItemTextView(parent.Context, FlowEnum.OutBound));
                case Type.FileInBound:
                    return new RowItemViewHolder(new RowItemFileView(parent.Context, FlowEnum.InBound));
                case Type.FileOutBound:
                    return new RowItemViewHolder(new RowItemFileView(parent.Context, FlowEnum.OutBound));
                case Type.AudioInBound:
                    return new RowItemViewHolder(new RowItemAudioView(parent.Context, FlowEnum.InBound));
                case Type.AudioOutBound:
                    return new RowItemViewHolder(new RowItemAudioView(parent.Context, FlowEnum.OutBound));

                case Type.ImageInBound_High_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.InBound, RowItemResolutionType.High_Wrap_Fit, OpenImageVideo));
                case Type.ImageInBound_Wrap_High_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Wrap_High_Fit, OpenImageVideo));
                case Type.ImageInBound_Mid_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Mid_Wrap_Fit, OpenImageVideo));
                case Type.ImageInBound_Wrap_Mid_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Wrap_Mid_Fit, OpenImageVideo));
                case Type.ImageInBound_Low_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Low_Wrap_Fit, OpenImageVideo));
                case Type.ImageInBound_Wrap_Low_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Wrap_Low_Fit, OpenImageVideo));
                case Type.ImageInBound_High_Low_Crop:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.InBound, RowItemResolutionType.High_Low_Crop, OpenImageVideo));
                case Type.ImageInBound_Low_High_Crop:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Low_High_Crop, OpenImageVideo));
                case Type.ImageInBound_No_Resolution:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.InBound, RowItemResolutionType.No_Resolution, OpenImageVideo));

                case Type.ImageOutBound_High_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.High_Wrap_Fit, OpenImageVideo));
                case Type.ImageOutBound_Wrap_High_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Wrap_High_Fit, OpenImageVideo));
                case Type.ImageOutBound_Mid_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Mid_Wrap_Fit, OpenImageVideo));
                case Type.ImageOutBound_Wrap_Mid_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Wrap_Mid_Fit, OpenImageVideo));
                case Type.ImageOutBound_Low_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Low_Wrap_Fit, OpenImageVideo));
                case Type.ImageOutBound_Wrap_Low_Fit:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Wrap_Low_Fit, OpenImageVideo));
                case Type.ImageOutBound_High_Low_Crop:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.High_Low_Crop, OpenImageVideo));
                case Type.ImageOutBound_Low_High_Crop:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Low_High_Crop, OpenImageVideo));
                case Type.ImageOutBound_No_Resolution:
                    return new RowItemViewHolder(new RowItemImageView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.No_Resolution, OpenImageVideo));

                case Type.VideoInBound_High_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.InBound, RowItemResolutionType.High_Wrap_Fit, OpenImageVideo));
                case Type.VideoInBound_Wrap_High_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Wrap_High_Fit, OpenImageVideo));
                case Type.VideoInBound_Mid_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Mid_Wrap_Fit, OpenImageVideo));
                case Type.VideoInBound_Wrap_Mid_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Wrap_Mid_Fit, OpenImageVideo));
                case Type.VideoInBound_Low_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Low_Wrap_Fit, OpenImageVideo));
                case Type.VideoInBound_Wrap_Low_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Wrap_Low_Fit, OpenImageVideo));
                case Type.VideoInBound_High_Low_Crop:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.InBound, RowItemResolutionType.High_Low_Crop, OpenImageVideo));
                case Type.VideoInBound_Low_High_Crop:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.InBound, RowItemResolutionType.Low_High_Crop, OpenImageVideo));
                case Type.VideoInBound_No_Resolution:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.InBound, RowItemResolutionType.No_Resolution, OpenImageVideo));

                case Type.VideoOutBound_High_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.High_Wrap_Fit, OpenImageVideo));
                case Type.VideoOutBound_Wrap_High_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Wrap_High_Fit, OpenImageVideo));
                case Type.VideoOutBound_Mid_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Mid_Wrap_Fit, OpenImageVideo));
                case Type.VideoOutBound_Wrap_Mid_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Wrap_Mid_Fit, OpenImageVideo));
                case Type.VideoOutBound_Low_Wrap_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Low_Wrap_Fit, OpenImageVideo));
                case Type.VideoOutBound_Wrap_Low_Fit:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Wrap_Low_Fit, OpenImageVideo));
                case Type.VideoOutBound_High_Low_Crop:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.High_Low_Crop, OpenImageVideo));
                case Type.VideoOutBound_Low_High_Crop:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.Low_High_Crop, OpenImageVideo));
                case Type.VideoOutBound_No_Resolution:
                    return new RowItemViewHolder(new RowItemVideoView(parent.Context, FlowEnum.OutBound, RowItemResolutionType.No_Resolution, OpenImageVideo));

                default:
                    return new RowItemViewHolder(new ErrorItemView(parent.Context));
            }
        }

        /// <summary>
        /// Collects image and video rows in list order, newest first. This is the sequence that
        /// OpenImageVideo slices for the gallery.
        /// </summary>
        public List<Row> ImageVideoList()
        {
            List<Row> mediaRows = new List<Row>();
            foreach (RowItemWrapper wrapper in list)
            {
                if (wrapper.IsRow())
                {
                    if (wrapper.GetItemType() == RowItemWrapper.ItemType.Image)
                    {
                        mediaRows.Add(wrapper.GetRow());
                    }
                    else if (wrapper.GetItemType() == RowItemWrapper.ItemType.Video)
                    {
                        mediaRows.Add(wrapper.GetRow());
                    }
                }
            }
            return mediaRows;
        }

        /// <summary>
        /// Returns the first position in rowList where both RowKey and Flow match, or -1.
        /// </summary>
        private int FindIndex(List<Row> rowList, string rowKey, FlowEnum flow)
        {
            int index = 0;

            foreach (Row row in rowList)
            {
                if (row.RowKey == rowKey && row.Flow == flow)
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Opens the gallery on the tapped media with up to 10 neighbours on each side, so at most
        /// 21 rows. start and end are clamped to the list, and index is rebased onto the slice.
        /// Example: with 30 rows, tapping 25 gives start 15, end 29, index 10 and 15 rows, while
        /// tapping 3 gives start 0, end 13, index 3 and 14 rows.
        /// </summary>
        public void OpenImageVideo(string rowKey, FlowEnum flow)
        {
            List<Row> rowList = ImageVideoList();
            if (rowList.Count == 0)
            {
                return;
            }

            // An empty media list or an unmatched key ends here without opening anything.
            int index = FindIndex(rowList, rowKey, flow);
            if (index == -1)
            {
                return;
            }

            int size = rowList.Count;

            int start = index - 10;
            int end = index + 10;

            if (start < 0)
            {
                start = 0;
            }

            index -= start;

            if (end >= size)
            {
                end = size - 1;
            }

            rowList = rowList.GetRange(start, end - start + 1);

            Intent intent = new Intent(context, typeof(GalleryActivity));
            // The index is sent as a string and the rows as JSON, so the receiving activity reads
            // both back from strings.
            intent.PutExtra("index", index.ToString());
            intent.PutExtra("rowList", JsonConvert.SerializeObject(rowList));
            context.StartActivity(intent);
        }
    }
}
