/*
 * Pairs a comment count with comment URL data and can copy both, cloning the URL data rather than
 * reusing the reference.
 */
namespace DalvoDex.player.data
{
    public class FavoritePortalInfo
    {
        public FavoritePortalInfo()
        {
            this.commentUrlInfo = new CommentUrlInfo();
        }
        public CommentUrlInfo commentUrlInfo { get; set; }
        public int commentCount { get; set; }

        public FavoritePortalInfo clone()
        {
            FavoritePortalInfo ret = new FavoritePortalInfo();
            // Calls CommentUrlInfo.clone() instead of copying the reference, and throws
            // NullReferenceException if the setter left commentUrlInfo null.
            ret.commentUrlInfo = this.commentUrlInfo.clone();
            ret.commentCount = this.commentCount;
            return ret;
        }



    }
}
