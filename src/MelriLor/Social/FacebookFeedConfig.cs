/*
 * A plain settings bag for a Facebook feed post. Every string field starts as string.Empty, so no
 * unset string is null; only Properties starts as null.
 */
using System.Collections.Generic;

namespace MelriLor.Social
{
    public class FacebookFeedConfig
    {
        public string ToID = string.Empty;
        public string Link = string.Empty;
        public string LinkName = string.Empty;
        public string LinkCaption = string.Empty;
        public string LinkDescription = string.Empty;
        public string PictureURL = string.Empty;
        public string MediaSource = string.Empty;
        public string ActionName = string.Empty;
        public string ActionLink = string.Empty;
        public string Reference = string.Empty;
        public Dictionary<string, string[]> Properties;
    }
}
