/*
 * Pairs a language display name with its identifier; ToString returns the name, so list controls
 * show it.
 */
namespace BraveVel
{
    public class LanguageInfo
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
