// Stands in for the mod loader's log: each line goes to the console as the loader prints it,
// "[HH:mm:ss.fff] [Mod Name] text", warnings and errors marked.
namespace MelonLoader
{
    public static class MelonLogger
    {
        public sealed class Instance
        {
            private readonly string _name;

            public Instance(string name) { _name = name; }

            public void Msg(string text) => Write(_name, "", text);
            public void Warning(string text) => Write(_name, "[WARNING] ", text);
            public void Error(string text) => Write(_name, "[ERROR] ", text);
        }

        internal static void Write(string name, string mark, string text)
        {
            lock (Console.Out)
                Console.Out.WriteLine($"[{DateTime.Now:HH:mm:ss.fff}] [{name}] {mark}{text}");
        }
    }
}
