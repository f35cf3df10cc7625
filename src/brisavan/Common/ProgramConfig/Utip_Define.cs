/*
 * Names fill operations; Load maps the word overview to overwrite.
 */
namespace ReProgrammingTool.UTIP
{
    public class Utip_Define
    {
        public const string Operation_OVERWRITE = "overwrite";
        public const string Operation_SKIP = "skip";
    }
}
