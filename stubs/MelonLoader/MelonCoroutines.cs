// Stands in for the mod loader's coroutines: the start calls Process once a frame; each routine
// runs to its next yield. "yield return null" waits a frame; a yielded IEnumerator runs nested.
using System.Collections;

namespace MelonLoader
{
    public static class MelonCoroutines
    {
        private static readonly List<Stack<IEnumerator>> Running = new();

        public static object Start(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            Running.Add(stack);
            return routine;
        }

        public static void Process()
        {
            foreach (var stack in Running.ToArray())
            {
                try { Step(stack); }
                catch (Exception e)
                {
                    stack.Clear();
                    MelonLogger.Write("MelonLoader", "[ERROR] ", "Coroutine failed: " + e);
                }
                if (stack.Count == 0) Running.Remove(stack);
            }
        }

        private static void Step(Stack<IEnumerator> stack)
        {
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                return;
            }
        }
    }
}
