// Stand-in for the engine UI's blog photo entry of the social networking app.
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class BlogPhotoInfo
    {
        public ObjectGuid PhotoId;
        public string Caption { get; set; }
        public ResourceKey ImageData { get; set; }
        public bool IsLandscape { get; set; }
        public uint FollowersLiked { get; set; }
    }
}
