using System;
using System.Collections.Generic;
using System.Reflection;

namespace PrizeFighterMod
{
    /// <summary>
    /// Patching an Il2Cpp method the safe way: the generated interop method fields are read by
    /// reflection, and if anything looks shared or stubbed, the method is not patched at all.
    /// </summary>
    internal static class SafePatch
    {
        /// <summary>
        /// False when a native body of this method is shared with another method of the same
        /// type, or looks like a tiny stub. True otherwise, and when nothing can be inspected.
        /// </summary>
        public static unsafe bool Ok(MethodBase m)
        {
            try
            {
                var holder = m?.DeclaringType;
                if (holder == null) return true;
                // The trailing underscore keeps a method named Get from claiming the fields of one
                // named GetAll. Every field starting with this tag counts as own.
                string tag = "NativeMethodInfoPtr_" + m.Name + "_";
                var seen = new Dictionary<IntPtr, int>();
                var own = new List<IntPtr>();
                foreach (var f in holder.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (f.FieldType != typeof(IntPtr) || !f.Name.StartsWith("NativeMethodInfoPtr_", StringComparison.Ordinal)) continue;
                    var field = (IntPtr)f.GetValue(null);
                    if (field == IntPtr.Zero) continue;
                    // The first pointer-sized word at the method-info pointer is taken as the
                    // native body address.
                    var body = *(IntPtr*)field;
                    if (body == IntPtr.Zero) continue;
                    // Counts how many of the type's fields resolve to each body. A count above one
                    // means shared.
                    seen[body] = seen.TryGetValue(body, out int c) ? c + 1 : 1;
                    if (f.Name.StartsWith(tag, StringComparison.Ordinal)) own.Add(body);
                }
                foreach (var body in own)
                {
                    // One shared or tiny body among the method's own fields rejects the whole
                    // method.
                    if (seen[body] > 1 || Small((byte*)body)) return false;
                }
            }
            catch
            {
                // Inspection failed; the patch is allowed.
            }
            return true;
        }

        /// <summary>
        /// True when the body returns within its first 64 bytes: a RET right at the start, or a
        /// RET followed by int3 or nop padding. A body that starts with a jump is not judged.
        /// </summary>
        private static unsafe bool Small(byte* p)
        {
            if (*p == 0xE9 || (*p == 0xFF && p[1] == 0x25)) return false;

            // Bytes are scanned, not instructions. The first C3 at offset 0, or followed by CC or
            // 90, decides.
            for (int i = 0; i < 64; i++)
            {
                if (p[i] != 0xC3) continue;
                if (i == 0 || p[i + 1] == 0xCC || p[i + 1] == 0x90) return true;
            }
            return false;
        }

        /// <summary>Everything we might patch: the type and every subclass in its assembly.</summary>
        public static System.Collections.Generic.List<Type> WithSubclasses(Type baseType)
        {
            var found = new System.Collections.Generic.List<Type> { baseType };
            Type[] all;
            try { all = baseType.Assembly.GetTypes(); }
            catch (System.Reflection.ReflectionTypeLoadException ex) { all = ex.Types; }
            foreach (var t in all)
                if (t != null && t != baseType && baseType.IsAssignableFrom(t)) found.Add(t);
            return found;
        }
    }
}
