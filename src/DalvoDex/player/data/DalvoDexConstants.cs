/*
 * Shared fixed values: two target keys, the default name for a new play entry, and two TCP port
 * numbers.
 */
namespace DalvoDex.player.data
{
    public class DalvoDexConstants
    {
        public const string target_comment = "comment";
        public const string target_id = "id";

        public const string new_favorite_name = "新規再生情報";

        public const int mainTcpPort = 26001;
        public const int startTcpPort = 27001;
    }
}
