/*
 * Plain field bag for a wall post. Direct posting uses every field except UserId, and the dialog
 * path uses all of them.
 */
namespace SYDENOR.Common.SocialNetwork
{
    public class PostToWallMessage
    {
        public string UserId;
        public string Title;
        public string PictureUrl;
        public string LinkUrl;
        public string Caption;
        public string Description;
        public string Action;
    }
}
