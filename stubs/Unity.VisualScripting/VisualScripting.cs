// Stand-in for the Unity engine (Unity.VisualScripting): the string helper that the game's files call.
namespace Unity.VisualScripting
{
    public static class StringUtility
    {
        public static string FirstCharacterToUpper(this string s) => string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
    }
}
