// Stand-in for the engine UI's object picker table data: tabs, rows, columns and headers that a picker shows.
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Controller;

namespace Sims3.UI.ObjectPicker
{
    public class HeaderInfo
    {
        public string HeaderName;
        public string Tooltip;
        public int Width;
        public bool IsIcon;

        public HeaderInfo(string headerName, string tooltip) : this(headerName, tooltip, 0)
        {
        }

        public HeaderInfo(string headerName, string tooltip, int width) : this(headerName, tooltip, width, false)
        {
        }

        public HeaderInfo(string headerName, string tooltip, int width, bool isIcon)
        {
            HeaderName = headerName;
            Tooltip = tooltip;
            Width = width;
            IsIcon = isIcon;
        }
    }

    public class ColumnInfo
    {
        public string TooltipText;
        public int SortValue;
        public uint TextStyle;
        public Color TextColor;

        public virtual string Text
        {
            get { return string.Empty; }
        }
    }

    public class TextColumn : ColumnInfo
    {
        private readonly string mText;

        public TextColumn(string text)
        {
            mText = text;
        }

        public override string Text
        {
            get { return mText; }
        }
    }

    public class NumberColumn : ColumnInfo
    {
        public readonly int Number;

        public NumberColumn(int number)
        {
            Number = number;
            SortValue = number;
        }

        public override string Text
        {
            get { return Number.ToString(); }
        }
    }

    public class MoneyColumn : ColumnInfo
    {
        public readonly int Amount;

        public MoneyColumn(int amount)
        {
            Amount = amount;
            SortValue = amount;
        }

        public override string Text
        {
            get { return "§" + Amount; }
        }
    }

    public class ThumbAndTextColumn : ColumnInfo
    {
        public ThumbnailKey Thumbnail;
        public string IconName;
        public float ThumbSize;
        public bool Grayed;
        private readonly string mText;

        public ThumbAndTextColumn(string iconName, string text)
        {
            IconName = iconName;
            mText = text;
        }

        public ThumbAndTextColumn(ThumbnailKey thumbnail, string text)
        {
            Thumbnail = thumbnail;
            mText = text;
        }

        public ThumbAndTextColumn(ThumbnailKey thumbnail, string text, string tooltip) : this(thumbnail, text)
        {
            TooltipText = tooltip;
        }

        public ThumbAndTextColumn(ThumbnailKey thumbnail, string text, float thumbSize, bool grayed) : this(thumbnail, text)
        {
            ThumbSize = thumbSize;
            Grayed = grayed;
        }

        public override string Text
        {
            get { return mText; }
        }
    }

    public class RelationshipColumn : ColumnInfo
    {
        public float Liking;
        public LongTermRelationshipTypes Relationship;
        public bool IsPetToPet;
        private readonly string mText;

        public RelationshipColumn(bool isPetToPet) : this(0f, string.Empty, LongTermRelationshipTypes.Stranger, isPetToPet)
        {
        }

        public RelationshipColumn(float liking, string text, LongTermRelationshipTypes relationship, bool isPetToPet)
        {
            Liking = liking;
            mText = text;
            Relationship = relationship;
            IsPetToPet = isPetToPet;
            SortValue = (int)liking;
        }

        public override string Text
        {
            get { return mText; }
        }
    }

    public class RowInfo
    {
        public object Item;
        public List<ColumnInfo> ColumnInfo;
        public Color TextColor;

        public RowInfo(object item, List<ColumnInfo> columnInfo)
        {
            Item = item;
            ColumnInfo = columnInfo;
        }
    }

    public class TabInfo
    {
        public string IconName;
        public ProductVersion IconVersion;
        public string TabText;
        public List<RowInfo> RowInfo;
        public uint MinRowHeight;

        public TabInfo(string iconName, string tabText, List<RowInfo> rowInfo)
        {
            IconName = iconName;
            TabText = tabText;
            RowInfo = rowInfo;
        }

        public TabInfo(string iconName, ProductVersion iconVersion, string tabText, List<RowInfo> rowInfo) : this(iconName, tabText, rowInfo)
        {
            IconVersion = iconVersion;
        }
    }
}
