/*
 * An owner-drawn list box that shows the entries of an EventEntryWrapperCollection as two-line
 * items: a bold title over a vertical gradient, then a line with location, date and time range.
 * Setting DataSource subscribes to the collection's ListChanged, and each change rebuilds Items on
 * the control's thread while trying to keep the selection. Drawing and SelectedItem index into
 * DataSource rather than Items, so both must hold the same order. DrawMode and ItemHeight are
 * fixed in the constructor and exposed read-only.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace GoogleCalendarReminder.gui
{
    public class EventListBox : ListBox
    {
        #region Fields

        /// <summary>
        /// Extra pixels added to the title rectangle's height, which the description rectangle then
        /// overlaps.
        /// </summary>
        private int _itemTitlePadding = 4;

        /// <summary>
        /// Point size of the bold title font.
        /// </summary>
        private float _itemTitleFontSize = 16;

        private System.Drawing.Font _itemTitleFont;
        private System.Drawing.Font _itemDescriptionFont;

        private System.Drawing.StringFormat _itemTitleStringFormat;
        private System.Drawing.StringFormat _itemDescriptionStringFormat;

        private Color _itemGradientTopColor = SystemColors.ControlDark;
        private Color _itemGradientBottomColor = SystemColors.ControlLight;

        private EventEntryWrapperCollection _dataSource;

        #endregion

        #region Methods

        /// <summary>
        /// A change raised on another thread is re-run on the control's thread through Invoke,
        /// which blocks the raising thread until the rebuild finishes.
        /// </summary>
        private void DataSource_ListChanged(object sender, EventArgs e) {
            if(this.DataSource == null)
                return;

            if(this.InvokeRequired) {
                this.Invoke(new EventHandler(DataSource_ListChanged), new object[] { sender, e });
                return;
            }

            EventEntryWrapper selectedItem = null; 

            // Reading the selection can throw when the collection has already shrunk below the old
            // index; the exception is swallowed and nothing is restored.
            try {
                selectedItem = this.SelectedItem;
            } catch (Exception) { }

            this.Items.Clear();
            // Items are rebuilt wholesale from the collection, so their order matches DataSource,
            // which drawing relies on.
            this.Items.AddRange(this.DataSource.ToArray());

            try {
                // Restores the selection by Equals; when no entry matches, the rebuilt list stays
                // without a selection.
                this.SelectedItem = selectedItem;
            } catch (Exception) { }

            this.RefreshItems();
        }

        /// <summary>
        /// Builds "at &lt;location&gt; on &lt;date&gt; between &lt;start&gt; and &lt;end&gt;." from
        /// the entry's first time only, and drops the "at" part when the location is empty. An
        /// entry with no times throws here.
        /// </summary>
        private string stringGenerator(EventEntryWrapper e) {
            StringBuilder sb = new StringBuilder();

            if(e.Location != string.Empty) {
                sb.Append("at ");
                sb.Append(e.Location);
                sb.Append(" ");
            }

            sb.Append("on ");
            sb.Append(e.Times[0].StartTime.ToShortDateString());
            sb.Append(" between ");
            sb.Append(e.Times[0].StartTime.ToShortTimeString());
            sb.Append(" and ");
            sb.Append(e.Times[0].EndTime.ToShortTimeString());
            sb.Append(".");

            return sb.ToString();
        }
        #endregion

        #region OnEvents

        /// <summary>
        /// Redraws every item on resize, because items are drawn to the control's width.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e) {
            base.OnSizeChanged(e);
            this.Refresh();
        }

        /// <summary>
        /// A selected item gets ActiveCaption as its top color by writing the field rather than the
        /// property, since the property setter calls Refresh and would start another redraw; the
        /// saved color is restored at the end.
        /// </summary>
        protected override void OnDrawItem(DrawItemEventArgs e) {
            base.OnDrawItem(e);

            if(this.DataSource == null || e.Index == -1)
                return;

            Color savedTopColor = _itemGradientTopColor;
            if((e.State & DrawItemState.Selected) > 0) {
                _itemGradientTopColor = SystemColors.ActiveCaption;
            }

            System.Drawing.Drawing2D.LinearGradientBrush linearGradientBrush =
                new System.Drawing.Drawing2D.LinearGradientBrush(
                e.Bounds, ItemGradientTopColor, ItemGradientBottomColor,
                System.Drawing.Drawing2D.LinearGradientMode.Vertical);

            e.Graphics.FillRectangle(linearGradientBrush, e.Bounds);
            linearGradientBrush.Dispose();

            // The title box is font height plus padding, and the description box starts padding
            // above its bottom. For example, a 26 px title font with padding 4 gives a title box
            // of 0 to 30 and a description box starting at 26.
            RectangleF titleRect = new RectangleF(e.Bounds.X, e.Bounds.Y, e.Bounds.Width, _itemTitleFont.Height + _itemTitlePadding);
            RectangleF descriptionRect = new RectangleF(e.Bounds.X, titleRect.Bottom - _itemTitlePadding, e.Bounds.Width, _itemDescriptionFont.Height);

            // Reads from DataSource by e.Index, assuming it lines up with Items.
            string title = this.DataSource[e.Index].Title;
            // An empty title is drawn as "(No subject)".
            if(title == string.Empty) title = "(No subject)";

            e.Graphics.DrawString(title,
                _itemTitleFont, Brushes.Black, titleRect, _itemTitleStringFormat);
            e.Graphics.DrawString(stringGenerator(this.DataSource[e.Index]),
                _itemDescriptionFont, Brushes.Black, descriptionRect, _itemDescriptionStringFormat);

            _itemGradientTopColor = savedTopColor;
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Fonts are derived from the control's Font at construction, so later Font changes do not
        /// affect them.
        /// </summary>
        public EventListBox() {
            this.DoubleBuffered = true;
            base.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;

            this._itemTitleFont = new Font(this.Font.Name, _itemTitleFontSize, FontStyle.Bold);
            this._itemDescriptionFont = new System.Drawing.Font(this.Font.Name, this.Font.Size, FontStyle.Regular);
            // Item height is the two font heights added together, so the description box ends
            // exactly at the item's bottom edge.
            base.ItemHeight = _itemTitleFont.Height + _itemDescriptionFont.Height;

            this._itemTitleStringFormat = new System.Drawing.StringFormat();
            this._itemTitleStringFormat.Trimming = StringTrimming.EllipsisCharacter;
            this._itemDescriptionStringFormat = new System.Drawing.StringFormat();
            this._itemDescriptionStringFormat.Trimming = StringTrimming.EllipsisCharacter;
        }
        #endregion

        #region Public

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new EventEntryWrapperCollection DataSource {
            get { return _dataSource; }
            // Clears Items, detaches from the old collection and attaches to the new one before
            // rebuilding. Assigning the same collection again detaches and then reattaches, so the
            // handler is never subscribed twice.
            set {
                this.Items.Clear();

                if(this.DataSource != null)
                    this.DataSource.ListChanged -= new EventHandler(DataSource_ListChanged);

                _dataSource = value;

                if(this.DataSource != null)
                    this.DataSource.ListChanged += new EventHandler(DataSource_ListChanged);

                // Builds the items at once; with a null value the handler returns early, leaving
                // Items empty.
                DataSource_ListChanged(this, EventArgs.Empty);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new DrawMode DrawMode {
            get { return base.DrawMode; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new int ItemHeight {
            get { return base.ItemHeight; }
        }

        /// <summary>
        /// Setting either gradient color redraws the control immediately.
        /// </summary>
        public Color ItemGradientTopColor {
            get { return _itemGradientTopColor; }
            set { 
                _itemGradientTopColor = value;
                this.Refresh();
            }
        }

        public Color ItemGradientBottomColor {
            get { return _itemGradientBottomColor; }
            set { 
                _itemGradientBottomColor = value;
                this.Refresh();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public new EventEntryWrapper SelectedItem {
            get { 
                if(this.DataSource == null || this.SelectedIndex == -1)
                    return null;
                return this.DataSource[this.SelectedIndex]; 
            }
            set { 
                if(this.DataSource == null || value == null)
                    return;

                for(int i = 0; i < this.DataSource.Count; i++) {
                    if(this.DataSource[i].Equals(value))
                        this.SelectedIndex = i;
                }
            }
        }

        #endregion
    }
}
