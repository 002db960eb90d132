// Stand-in for the engine UI's object picker column that shows an image beside a text.
using System;
using System.Collections.Generic;

namespace Sims3.UI.ObjectPicker
{
    public class ImageAndTextColumn : ColumnInfo
    {
        public readonly string ImageName;
        private readonly string mText;

        public ImageAndTextColumn(string imageName, string text)
        {
            ImageName = imageName;
            mText = text;
        }

        public override string Text
        {
            get { return mText; }
        }
    }
}
