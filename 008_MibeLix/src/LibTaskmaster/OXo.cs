// Holder of a string the code hides (missing from the tree). Its text is not written here: it is the
// program's own assembly name, read at run time.
namespace LibTaskmaster
{
    public static class OXo
    {
        public static readonly string VP6e_ = typeof(OXo).Assembly.GetName().Name;
    }
}
