// Stand-in for Android.Support.V7.Widget.RecyclerView: creates and binds a holder for every item of its
// adapter (no recycling) and rebinds on each Notify* call, with its payload. Scrolling keeps only the
// first visible position, in the layout manager.
using System.Collections.Generic;
using Android.Content;
using Android.Views;

namespace Android.Support.V7.Widget
{
    public partial class RecyclerView : ViewGroup
    {
        public const int NoPosition = -1;

        private Adapter adapter;
        private LayoutManager layout;
        private readonly List<ViewHolder> holders = new List<ViewHolder>();
        private readonly List<OnScrollListener> scrollListeners = new List<OnScrollListener>();

        public RecyclerView(Context context) : base(context) { }

        public void SetAdapter(Adapter adapter)
        {
            if (this.adapter != null)
            {
                this.adapter.recycler = null;
            }
            this.adapter = adapter;
            if (adapter != null)
            {
                adapter.recycler = this;
            }
            DataSetChanged();
        }

        public Adapter GetAdapter() => adapter;

        public void SetLayoutManager(LayoutManager layout)
        {
            this.layout = layout;
            // A null layout manager throws here, whereas Android accepts null.
            layout.first = holders.Count == 0 ? NoPosition : 0;
        }

        public LayoutManager GetLayoutManager() => layout;

        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);

        public void ScrollToPosition(int position) => Scroll(position, ScrollStateIdle);

        public void SmoothScrollToPosition(int position) => Scroll(position, ScrollStateSettling);

        /// <summary>Makes the position the first visible one and tells the scroll listeners (a user's scroll is Dragging).</summary>
        internal void Scroll(int position, int state)
        {
            if (layout == null || holders.Count == 0)
            {
                return;
            }
            int before = layout.first;
            layout.first = System.Math.Max(0, System.Math.Min(position, holders.Count - 1));
            foreach (var l in scrollListeners.ToArray())
            {
                // Settling and idle are both reported within this call, whereas Android reports
                // idle only when the scroll animation ends.
                if (state != ScrollStateIdle)
                {
                    l.OnScrollStateChanged(this, state);
                }
                // dy is the change in first visible position counted in items, whereas Android
                // reports pixels.
                l.OnScrolled(this, 0, layout.first - before);
                if (state != ScrollStateIdle)
                {
                    l.OnScrollStateChanged(this, ScrollStateIdle);
                }
            }
        }

        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        /// <summary>The holders in adapter order (the screen lists their item views).</summary>
        internal IReadOnlyList<ViewHolder> Holders => holders;

        private ViewHolder Create(int position)
        {
            int type = adapter.GetItemViewType(position);
            var holder = adapter.OnCreateViewHolder(this, type);
            holder.ItemViewType = type;
            return holder;
        }

        private void Bind(ViewHolder holder, int position, Java.Lang.Object payload)
        {
            holder.AdapterPosition = position;
            var payloads = new List<Java.Lang.Object>();
            if (payload != null)
            {
                payloads.Add(payload);
            }
            adapter.OnBindViewHolder(holder, position, payloads);
        }

        private void Renumber()
        {
            for (int i = 0; i < holders.Count; i++)
            {
                holders[i].AdapterPosition = i;
            }
        }

        private void Insert(int position, ViewHolder holder)
        {
            holders.Insert(position, holder);
            AddView(holder.ItemView, position);
        }

        private void RemoveAt(int position)
        {
            var holder = holders[position];
            holders.RemoveAt(position);
            holder.AdapterPosition = NoPosition;
            RemoveView(holder.ItemView);
        }

        // Holders whose view type still fits are bound again, as Android reuses them; the others are made anew.
        internal void DataSetChanged()
        {
            int count = adapter == null ? 0 : adapter.ItemCount;
            while (holders.Count > count)
            {
                RemoveAt(holders.Count - 1);
            }
            for (int i = 0; i < count; i++)
            {
                if (i < holders.Count && holders[i].ItemViewType != adapter.GetItemViewType(i))
                {
                    RemoveAt(i);
                    Insert(i, Create(i));
                }
                else if (i >= holders.Count)
                {
                    Insert(i, Create(i));
                }
                Bind(holders[i], i, null);
            }
            if (layout != null)
            {
                layout.first = count == 0 ? NoPosition : System.Math.Max(0, System.Math.Min(layout.first, count - 1));
            }
        }

        internal void ItemRangeInserted(int start, int count)
        {
            var added = new List<ViewHolder>();
            for (int i = start; i < start + count; i++)
            {
                var holder = Create(i);
                Insert(i, holder);
                added.Add(holder);
            }
            Renumber();
            foreach (var holder in added)
            {
                Bind(holder, holder.AdapterPosition, null);
            }
            // Rows inserted before a scrolled-up reader push the rows they read further away.
            if (layout != null)
            {
                layout.first = layout.first < 0 ? 0 : layout.first > 0 && start <= layout.first ? layout.first + count : layout.first;
            }
        }

        internal void ItemRangeRemoved(int start, int count)
        {
            for (int i = 0; i < count && start < holders.Count; i++)
            {
                RemoveAt(start);
            }
            Renumber();
            if (layout != null)
            {
                int first = layout.first >= start + count ? layout.first - count : layout.first >= start ? start : layout.first;
                layout.first = holders.Count == 0 ? NoPosition : System.Math.Min(first, holders.Count - 1);
            }
        }

        internal void ItemRangeChanged(int start, int count, Java.Lang.Object payload)
        {
            for (int i = start; i < start + count && i < holders.Count; i++)
            {
                var holder = holders[i];
                // A full change to another view type gets a new holder, as Android's change animation does.
                if (payload == null && adapter.GetItemViewType(i) != holder.ItemViewType)
                {
                    RemoveAt(i);
                    holder = Create(i);
                    Insert(i, holder);
                }
                // The list holds at most this call's single payload, whereas Android gathers the
                // payloads of every change made before the next layout into one bind.
                Bind(holder, i, payload);
            }
        }

        public abstract partial class Adapter : Java.Lang.Object
        {
            internal RecyclerView recycler;

            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual void OnBindViewHolder(ViewHolder holder, int position, IList<Java.Lang.Object> payloads) => OnBindViewHolder(holder, position);

            /// <summary>
            /// This rebinds synchronously inside the call, whereas Android only marks the change
            /// and binds during the next layout pass.
            /// </summary>
            public void NotifyDataSetChanged() => recycler?.DataSetChanged();

            public void NotifyItemInserted(int position) => recycler?.ItemRangeInserted(position, 1);

            public void NotifyItemRangeInserted(int positionStart, int itemCount) => recycler?.ItemRangeInserted(positionStart, itemCount);

            public void NotifyItemRemoved(int position) => recycler?.ItemRangeRemoved(position, 1);

            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => recycler?.ItemRangeRemoved(positionStart, itemCount);

            public void NotifyItemChanged(int position) => recycler?.ItemRangeChanged(position, 1, null);

            public void NotifyItemChanged(int position, Java.Lang.Object payload) => recycler?.ItemRangeChanged(position, 1, payload);

        }

        public abstract partial class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            public View ItemView { get; }

            /// <summary>The holder's position in the adapter, -1 while it is not bound.</summary>
            public int AdapterPosition { get; internal set; } = -1;

            public int ItemViewType { get; internal set; }
        }

        public new partial class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
        }

        public abstract partial class LayoutManager : Java.Lang.Object
        {
            /// <summary>The first visible position, -1 while there are no items.</summary>
            internal int first = -1;
        }

        public abstract partial class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }

            public virtual void OnScrollStateChanged(RecyclerView recyclerView, int newState) { }
        }
    }

    public partial class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }

        /// <summary>Position 0 sits at the bottom (the screen lists the items bottom-up).</summary>
        public bool ReverseLayout { get; set; }

        public int FindFirstVisibleItemPosition() => first;
    }
}
