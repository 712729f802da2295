// The start's entry point: `Game [script] [--save DIR]` reads commands from the script, or else
// from standard input, and runs them through the Session until quit or the end of the input.
namespace Game
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string script = null, save = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--save" && i + 1 < args.Length) save = Path.GetFullPath(args[++i]);
                else script ??= args[i];
            }
            var input = script != null ? new StreamReader(script) : Console.In;
            Session.Start(save);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (line.Split('#')[0].Trim().Length == 0) continue;
                Console.Out.WriteLine("> " + line.Trim());
                if (!Session.Run(line)) break;
            }
            return 0;
        }
    }
}
