// Stand-in for the maker's AbFlexTrans library: only what CaptureAndTray uses.
namespace AbFlexTrans
{
    public class LanguageInfo
    {
        public LanguageInfo(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Code { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
