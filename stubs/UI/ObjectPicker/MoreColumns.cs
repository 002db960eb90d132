// Stand-in for the engine UI's further object picker columns: rating stars, an image, three thumbnails, and a thumbnail with a button.
using Sims3.SimIFace;

namespace Sims3.UI.ObjectPicker
{
    public class FiveImageColumn : ColumnInfo
    {
        public readonly ulong ImageId;
        public readonly int Count;

        public FiveImageColumn(ulong imageId, int count)
        {
            ImageId = imageId;
            Count = count < 0 ? 0 : count > 5 ? 5 : count;
            SortValue = Count;
        }

        public override string Text
        {
            get { return Count + "/5"; }
        }
    }

    public class ImageColumn : ColumnInfo
    {
        public readonly string ImageName;

        public ImageColumn(string imageName)
        {
            ImageName = imageName;
        }
    }

    public class ThreeThumbColumn : ColumnInfo
    {
        public readonly ThumbnailKey[] Thumbnails;
        public readonly string[] Names;

        public ThreeThumbColumn(ThumbnailKey[] thumbnails, string[] names)
        {
            Thumbnails = thumbnails;
            Names = names;
        }

        public override string Text
        {
            get { return Names == null ? string.Empty : string.Join(", ", Names); }
        }
    }

    public class ThreeThumbWithCountColumn : ThreeThumbColumn
    {
        public readonly int[] Counts;

        public ThreeThumbWithCountColumn(ThumbnailKey[] thumbnails, string[] names, int[] counts) : base(thumbnails, names)
        {
            Counts = counts;
        }
    }

    public class ThumbAndTextWithButtonColumn : ThumbAndTextColumn
    {
        public readonly bool ButtonVisible;
        public readonly bool ButtonEnabled;
        public readonly UIEventHandler<UIButtonClickEventArgs> ButtonClicked;

        public ThumbAndTextWithButtonColumn(ThumbnailKey thumbnail, string text, float thumbSize, bool buttonVisible, bool buttonEnabled, UIEventHandler<UIButtonClickEventArgs> buttonClicked)
            : base(thumbnail, text, thumbSize, false)
        {
            ButtonVisible = buttonVisible;
            ButtonEnabled = buttonEnabled;
            ButtonClicked = buttonClicked;
        }
    }
}
