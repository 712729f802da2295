using Il2CppInterop.Runtime;
using Il2CppInterop.Runtime.Injection;

namespace ZenroLix;

/* Reading the flags of fields on Il2Cpp classes. */
internal static class Statics
{
    /* Whether a field on an Il2Cpp class is static and not a constant. This
       reads the field's flags (FIELD_ATTRIBUTE_STATIC, 0x0010, and
       FIELD_ATTRIBUTE_LITERAL, 0x0040) rather than trying a write; any
       failure along the way counts as not writable. */
    public static bool Writable<T>(string field)
    {
        try
        {
            IntPtr klass = Il2CppClassPointerStore<T>.NativeClassPtr;
            // A zero class or field pointer, meaning an unknown type or no such field, reads as
            // not writable.
            if (klass == IntPtr.Zero) return false;
            IntPtr f = IL2CPP.GetIl2CppField(klass, field);
            if (f == IntPtr.Zero) return false;
            int flags = IL2CPP.il2cpp_field_get_flags(f);
            return (flags & 0x0010) != 0 && (flags & 0x0040) == 0;   // static, and not constant
        }
        catch (Exception) { return false; }
    }
}
